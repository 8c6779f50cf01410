// What the phone build generates from Options.xaml: its named elements and InitializeComponent.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace PhoneDirect3DXamlAppInterop
{
    public partial class Options
    {
        internal StackPanel LayoutRoot;
        internal ListBox ImageSize;
        internal ListBox FrameSkip;
        internal ListBox AudioFilter;
        internal Slider VCTransparency;
        internal Slider Volume;
        internal CheckBox SoundSettings;
        internal CheckBox SixButtons;
        internal CheckBox AutoSave;
        internal Button PortraitButton;
        internal Button LandscapeButton;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/PhoneDirect3DXamlAppInterop;component/Options.xaml", UriKind.Relative));
        }
    }
}
