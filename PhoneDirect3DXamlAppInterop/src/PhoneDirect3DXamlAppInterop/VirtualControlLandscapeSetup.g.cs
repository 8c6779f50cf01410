// What the phone build generates from VirtualControlLandscapeSetup.xaml: its named elements and InitializeComponent.
using System;
using System.Windows;
using System.Windows.Controls;
using DragImage;
using Microsoft.Phone.Controls;

namespace PhoneDirect3DXamlAppInterop
{
    public partial class VirtualControlLandscapeSetup
    {
        internal Grid LayoutRoot;
        internal Grid ContentPanel;
        internal DraggableImage PadKey;
        internal DraggableImage AKey;
        internal DraggableImage BKey;
        internal DraggableImage CKey;
        internal DraggableImage XKey;
        internal DraggableImage YKey;
        internal DraggableImage ZKey;
        internal DraggableImage SlKey;
        internal DraggableImage StKey;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/PhoneDirect3DXamlAppInterop;component/VirtualControlLandscapeSetup.xaml", UriKind.Relative));
        }
    }
}
