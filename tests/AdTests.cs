/*
 * These tests drive the example app through Phone and check two things: the URLs the ad library
 * sends to one shared ad server, and what the screen then shows. The fixture makes that server the
 * default web proxy for every test in the class, and the constructor empties the request queue
 * that earlier tests left. Each test starts on the example page with the static ad events recorded
 * in a list, and Dispose unhooks them so earlier instances stop recording. Request and NoRequest
 * read the server's queue, and Banner shows a banner in the page's LayoutRoot grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Controls;
using PhoneHost;
using Torranor.Nokia.Ad;
using Torranor.Nokia.Ad.Example;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One ad server for the ad tests, reached as the HTTP proxy.
    /// </summary>
    public sealed class AdServerFixture : IDisposable
    {
        public readonly AdServerProcess Server = new AdServerProcess();

        public AdServerFixture()
        {
            // Every WebRequest that does not set its own proxy, including the ad library's, then
            // goes through the server, which records it whatever host it names.
            WebRequest.DefaultWebProxy = new WebProxy(Server.Proxy);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class AdTests : PhoneTest, IClassFixture<AdServerFixture>
    {
        /// <summary>
        /// The leading ^ anchors each pattern built from this at the start of the request URL. The
        /// dots in it match any character.
        /// </summary>
        private const string Endpoint = "^http://wv.adserver.example/simpleM2M/";
        private readonly AdServerProcess server;
        private readonly List<string> events = new List<string>();

        /// <summary>
        /// A second of idle time after each command, instead of Phone's 50 ms, leaves room for the
        /// ad server's answer before the screen is read.
        /// </summary>
        public AdTests(AdServerFixture fixture) : base(() => new Phone(new ExampleApp()) { IdleMilliseconds = 1000 })
        {
            server = fixture.Server;
            string old;
            // The empty loop drops requests left from earlier tests, so Request sees only this
            // test's.
            while (server.Requests.TryTake(out old))
            {
            }
            TorranorAd.AdReceived += OnAdReceived;
            TorranorAd.DefaultAdReceived += OnDefaultAdReceived;
            TorranorAd.AdFailed += OnAdFailed;
            TorranorAd.AdClicked += OnAdClicked;
            Phone.Do("go /ExamplePage.xaml");
        }

        public override void Dispose()
        {
            TorranorAd.AdReceived -= OnAdReceived;
            TorranorAd.DefaultAdReceived -= OnDefaultAdReceived;
            TorranorAd.AdFailed -= OnAdFailed;
            TorranorAd.AdClicked -= OnAdClicked;
            base.Dispose();
        }

        private void OnAdReceived(object sender)
        {
            // This records True when the sender is the grid's last child, which the tests expect
            // to be the control DisplayAd added.
            events.Add("AdReceived " + (sender == Grid.Children.LastOrDefault()));
        }

        private void OnDefaultAdReceived(object sender)
        {
            events.Add("DefaultAdReceived");
        }

        private void OnAdFailed(object sender)
        {
            events.Add("AdFailed");
        }

        private void OnAdClicked(object sender)
        {
            events.Add("AdClicked");
        }

        private Grid Grid
        {
            get { return (Grid)Phone.Page.FindName("LayoutRoot"); }
        }

        private string Request()
        {
            string request;
            // The test fails with "no request" when TryTake gives nothing within its 5000 limit;
            // otherwise the request URL is returned for matching.
            Assert.True(server.Requests.TryTake(out request, 5000), "no request");
            return request;
        }

        private void NoRequest()
        {
            string request;
            // The unexpected request is the failure message, so a failing test shows which URL
            // arrived.
            Assert.False(server.Requests.TryTake(out request, 200), request);
        }

        private string Banner(string appId, int reloadTime)
        {
            Assert.True(TorranorAd.DisplayAd(appId, TorranorAd.IaAdType.IaAdType_Banner, Grid, reloadTime));
            // The zero wait lets the phone run its idle time so the ad request is answered; the
            // screen after that is returned.
            return Phone.Do("wait 0");
        }

        [Fact]
        public void BannerAndTextAdsRequestTheirEndpointAndShow()
        {
            Dictionary<TorranorAd.IaOptionalParams, string> optionalParams = new Dictionary<TorranorAd.IaOptionalParams, string>();
            optionalParams.Add(TorranorAd.IaOptionalParams.Key_Age, "30");
            optionalParams.Add(TorranorAd.IaOptionalParams.Key_Distribution_Id, " 7 88");
            optionalParams.Add(TorranorAd.IaOptionalParams.Key_Gender, "male");
            optionalParams.Add(TorranorAd.IaOptionalParams.Key_Keywords, "local news");
            optionalParams.Add(TorranorAd.IaOptionalParams.Key_Msisdn, "123");

            Assert.True(TorranorAd.DisplayAd("banner-app", TorranorAd.IaAdType.IaAdType_Banner, Grid, 60, optionalParams));
            string screen = Phone.Do("wait 0");

            // The anchored pattern shows which options are sent: age as a, keywords with the space
            // removed as k, and the msisdn as mn. The gender and the distribution id send nothing,
            // and po stays 659.
            Assert.Matches(Endpoint + @"clientRequestWVBannerOnly\?aid=banner-app&v=2.0.1-WP-S-1.0.8&po=659&hid=[A-Za-z0-9+/]+=*&w=480&h=800&a=30&k=localnews&mn=123&t=\d+$", Request());
            Assert.Contains("browser 480x80: An ad for banner-app", screen);
            Assert.Equal(new[] { "AdReceived True" }, events);

            Assert.True(TorranorAd.DisplayAd("text-app", TorranorAd.IaAdType.IaAdType_Text, Grid, 60));
            Phone.Do("wait 0");
            // The text ad uses its own endpoint and po=788, and it now carries a cid saved from
            // the first answer.
            Assert.Matches(Endpoint + @"clientRequestWVTextOnly\?aid=text-app&v=[^&]+&po=788&hid=[^&]+&w=480&h=800&cid=\w+&t=\d+$", Request());
        }

        [Fact]
        public void XamlAdSendsItsPropertiesAndUntypedAdShowsNothing()
        {
            Phone.Do("go /XamlAdPage.xaml");

            // Age, external id, gender (as F) and keywords come from the ad's XAML. The second,
            // untyped ad sends no request and gets no content.
            Assert.Matches(Endpoint + @"clientRequestWVBannerOnly\?aid=xaml-app&v=[^&]+&po=659&hid=[^&]+&w=480&h=800&a=25&eid=e1&g=F&k=puzzlegames&t=\d+$", Request());
            NoRequest();
            Assert.Null(((TorranorAd)Phone.Page.FindName("UntypedAd")).Content);
        }

        [Fact]
        public void HouseAdIsDefaultAndFailuresRestartTheTimer()
        {
            Banner("house-app", 60);
            Assert.Equal(new[] { "DefaultAdReceived" }, events);
            Request();

            Phone.Do("go /ExamplePage.xaml");
            Banner("fail-app", 60);
            Request();
            Phone.Do("go /ExamplePage.xaml");
            Banner("noad-app", 60);
            Assert.Equal(new[] { "DefaultAdReceived", "AdFailed", "AdFailed" }, events);
            Request();

            // noad-app's timer keeps running after its failure, so a 60-second wait brings its
            // next request.
            Phone.Do("wait 60");
            Assert.Contains("aid=noad-app", Request());
        }

        [Fact]
        public void ClientIdIsStoredAndSentNext()
        {
            Banner("cid-app", 30);
            Assert.DoesNotContain("cid=", Request());
            // The cid saved from the first answer is read from cid.txt under Storage and must
            // appear in the next request.
            string cid = File.ReadAllText(Path.Combine(Storage, "cid.txt"));

            Phone.Do("wait 30");

            Assert.Contains("&cid=" + cid + "&t=", Request());
        }

        [Fact]
        public void ReloadIntervalIsClampedAndSkippedWhenCovered()
        {
            // Each pair holds the reload time given and the seconds until the next request: 10
            // becomes 30, 500 becomes 300, 0 gives 300 and -5 gives 60. Nothing may come one
            // second early.
            foreach (int[] reload in new[] { new[] { 0, 300 }, new[] { -5, 60 }, new[] { 10, 30 }, new[] { 500, 300 }, new[] { 100, 100 } })
            {
                Phone.Do("go /ExamplePage.xaml");
                Banner("reload-app", reload[0]);
                Request();
                Phone.Do("wait " + (reload[1] - 1));
                NoRequest();
                Phone.Do("wait 1");
                Request();
            }

            // A grid added after the ad stops the ad from being the grid's last child. With the
            // last reload time of 100, a wait of 100 then brings no request.
            Grid.Children.Add(new Grid());
            Phone.Do("wait 100");
            NoRequest();
        }

        [Fact]
        public void TapOnAdOpensItsPageAndReloadsTheBanner()
        {
            Banner("click-app", 60);
            Request();

            // Link 1 of the last visible browser, which is the banner's, opens the full-screen
            // page with the click URL.
            string screen = Phone.Do("link 1");

            Assert.Equal(new[] { "AdReceived True", "AdClicked" }, events);
            Assert.Contains("[page /Torranor.Nokia.Ad;component/TorranorFullScreenPage.xaml?url=http://ads.example/click?session=", screen);
            Assert.Contains(": Landing page of http://ads.example/click?session=", screen);
            // Both requests are taken before checking, because the banner reload and the landing
            // page can reach the server in either order.
            string[] requests = { Request(), Request() };
            Assert.Contains(requests, r => r.Contains("clientRequestWVBannerOnly?aid=click-app"));
            Assert.Contains(requests, r => r.StartsWith("http://ads.example/click?session="));
        }

        [Fact]
        public void InterstitialFillsTheFullScreenPageUntilSkippedOrFailed()
        {
            Dictionary<TorranorAd.IaOptionalParams, string> optionalParams = new Dictionary<TorranorAd.IaOptionalParams, string>();
            optionalParams.Add(TorranorAd.IaOptionalParams.Key_Age, "40");
            optionalParams.Add(TorranorAd.IaOptionalParams.Key_External_Id, "e2");

            // An interstitial takes no grid and a reload time of 0, yet it is accepted, whereas a
            // banner with a null grid is refused below.
            Assert.True(TorranorAd.DisplayAd("inter-app", TorranorAd.IaAdType.IaAdType_Interstitial, null, 0, optionalParams));
            string screen = Phone.Do("wait 0");

            Assert.Contains("[page /Torranor.Nokia.Ad;component/TorranorFullScreenPage.xaml?aid=inter-app&distId=659&optParams=&a=40&eid=e2]", screen);
            Assert.Contains("browser 480x800: An ad for inter-app", screen);
            Assert.Matches(Endpoint + @"clientRequestWVFullScreenTouch\?aid=inter-app&v=[^&]+&po=659&hid=[^&]+&w=480&h=800&a=40&eid=e2&t=\d+$", Request());
            // Link 2 of the interstitial leads back to the example page.
            Assert.Contains("[page /ExamplePage.xaml]", Phone.Do("link 2"));

            Assert.True(TorranorAd.DisplayAd("fail-inter-app", TorranorAd.IaAdType.IaAdType_Interstitial, null, 0));
            // A failed interstitial leaves the example page shown, though its request was still
            // sent.
            Assert.Contains("[page /ExamplePage.xaml]", Phone.Do("wait 0"));
            Assert.Contains("aid=fail-inter-app", Request());
        }

        [Fact]
        public void DisplayAdRefusesBadArguments()
        {
            // An empty app id, the type value 4 and a banner without a grid each make DisplayAd
            // return false; afterwards the grid stays empty and no request is sent.
            Assert.False(TorranorAd.DisplayAd("", TorranorAd.IaAdType.IaAdType_Banner, Grid, 0));
            Assert.False(TorranorAd.DisplayAd("app", (TorranorAd.IaAdType)4, Grid, 0));
            Assert.False(TorranorAd.DisplayAd("app", TorranorAd.IaAdType.IaAdType_Banner, null, 0));

            Phone.Do("wait 0");
            Assert.Empty(Grid.Children);
            NoRequest();
        }
    }
}
