using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace PhoneDirect3DXamlAppInterop
{
    public class App : Application
    {
        /// <summary>
        /// The root frame of the phone application.
        /// </summary>
        public static PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            RootFrame = new PhoneApplicationFrame();
            RootFrame.UriMapper = new AssociationUriMapper();
            RootVisual = RootFrame;
        }
    }

    /// <summary>
    /// A file opened with this app arrives as /FileTypeAssociation?fileToken=T and goes to
    /// GameView with that token; every other uri stays as it is.
    /// </summary>
    public class AssociationUriMapper : UriMapperBase
    {
        public override Uri MapUri(Uri uri)
        {
            string tempUri = Uri.UnescapeDataString(uri.ToString());
            if (tempUri.Contains("/FileTypeAssociation"))
            {
                int fileIDIndex = tempUri.IndexOf("fileToken=") + 10;
                return new Uri("/GameView.xaml?fileToken=" + tempUri.Substring(fileIDIndex), UriKind.Relative);
            }
            return uri;
        }
    }
}
