/*
 * All four static events are hooked before any ad is requested, so none of their first firings is
 * missed. The phone is then driven by text commands, and each screen it returns is printed. Show
 * echoes a command, prints the phone's output, then drains every request the ad server has queued,
 * so each request appears under the command that caused it.
 */
using System;
using System.Collections.Generic;
using PhoneHost;

namespace Torranor.Nokia.Ad.Example
{
    /// <summary>
    /// Shows a banner made with TorranorAd.DisplayAd, the banner placed in XAML, then an
    /// interstitial, printing each request the ad server got, the events and the screen.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Disposing the server at the end of the using block ends it after the last command.
            using (AdServerProcess server = new AdServerProcess())
            {
                // The library's ad host is reached through the ad server stand-in.
                Environment.SetEnvironmentVariable("HTTP_PROXY", server.Proxy.ToString());
                TorranorAd.AdReceived += sender => Console.WriteLine("event: AdReceived from " + sender.GetType().Name);
                TorranorAd.DefaultAdReceived += sender => Console.WriteLine("event: DefaultAdReceived from " + sender.GetType().Name);
                TorranorAd.AdFailed += sender => Console.WriteLine("event: AdFailed from " + sender.GetType().Name);
                TorranorAd.AdClicked += sender => Console.WriteLine("event: AdClicked from " + sender.GetType().Name);

                // The app is started first and the page opened next, so that page.LayoutRoot
                // exists before it is passed as the banner's container.
                Phone phone = new Phone(new ExampleApp());
                phone.IdleMilliseconds = 1000;
                phone.Do("go /ExamplePage.xaml");
                Dictionary<TorranorAd.IaOptionalParams, string> optionalParams = new Dictionary<TorranorAd.IaOptionalParams, string>();
                optionalParams.Add(TorranorAd.IaOptionalParams.Key_Age, "30");
                optionalParams.Add(TorranorAd.IaOptionalParams.Key_Keywords, "local news");
                ExamplePage page = (ExamplePage)phone.Page;
                Console.WriteLine("DisplayAd banner: " + TorranorAd.DisplayAd("example-app", TorranorAd.IaAdType.IaAdType_Banner, page.LayoutRoot, 60, optionalParams));
                Show(phone, "wait 0", server);
                Show(phone, "go /XamlAdPage.xaml", server);
                Show(phone, "back", server);
                // The interstitial is requested with no container and 0, unlike the banner, which
                // got LayoutRoot.
                Console.WriteLine("DisplayAd interstitial: " + TorranorAd.DisplayAd("example-app", TorranorAd.IaAdType.IaAdType_Interstitial, null, 0, optionalParams));
                Show(phone, "wait 0", server);
                Show(phone, "link 2", server);
            }
        }

        private static void Show(Phone phone, string command, AdServerProcess server)
        {
            Console.WriteLine("> " + command);
            Console.Write(phone.Do(command));
            string request;
            // TryTake returns false as soon as the queue is empty. A request that arrives later is
            // printed by the next Show.
            while (server.Requests.TryTake(out request))
            {
                Console.WriteLine("ad server got: " + request);
            }
        }
    }
}
