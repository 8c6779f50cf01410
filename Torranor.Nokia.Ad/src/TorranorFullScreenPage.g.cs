// What the phone build generates from TorranorFullScreenPage.xaml: its named elements and
// InitializeComponent.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Torranor.Nokia.Ad
{
    public partial class TorranorFullScreenPage
    {
        internal Grid LayoutRoot;
        internal WebBrowser Browser;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/Torranor.Nokia.Ad;component/TorranorFullScreenPage.xaml", UriKind.Relative));
        }
    }
}
