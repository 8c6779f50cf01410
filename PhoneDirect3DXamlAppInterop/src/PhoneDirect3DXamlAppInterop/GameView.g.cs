// What the phone build generates from GameView.xaml: its named elements and InitializeComponent.
using System;
using System.Windows;
using System.Windows.Controls;
using AdRotator;
using Microsoft.Phone.Controls;

namespace PhoneDirect3DXamlAppInterop
{
    public partial class GameView : PhoneApplicationPage
    {
        internal DrawingSurfaceBackgroundGrid DrawingSurfaceBackground;
        internal Grid LayoutRoot;
        internal AdRotatorControl AdRotatorControl;
        internal ListBox StateList;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/PhoneDirect3DXamlAppInterop;component/GameView.xaml", UriKind.Relative));
        }
    }
}
