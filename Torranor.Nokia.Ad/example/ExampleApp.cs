using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Torranor.Nokia.Ad.Example
{
    /// <summary>
    /// An app with two pages: ExamplePage, whose grid takes ads made with TorranorAd.DisplayAd, and
    /// XamlAdPage, whose ads are placed in its XAML.
    /// </summary>
    public class ExampleApp : Application
    {
        public ExampleApp()
        {
            RootVisual = new PhoneApplicationFrame();
        }
    }

    public class ExamplePage : PhoneApplicationPage
    {
        internal Grid LayoutRoot;

        public ExamplePage()
        {
            Application.LoadComponent(this, new Uri("/AdExample;component/ExamplePage.xaml", UriKind.Relative));
        }
    }

    public class XamlAdPage : PhoneApplicationPage
    {
        internal StackPanel LayoutRoot;
        internal TorranorAd XamlAd;
        internal TorranorAd UntypedAd;

        public XamlAdPage()
        {
            Application.LoadComponent(this, new Uri("/AdExample;component/XamlAdPage.xaml", UriKind.Relative));
        }
    }
}
