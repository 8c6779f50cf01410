using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Torranor.Nokia.Ad
{
    /// <summary>
    /// The library's full-screen page. With "url" it shows that page in a browser, as when an ad
    /// is clicked. With "aid" and "distId" it fills the page with an interstitial ad; the optional
    /// pairs are the "optParams" value and go with its request.
    /// </summary>
    public partial class TorranorFullScreenPage : PhoneApplicationPage
    {
        private TorranorAdControl adControl;

        public TorranorFullScreenPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            string url, aid;
            if (NavigationContext.QueryString.TryGetValue("url", out url))
            {
                Browser.Visibility = Visibility.Visible;
                Browser.Navigate(new Uri(url, UriKind.Absolute));
            }
            else if (adControl == null && NavigationContext.QueryString.TryGetValue("aid", out aid))
            {
                adControl = new TorranorAdControl(aid, TorranorAd.IaAdType.IaAdType_Interstitial, LayoutRoot, 0, NavigationContext.QueryString["distId"], NavigationContext.QueryString["optParams"]);
            }
        }
    }
}
