// What the phone build generates from Help.xaml: its named elements and InitializeComponent.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace PhoneDirect3DXamlAppInterop
{
    public partial class PivotPage1
    {
        internal StackPanel LayoutRoot;
        internal TextBlock HelpText;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/PhoneDirect3DXamlAppInterop;component/Help.xaml", UriKind.Relative));
        }
    }
}
