/*
 * Hosts a WebBrowser inside a caller-supplied Grid that fetches ad HTML over HTTP, displays it and
 * reports the outcome through the AdReceived, DefaultAdReceived, AdFailed and AdClicked events.
 * The constructor builds a fixed base request URL and adds the browser to the grid. The browser's
 * first Loaded event navigates to a tiny probe page whose script reports the user agent, and
 * ScriptNotify then issues the first request. The response is read on a background callback and
 * marshaled to the dispatcher, where it is injected into the browser. LoadCompleted queries page
 * script for session, cid and status, persisting the cid for later requests. Non-interstitial ads
 * are refreshed by a timer that skips requests while the browser is covered; interstitials have no
 * timer and navigate back on failure or skip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Info;
using System.Windows.Navigation;
using System.Net;
using System.IO;
using System.Text;
using System.IO.IsolatedStorage;

namespace Torranor.Nokia.Ad
{

    internal class TorranorAdControl
    {
        /// <summary>
        /// Grid that owns the browser; its Unloaded event stops the refresh timer.
        /// </summary>
        Grid iaRoot;
        WebBrowser iaWebBrowser;
        /// <summary>
        /// Built once in the constructor; GetRequestUrl appends the stored cid and a timestamp to
        /// it on every request.
        /// </summary>
        string iaBaseRequest;

        public delegate void IaAdReceived();
        public event IaAdReceived AdReceived;

        public delegate void IaDefaultAdReceived();
        public event IaDefaultAdReceived DefaultAdReceived;

        public delegate void IaAdFailed();
        public event IaAdFailed AdFailed;

        public delegate void IaAdClicked();
        public event IaAdClicked AdClicked;

        /// <summary>
        /// Stays null for interstitials, so every use checks for null. ReloadAd dereferences it
        /// directly, but every path into ReloadAd only runs when the timer exists.
        /// </summary>
        DispatcherTimer timer = null;

        string sessionId;
        string cid;
        string aid;

        /// <summary>
        /// Selects the server endpoint, whether a refresh timer exists, the browser's layout, and
        /// whether failure or skip navigates back.
        /// </summary>
        TorranorAd.IaAdType iaAdType;

        /// <summary>
        /// Empty until the probe page reports it through ScriptNotify; RequestAd sends it as the
        /// User-Agent header.
        /// </summary>
        string userAgent;
        /// <summary>
        /// True until the first LoadCompleted, which belongs to the probe page. Loaded uses it to
        /// choose between navigating to the probe page and requesting an ad directly.
        /// </summary>
        bool isFirst;
        /// <summary>
        /// Tracks whether the browser is in the visual tree; a received page is only navigated into
        /// the browser while this is true.
        /// </summary>
        bool isLoaded;
        /// <summary>
        /// Set when an ad click opens the full-screen page. For interstitials it stops Loaded from
        /// requesting again when the browser reloads on return.
        /// </summary>
        bool isClicked;

        public TorranorAdControl(string appId,
                            TorranorAd.IaAdType adType,
                            Grid rootGrid,
                            int reloadTime,
                            string distIdStr,
                            string optionalParamsStr)
        {
            aid = appId;
            iaAdType = adType;
            iaRoot = rootGrid;
            iaRoot.Unloaded += iaRoot_Unloaded;
            SetBaseRequest(distIdStr, optionalParamsStr);

            // Clamps the reload time in seconds: 10 gives 30, 120 stays 120, 600 gives 300, 0
            // gives 300, and any negative value gives 60. The timer is not started here; it first
            // starts after a response or a failure.
            if (iaAdType != TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                // create a timer for reload
                this.timer = new DispatcherTimer();
                if (reloadTime > 0)
                {
                    if (reloadTime < 30)
                    {
                        this.timer.Interval = TimeSpan.FromSeconds(30);
                    }
                    else if (reloadTime > 300)
                    {
                        this.timer.Interval = TimeSpan.FromSeconds(300);
                    }
                    else
                    {
                        this.timer.Interval = TimeSpan.FromSeconds(reloadTime);
                    }
                }
                else if (reloadTime == 0)
                {
                    this.timer.Interval = TimeSpan.FromSeconds(300);
                }
                else
                {
                    this.timer.Interval = TimeSpan.FromSeconds(60);
                }
                this.timer.Tick += new EventHandler(OnTimerTick);
            }
            else
            {
                timer = null;
            }


            // Created collapsed so nothing shows before an ad arrives. Script must be enabled
            // because both the probe page and the GetIa* queries run JavaScript.
            iaWebBrowser = new WebBrowser();
            iaWebBrowser.Visibility = Visibility.Collapsed;
            iaWebBrowser.IsScriptEnabled = true;
            iaWebBrowser.Loaded += new RoutedEventHandler(iaWebBrowser_Loaded);
            iaWebBrowser.Navigating += new EventHandler<NavigatingEventArgs>(iaWebBrowser_Navigating);
            iaWebBrowser.LoadCompleted += new LoadCompletedEventHandler(iaWebBrowser_LoadCompleted);
            iaWebBrowser.ScriptNotify += new EventHandler<NotifyEventArgs>(iaWebBrowser_ScriptNotify);
            iaWebBrowser.Unloaded += new RoutedEventHandler(iaWebBrowser_Unloaded);
            isLoaded = false;
            isFirst = true;
            isClicked = false;

            // Adding the browser to the grid raises Loaded once it is in the tree, which starts
            // the whole request sequence.
            iaRoot.Children.Add(iaWebBrowser);
        }

        /// <summary>
        /// Stops refreshing once the host grid leaves the tree. A later Loaded request restarts the
        /// timer through the response or failure path.
        /// </summary>
        private void iaRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Parameters are concatenated without escaping. optionalParamsStr is appended verbatim, so
        /// the caller must supply it with its own leading &amp; separators.
        /// </summary>
        private void SetBaseRequest(string distIdStr, string optionalParamsStr)
        {
            iaBaseRequest = "http://wv.adserver.example/simpleM2M/";

            if (iaAdType == TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                iaBaseRequest += "clientRequestWVFullScreenTouch?";
            }
            else if (iaAdType == TorranorAd.IaAdType.IaAdType_Text)
            {
                iaBaseRequest += "clientRequestWVTextOnly?";
            }
            else
            {
                iaBaseRequest += "clientRequestWVBannerOnly?";
            }

            iaBaseRequest += "aid=" + aid;
            iaBaseRequest += "&v=2.0.1-WP-S-1.0.8";

            iaBaseRequest += "&po=" + distIdStr;

            // The device id is base64-encoded into hid and left out entirely when the property is
            // null or empty.
            byte[] uniqueIdBytes = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");
            if ((uniqueIdBytes != null) && (uniqueIdBytes.Length > 0))
            {
                iaBaseRequest += "&hid=" + Convert.ToBase64String(uniqueIdBytes);
            }

            // Width and height are added only when positive. If the root visual has not been laid
            // out yet, they are omitted.
            if (Application.Current != null
                && Application.Current.RootVisual != null
                && Application.Current.RootVisual.RenderSize != null)
            {
                if (Application.Current.RootVisual.RenderSize.Width > 0)
                {
                    iaBaseRequest += "&w=" + Application.Current.RootVisual.RenderSize.Width.ToString();
                }
                if (Application.Current.RootVisual.RenderSize.Height > 0)
                {
                    iaBaseRequest += "&h=" + Application.Current.RootVisual.RenderSize.Height.ToString();
                }
            }

            iaBaseRequest += optionalParamsStr;
        }

        /// <summary>
        /// Reads the whole of cid.txt as UTF-8 and appends it as cid. The UtcTicks timestamp makes
        /// each URL distinct, so repeated requests are not served from a cache.
        /// </summary>
        private string GetRequestUrl()
        {
            string urlString = iaBaseRequest;
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            if (isoStore.FileExists("cid.txt"))
            {
                using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("cid.txt", FileMode.Open, isoStore))
                {
                    long fileStreamLength = fileStream.Length;
                    byte[] fileContent = new byte[fileStreamLength];
                    fileStream.Read(fileContent, 0, (int)fileStreamLength);

                    urlString += "&cid=" + Encoding.UTF8.GetString(fileContent, 0, (int)fileStreamLength);
                }
            }

            urlString += "&t=" + DateTimeOffset.Now.UtcTicks.ToString();

            return urlString;
        }

        /// <summary>
        /// Returns immediately; HandleGetWebPageResponse receives the response on a background
        /// thread.
        /// </summary>
        private void RequestAd()
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(GetRequestUrl(), UriKind.Absolute));
            webRequest.Headers["User-Agent"] = userAgent;
            WebRequestUpdateState updateState = new WebRequestUpdateState();
            updateState.AsyncWebRequest = webRequest;
            webRequest.BeginGetResponse(new AsyncCallback(HandleGetWebPageResponse), updateState);
        }

        /// <summary>
        /// Both callers run on the UI thread, so AdFailed is raised there. Stopping before starting
        /// restarts the full interval, so the next retry waits one whole period. An interstitial
        /// instead leaves its page by navigating back.
        /// </summary>
        private void HandleAdFailed()
        {
            if (AdFailed != null)
            {
                AdFailed();
            }

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (timer != null)
                {
                    if (timer.IsEnabled)
                        timer.Stop();
                    timer.Start();
                }
            }
            );

            if (iaAdType == TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                var phoneApplicationPage = (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;
                phoneApplicationPage.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Loaded fires every time the browser re-enters the tree. An interstitial that was clicked
        /// is not re-requested when the user returns from the full-screen page, and isLoaded is not
        /// set in that case.
        /// </summary>
        void iaWebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isClicked || iaAdType != TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                isLoaded = true;
                if (isFirst)
                {
                    // The body's onload passes navigator.userAgent to window.external.notify,
                    // which raises ScriptNotify.
                    iaWebBrowser.NavigateToString("<html><body onload=\"window.external.notify(navigator.userAgent);\"></body></html>");
                }
                else
                {
                    RequestAd();
                }
            }
        }

        void iaWebBrowser_Unloaded(object sender, RoutedEventArgs e)
        {
            isLoaded = false;
        }

        void iaWebBrowser_ScriptNotify(object sender, NotifyEventArgs e)
        {
            // e.Value should be the userAgent
            userAgent = e.Value;

            // The first real ad request waits until this point so that it carries the browser's
            // own user agent.
            RequestAd();

            if (iaAdType == TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                // An interstitial fills the root visual immediately. A banner stays collapsed at
                // height 1 until LoadCompleted sizes and shows it.
                Size windowSize = Application.Current.RootVisual.RenderSize;

                iaWebBrowser.Width = windowSize.Width;
                iaWebBrowser.Height = windowSize.Height;
                iaWebBrowser.Margin = new Thickness(0, 0, 0, 0);
                iaWebBrowser.Visibility = Visibility.Visible;
            }
            else
            {
                iaWebBrowser.Height = 1;
                iaWebBrowser.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Carries the request into the async callback, which stores the response on the same
        /// object.
        /// </summary>
        public class WebRequestUpdateState
        {
            public HttpWebRequest AsyncWebRequest { get; set; }
            public HttpWebResponse AsyncWebResponse { get; set; }
        }

        /// <summary>
        /// Runs on a background thread. Any exception or non-OK status leaves sWebPage empty, and
        /// that empty value is the failure signal.
        /// </summary>
        private void HandleGetWebPageResponse(IAsyncResult asyncResult)
        {
            string sWebPage = string.Empty;
            WebRequestUpdateState updateState = (WebRequestUpdateState)asyncResult.AsyncState;
            try
            {
                HttpWebRequest webRequest = updateState.AsyncWebRequest;
                updateState.AsyncWebResponse
                    = (HttpWebResponse)webRequest.EndGetResponse(asyncResult);
                if (updateState.AsyncWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader sr = new StreamReader(
                                updateState.AsyncWebResponse.GetResponseStream(),
                                Encoding.UTF8);
                    sWebPage = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (Exception)
            {
                // an empty page is reported as a failure on the dispatcher below
            }
            finally
            {
                // Browser, timer and events are UI objects, so all handling moves to the
                // dispatcher whatever the outcome.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (sWebPage.Length > 0)
                    {
                        sessionId = "";
                        if (isLoaded)
                        {
                            // When the browser is not loaded the page is dropped, but the timer
                            // still restarts, so refreshing continues.
                            iaWebBrowser.NavigateToString("<html><head></head><body id=\"iaBody\">" + sWebPage + "</body></html>");
                        }
                        if (timer != null)
                        {
                            timer.Start();
                        }
                    }
                    else
                    {
                        HandleAdFailed();
                    }
                }
                );
            }
        }

        /// <summary>
        /// URLs containing torranor-skip close the page by going back. URLs without clientRequest
        /// count as clicks and open the full-screen page with the URL escaped into its url query
        /// parameter. URLs that contain clientRequest, which every request built by SetBaseRequest
        /// does, load normally inside the browser.
        /// </summary>
        void iaWebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            var phoneApplicationPage = (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;

            if ((e.Uri.ToString().Contains("torranor-skip")))
            {
                e.Cancel = true;
                phoneApplicationPage.NavigationService.GoBack();
            }
            else if ((!e.Uri.ToString().Contains("clientRequest")))
            {
                e.Cancel = true;
                if (AdClicked != null)
                {
                    AdClicked();
                }

                isClicked = true;

                phoneApplicationPage.NavigationService.Navigate(new Uri("/Torranor.Nokia.Ad;component/TorranorFullScreenPage.xaml?url=" + Uri.EscapeDataString(e.Uri.ToString()), UriKind.Relative));

                if (timer != null)
                {
                    // After a click, a banner requests a fresh ad and restarts its timer.
                    ReloadAd();
                }
            }
        }

        /// <summary>
        /// The first completion comes from the probe page and is ignored. Later completions come
        /// from ad pages, whose script functions are queried for results.
        /// </summary>
        void iaWebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (isFirst)
            {
                isFirst = false;
                return;
            }

            try
            {
                if (iaAdType != TorranorAd.IaAdType.IaAdType_Interstitial)
                {
                    iaWebBrowser.Margin = new Thickness(0, 0, 0, 0);
                    // Banners get a fixed 480 by 80 size only once content has actually loaded.
                    iaWebBrowser.Width = 480;
                    iaWebBrowser.Height = 80;
                    iaWebBrowser.Visibility = Visibility.Visible;
                }

                sessionId = iaWebBrowser.InvokeScript("eval", "GetIaSession();") as string;

                cid = iaWebBrowser.InvokeScript("eval", "GetIaCid();") as string;

                // A null or empty cid leaves any earlier cid.txt in place. A non-empty one
                // overwrites the file, and GetRequestUrl sends it on later requests.
                if (cid != null && cid.Length > 0)
                {
                    IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
                    byte[] fileContent = Encoding.UTF8.GetBytes(cid);

                    using (IsolatedStorageFileStream fileStream = isoStore.CreateFile("cid.txt"))
                    {
                        fileStream.Write(fileContent, 0, fileContent.Length);
                    }
                }

                string err = iaWebBrowser.InvokeScript("eval", "GetIaError();") as string;
                // OK and Unknown App Id both count as a received ad, House Ad counts as a default
                // ad, and any other value, including null, counts as a failure.
                if (err == "OK" || err == "Unknown App Id")
                {
                    if (AdReceived != null)
                    {
                        AdReceived();
                    }
                }
                else if (err == "House Ad")
                {
                    if (DefaultAdReceived != null)
                    {
                        DefaultAdReceived();
                    }
                }
                else        // no ad
                {
                    HandleAdFailed();
                }

            }
            catch (Exception ex)
            {
                if (timer != null)
                {
                    ReloadAd();
                }
                else
                {
                    HandleAdFailed();
                }
            }
        }

        void OnTimerTick(object sender, EventArgs e)
        {
            ReloadAd();
        }

        /// <summary>
        /// Stopping first keeps the timer from ticking while the request is being decided. The
        /// request is skipped while the browser is covered, and exceptions from the obstruction
        /// check are swallowed so refreshing never stops. The timer is always restarted.
        /// </summary>
        private void ReloadAd()
        {
            timer.Stop();

            try
            {
                if (!IsElementObstructed(iaWebBrowser))
                {
                    RequestAd();
                }
            }
            catch (Exception ex)
            {
            }

            timer.Start();
        }

        /// <summary>
        /// Walks up the visual tree to the nearest PhoneApplicationPage and returns null if there
        /// is none.
        /// </summary>
        private static PhoneApplicationPage GetPage(DependencyObject target)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(target);

            while (parent != null && !(parent is PhoneApplicationPage))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as PhoneApplicationPage;
        }

        /// <summary>
        /// Same walk as GetPage, but it stops at the PhoneApplicationFrame.
        /// </summary>
        private static PhoneApplicationFrame GetFrame(DependencyObject target)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(target);

            while (parent != null && !(parent is PhoneApplicationFrame))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as PhoneApplicationFrame;
        }

        /// <summary>
        /// For LandscapeLeft the axes are swapped: (10,20,480,80) becomes (20,10,80,480). For other
        /// landscape orientations Y is also mirrored: the same rectangle becomes (20, 800-10-480 =
        /// 310, 80, 480).
        /// </summary>
        private static Rect TransformBoundsToPortrait(Rect bounds, PhoneApplicationPage page)
        {
            // Orientation is not landscape, no transforms to Portrait required.
            if ((page.Orientation & PageOrientation.Portrait) > 0)
            {
                return bounds;
            }

            if (page.Orientation == PageOrientation.LandscapeLeft)
            {
                return new Rect(bounds.Y, bounds.X, bounds.Height, bounds.Width);
            }
            return new Rect(bounds.Y, 800 - bounds.X - bounds.Width, bounds.Height, bounds.Width);
        }

        /// <summary>
        /// Hit-tests the browser's on-screen rectangle on the page. The browser counts as
        /// obstructed when the first hit element is neither the browser nor one of its descendants.
        /// No hits means not obstructed.
        /// </summary>
        private static bool IsElementObstructed(FrameworkElement target)
        {
            PhoneApplicationPage page = GetPage(target);
            PhoneApplicationFrame frame = GetFrame(target);
            GeneralTransform transform = target.TransformToVisual(frame);

            Rect viewportBounds = TransformBoundsToPortrait(
                transform.TransformBounds(
                    new Rect(0, 0, target.ActualWidth, target.ActualHeight)), page);

            IEnumerable<UIElement> hitTestResults
                = VisualTreeHelper.FindElementsInHostCoordinates(viewportBounds, page);

            return hitTestResults != null
                && hitTestResults.Count() > 0
                && !IsElementChildOf(hitTestResults.First(), target);
        }

        /// <summary>
        /// Returns true when element is parent itself or has parent among its visual ancestors.
        /// </summary>
        private static bool IsElementChildOf(DependencyObject element, DependencyObject parent)
        {
            while (element != null)
            {
                if (element == parent)
                {
                    return true;
                }

                element = VisualTreeHelper.GetParent(element);
            }

            return false;
        }
    }
}
