/*
 * A Windows Phone user control that requests ads, either set up in XAML through its dependency
 * properties or built from code with explicit arguments. In XAML use, the Loaded handler gathers
 * the non-null properties into an optional-parameter dictionary. The code constructors and the
 * static DisplayAd helper pass their arguments straight in. Every path validates the inputs and
 * registers a static Closing handler. Interstitials then navigate to a full-screen page; banner
 * and text ads build a TorranorAdControl on a fresh Grid and forward its four events to static
 * events, with the wrapper as sender.
 */
using System;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using System.Windows.Navigation;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.Shell;
using System.Threading;

namespace Torranor.Nokia.Ad
{
    public class TorranorAd : UserControl
    {
        /// <summary>
        /// Built anew on each banner or text setup, set as Content and handed to the
        /// TorranorAdControl; it stays null for interstitials.
        /// </summary>
        private Grid iaGrid;
        /// <summary>
        /// Static, so each DisplayAd call overwrites it; controls created by earlier calls remain
        /// in their root grids and keep raising events.
        /// </summary>
        private static TorranorAd iaAd = null;

        /// <summary>
        /// Registered without metadata or change callbacks, so these properties are read once in
        /// TorranorAd_Loaded; values changed after that do not reach the current ad.
        /// </summary>
        public static readonly DependencyProperty AppIDProperty = DependencyProperty.Register("AppID", typeof(string), typeof(TorranorAd), null);
        public string AppID
        {
            get { return GetValue(AppIDProperty) as string; }
            set { SetValue(AppIDProperty, value); }
        }

        /// <summary>
        /// Must be 1 to 3 once cast to int; any other value, such as 0, makes ValidateParameters
        /// reject the setup.
        /// </summary>
        public static readonly DependencyProperty AdTypeProperty = DependencyProperty.Register("AdType", typeof(TorranorAd.IaAdType), typeof(TorranorAd), null);
        public TorranorAd.IaAdType AdType
        {
            get { return (TorranorAd.IaAdType)GetValue(AdTypeProperty); }
            set { SetValue(AdTypeProperty, value); }
        }
        /// <summary>
        /// Passed unchanged to TorranorAdControl for banner and text ads; the interstitial path
        /// never reads it.
        /// </summary>
        public static readonly DependencyProperty ReloadTimeProperty = DependencyProperty.Register("ReloadTime", typeof(int), typeof(TorranorAd), null);
        public int ReloadTime
        {
            get { return (int)GetValue(ReloadTimeProperty); }
            set { SetValue(ReloadTimeProperty, value); }
        }
        /// <summary>
        /// Sent only when it is a one- to three-character whole number from 1 to 119; otherwise
        /// GetOptionalParamsStr drops it.
        /// </summary>
        public static readonly DependencyProperty AgeProperty = DependencyProperty.Register("Age", typeof(string), typeof(TorranorAd), null);
        public string Age
        {
            get { return GetValue(AgeProperty) as string; }
            set { SetValue(AgeProperty, value); }
        }
        /// <summary>
        /// Goes into the separate distId value rather than the optional query string; an empty or
        /// all-space value falls back to the per-type default.
        /// </summary>
        public static readonly DependencyProperty DistributionIDProperty = DependencyProperty.Register("DistributionID", typeof(string), typeof(TorranorAd), null);
        public string DistributionID
        {
            get { return GetValue(DistributionIDProperty) as string; }
            set { SetValue(DistributionIDProperty, value); }
        }
        public static readonly DependencyProperty ExternalIDProperty = DependencyProperty.Register("ExternalID", typeof(string), typeof(TorranorAd), null);
        public string ExternalID
        {
            get { return GetValue(ExternalIDProperty) as string; }
            set { SetValue(ExternalIDProperty, value); }
        }
        /// <summary>
        /// Sent only for the exact spellings M, m, F, f, Male or Female; "male" or "FEMALE" is
        /// dropped.
        /// </summary>
        public static readonly DependencyProperty GenderProperty = DependencyProperty.Register("Gender", typeof(string), typeof(TorranorAd), null);
        public string Gender
        {
            get { return GetValue(GenderProperty) as string; }
            set { SetValue(GenderProperty, value); }
        }
        /// <summary>
        /// GPS, Keywords, Location and Msisdn are sent when non-empty, with all spaces removed and
        /// no other checks.
        /// </summary>
        public static readonly DependencyProperty GPSProperty = DependencyProperty.Register("GPS", typeof(string), typeof(TorranorAd), null);
        public string GPS
        {
            get { return GetValue(GPSProperty) as string; }
            set { SetValue(GPSProperty, value); }
        }
        public static readonly DependencyProperty KeywordsProperty = DependencyProperty.Register("Keywords", typeof(string), typeof(TorranorAd), null);
        public string Keywords
        {
            get { return GetValue(KeywordsProperty) as string; }
            set { SetValue(KeywordsProperty, value); }
        }
        public static readonly DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(string), typeof(TorranorAd), null);
        public string Location
        {
            get { return GetValue(LocationProperty) as string; }
            set { SetValue(LocationProperty, value); }
        }
        public static readonly DependencyProperty MsisdnProperty = DependencyProperty.Register("Msisdn", typeof(string), typeof(TorranorAd), null);
        public string Msisdn
        {
            get { return GetValue(MsisdnProperty) as string; }
            set { SetValue(MsisdnProperty, value); }
        }

        /// <summary>
        /// Numbered 1 to 3 with no gaps, which lets ValidateParameters accept a type with a single
        /// range test.
        /// </summary>
        public enum IaAdType
        {
            IaAdType_Banner = 1,
            IaAdType_Text = 2,
            IaAdType_Interstitial = 3
        }

        /// <summary>
        /// Every key except Key_Distribution_Id becomes a short query-string field in
        /// GetOptionalParamsStr; that key is read only by GetDistIdStr.
        /// </summary>
        public enum IaOptionalParams
        {
            Key_Age = 1,
            Key_Distribution_Id = 2,
            Key_External_Id = 3,
            Key_Gender = 4,
            Key_Gps_Coordinates = 5,
            Key_Keywords = 6,
            Key_Location = 7,
            Key_Msisdn = 8
        }

        public delegate void IaAdReceived(object sender);
        /// <summary>
        /// All four handlers are static, so every TorranorAd instance raises the same subscriber
        /// list. The sender argument is the only way to tell which instance raised an event.
        /// </summary>
        private static IaAdReceived adReceivedHandler;
        public static event IaAdReceived AdReceived
        {
            // Lock-free subscribe: read the current list, combine, then swap it in only if the
            // field still holds what was read; if another thread changed it meanwhile, retry with
            // the newer list so no subscription is lost.
            add
            {
                IaAdReceived updated, expected;
                IaAdReceived current = adReceivedHandler;
                do
                {
                    expected = current;
                    updated = (IaAdReceived)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<IaAdReceived>(ref TorranorAd.adReceivedHandler, updated, expected);
                }
                while (current != expected);
            }
            // Same retry loop with Delegate.Remove, which drops the last matching entry; removing
            // a handler that was never added leaves the list unchanged.
            remove
            {
                IaAdReceived updated, expected;
                IaAdReceived current = adReceivedHandler;
                do
                {
                    expected = current;
                    updated = (IaAdReceived)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<IaAdReceived>(ref TorranorAd.adReceivedHandler, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Same lock-free pattern as AdReceived, over its own static list.
        /// </summary>
        public delegate void IaDefaultAdReceived(object sender);
        private static IaDefaultAdReceived defaultAdReceivedHandler;
        public static event IaDefaultAdReceived DefaultAdReceived
        {
            add
            {
                IaDefaultAdReceived updated, expected;
                IaDefaultAdReceived current = defaultAdReceivedHandler;
                do
                {
                    expected = current;
                    updated = (IaDefaultAdReceived)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<IaDefaultAdReceived>(ref TorranorAd.defaultAdReceivedHandler, updated, expected);
                }
                while (current != expected);
            }
            remove
            {
                IaDefaultAdReceived updated, expected;
                IaDefaultAdReceived current = defaultAdReceivedHandler;
                do
                {
                    expected = current;
                    updated = (IaDefaultAdReceived)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<IaDefaultAdReceived>(ref TorranorAd.defaultAdReceivedHandler, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Same lock-free pattern as AdReceived, over its own static list.
        /// </summary>
        public delegate void IaAdFailed(object sender);
        private static IaAdFailed adFailedHandler;
        public static event IaAdFailed AdFailed
        {
            add
            {
                IaAdFailed updated, expected;
                IaAdFailed current = adFailedHandler;
                do
                {
                    expected = current;
                    updated = (IaAdFailed)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<IaAdFailed>(ref TorranorAd.adFailedHandler, updated, expected);
                }
                while (current != expected);
            }
            remove
            {
                IaAdFailed updated, expected;
                IaAdFailed current = adFailedHandler;
                do
                {
                    expected = current;
                    updated = (IaAdFailed)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<IaAdFailed>(ref TorranorAd.adFailedHandler, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Same lock-free pattern as AdReceived, over its own static list.
        /// </summary>
        public delegate void IaAdClicked(object sender);
        private static IaAdClicked adClickedHandler;
        public static event IaAdClicked AdClicked
        {
            add
            {
                IaAdClicked updated, expected;
                IaAdClicked current = adClickedHandler;
                do
                {
                    expected = current;
                    updated = (IaAdClicked)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<IaAdClicked>(ref TorranorAd.adClickedHandler, updated, expected);
                }
                while (current != expected);
            }
            remove
            {
                IaAdClicked updated, expected;
                IaAdClicked current = adClickedHandler;
                do
                {
                    expected = current;
                    updated = (IaAdClicked)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<IaAdClicked>(ref TorranorAd.adClickedHandler, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Used only by DisplayAd; unlike the public parameterless constructor it hooks no Loaded
        /// handler, so an instance that DisplayAd sets up and adds to a grid is not set up a second
        /// time from its empty properties.
        /// </summary>
        private TorranorAd(bool internalConstructor)
        {
        }

        /// <summary>
        /// XAML creates the control here and assigns properties afterwards, so setup waits for
        /// Loaded, when those values are in place.
        /// </summary>
        public TorranorAd()
        {
            this.Loaded += new RoutedEventHandler(this.TorranorAd_Loaded);
        }

        /// <summary>
        /// Same as the four-argument form with no optional parameters, so distId takes the per-type
        /// default and the optional string is empty.
        /// </summary>
        public TorranorAd(string appId, IaAdType adType, int reloadTime) : this(appId, adType, reloadTime, null)
        {
        }

        /// <summary>
        /// Sets up at once rather than on Loaded; if validation fails, the control is left with no
        /// content and no event is raised.
        /// </summary>
        public TorranorAd(string appId, IaAdType adType, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams)
        {
            InitAd(appId, adType, reloadTime, optionalParams);
        }

        public static bool DisplayAd(string appId, TorranorAd.IaAdType adType, Grid rootGrid, int reloadTime)
        {
            return TorranorAd.DisplayAd(appId, adType, rootGrid, reloadTime, null);
        }

        /// <summary>
        /// True means only that the setup ran; whether an ad arrives is reported later through the
        /// static events. False covers no network, an empty appId, an out-of-range type, or a
        /// missing grid for a non-interstitial ad.
        /// </summary>
        public static bool DisplayAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams)
        {
            if (!TorranorAd.ValidateParameters(appId, adType))
            {
                return false;
            }
            // Interstitials show on their own page, so only banner and text ads need a host grid.
            if (adType != TorranorAd.IaAdType.IaAdType_Interstitial && rootGrid == null)
            {
                return false;
            }
            // iaAd holds the most recent control created by DisplayAd. Its child control's events
            // go through that control's own forwarders, so each event reports the control it
            // came from.
            iaAd = new TorranorAd(true);
            if (iaAd == null)
            {
                return false;
            }
            // The Closing handler is static, so it keeps no control alive, and it is removed
            // before it is added, so it runs once when the app closes.
            PhoneApplicationService.Current.Closing -= new EventHandler<ClosingEventArgs>(TorranorAd.Current_Closing);
            PhoneApplicationService.Current.Closing += new EventHandler<ClosingEventArgs>(TorranorAd.Current_Closing);
            // For interstitials, iaAd is never placed in rootGrid; it only triggers the
            // navigation.
            if (adType == TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                iaAd.InitInterstitial(appId, optionalParams);
            }
            else
            {
                iaAd.iaGrid = new Grid();
                // The four event subscriptions bind to iaAd's own instance methods, so they keep
                // reporting this instance even after a later DisplayAd replaces the static field.
                TorranorAdControl torranorAdControl = new TorranorAdControl(appId, adType, iaAd.iaGrid, reloadTime, TorranorAd.GetDistIdStr(adType, optionalParams), GetOptionalParamsStr(optionalParams));
                torranorAdControl.AdReceived += new TorranorAdControl.IaAdReceived(iaAd.adControl_AdReceived);
                torranorAdControl.DefaultAdReceived += new TorranorAdControl.IaDefaultAdReceived(iaAd.adControl_DefaultAdReceived);
                torranorAdControl.AdFailed += new TorranorAdControl.IaAdFailed(iaAd.adControl_AdFailed);
                torranorAdControl.AdClicked += new TorranorAdControl.IaAdClicked(iaAd.adControl_AdClicked);
                iaAd.Content = iaAd.iaGrid;
                // Added as the last child of rootGrid, with no row, column or alignment set here.
                rootGrid.Children.Add(iaAd);
            }
            return true;
        }

        /// <summary>
        /// Only non-null properties are added, so an empty string still becomes an entry;
        /// GetOptionalParamsStr and GetDistIdStr later treat empty values as absent.
        /// </summary>
        private void TorranorAd_Loaded(object sender, RoutedEventArgs e)
        {
            Dictionary<TorranorAd.IaOptionalParams, string> optionalParams = new Dictionary<TorranorAd.IaOptionalParams, string>();
            if (this.Age != null)
            {
                optionalParams.Add(TorranorAd.IaOptionalParams.Key_Age, this.Age);
            }
            if (this.DistributionID != null)
            {
                optionalParams.Add(TorranorAd.IaOptionalParams.Key_Distribution_Id, this.DistributionID);
            }
            if (this.ExternalID != null)
            {
                optionalParams.Add(TorranorAd.IaOptionalParams.Key_External_Id, this.ExternalID);
            }
            if (this.Gender != null)
            {
                optionalParams.Add(TorranorAd.IaOptionalParams.Key_Gender, this.Gender);
            }
            if (this.GPS != null)
            {
                optionalParams.Add(TorranorAd.IaOptionalParams.Key_Gps_Coordinates, this.GPS);
            }
            if (this.Keywords != null)
            {
                optionalParams.Add(TorranorAd.IaOptionalParams.Key_Keywords, this.Keywords);
            }
            if (this.Location != null)
            {
                optionalParams.Add(TorranorAd.IaOptionalParams.Key_Location, this.Location);
            }
            if (this.Msisdn != null)
            {
                optionalParams.Add(TorranorAd.IaOptionalParams.Key_Msisdn, this.Msisdn);
            }
            // Runs on every Loaded raise, and each run replaces Content with a new grid and a new
            // TorranorAdControl.
            this.InitAd(this.AppID, this.AdType, this.ReloadTime, optionalParams);
        }

        /// <summary>
        /// Shared by the constructors and the Loaded handler; the same steps as DisplayAd, except
        /// that the result goes into this instance's Content and is not added to any grid.
        /// </summary>
        private void InitAd(string appId, TorranorAd.IaAdType adType, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams)
        {
            if (!TorranorAd.ValidateParameters(appId, adType))
            {
                return;
            }
            PhoneApplicationService.Current.Closing -= new EventHandler<ClosingEventArgs>(TorranorAd.Current_Closing);
            PhoneApplicationService.Current.Closing += new EventHandler<ClosingEventArgs>(TorranorAd.Current_Closing);
            // Interstitials leave Content unset and return before any grid or ad control is built.
            if (adType == TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                this.InitInterstitial(appId, optionalParams);
                return;
            }
            this.iaGrid = new Grid();
            TorranorAdControl torranorAdControl = new TorranorAdControl(appId, adType, this.iaGrid, reloadTime, TorranorAd.GetDistIdStr(adType, optionalParams), GetOptionalParamsStr(optionalParams));
            torranorAdControl.AdReceived += new TorranorAdControl.IaAdReceived(this.adControl_AdReceived);
            torranorAdControl.DefaultAdReceived += new TorranorAdControl.IaDefaultAdReceived(this.adControl_DefaultAdReceived);
            torranorAdControl.AdFailed += new TorranorAdControl.IaAdFailed(this.adControl_AdFailed);
            torranorAdControl.AdClicked += new TorranorAdControl.IaAdClicked(this.adControl_AdClicked);
            this.Content = this.iaGrid;
        }

        /// <summary>
        /// Each forwarder drops TorranorAdControl's argument-less callback and raises the matching
        /// static event with this wrapper as sender, and does nothing when no one has subscribed.
        /// </summary>
        private void adControl_AdReceived()
        {
            if (TorranorAd.adReceivedHandler != null)
            {
                TorranorAd.adReceivedHandler(this);
            }
        }

        private void adControl_DefaultAdReceived()
        {
            if (TorranorAd.defaultAdReceivedHandler != null)
            {
                TorranorAd.defaultAdReceivedHandler(this);
            }
        }

        private void adControl_AdFailed()
        {
            if (TorranorAd.adFailedHandler != null)
            {
                TorranorAd.adFailedHandler(this);
            }
        }

        private void adControl_AdClicked()
        {
            if (TorranorAd.adClickedHandler != null)
            {
                TorranorAd.adClickedHandler(this);
            }
        }

        /// <summary>
        /// reloadTime is not used on this path; the full-screen page gets the app id, the resolved
        /// distribution id and the optional parameters only through the URI.
        /// </summary>
        private void InitInterstitial(string appId, Dictionary<IaOptionalParams, string> optionalParams)
        {
            Microsoft.Phone.Controls.PhoneApplicationFrame phoneApplicationFrame = (Microsoft.Phone.Controls.PhoneApplicationFrame)Application.Current.RootVisual;
            // The ids are joined straight into the page URI. The optional parameters, which start
            // with "&", are escaped into the one optParams value. The root visual must be the
            // PhoneApplicationFrame; it need not show a page yet.
            phoneApplicationFrame.Navigate(new Uri("/Torranor.Nokia.Ad;component/TorranorFullScreenPage.xaml?aid=" + appId + "&distId=" + TorranorAd.GetDistIdStr(TorranorAd.IaAdType.IaAdType_Interstitial, optionalParams) + "&optParams=" + Uri.EscapeDataString(GetOptionalParamsStr(optionalParams)), UriKind.Relative));
        }

        /// <summary>
        /// The network check comes first, so with no connection even valid arguments return false,
        /// and no setup path gets as far as registering the Closing handler.
        /// </summary>
        private static bool ValidateParameters(string appId, IaAdType adType)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }
            if (appId == null || appId.Length <= 0)
            {
                return false;
            }
            if (adType < TorranorAd.IaAdType.IaAdType_Banner || adType > TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the caller's distribution id with spaces removed, swapping the two built-in ids
        /// to suit the ad type, or the per-type default when none is given. Example: " 6 59" for a
        /// Text ad becomes "659" and is then swapped to "788"; "123" stays "123" for every type; a
        /// null dictionary gives "659" for Banner.
        /// </summary>
        private static string GetDistIdStr(IaAdType adType, Dictionary<IaOptionalParams, string> optionalParams)
        {
            string distId = "";
            if (optionalParams != null && optionalParams.ContainsKey(IaOptionalParams.Key_Distribution_Id) && optionalParams.TryGetValue(IaOptionalParams.Key_Distribution_Id, out distId))
            {
                distId = distId.Replace(" ", "");
                if (distId.Length > 0)
                {
                    // Only these two ids are swapped; "788" is kept for Text and "659" for Banner
                    // and Interstitial, and any other id passes through unchanged.
                    if (distId.Equals("659") && adType == TorranorAd.IaAdType.IaAdType_Text)
                    {
                        distId = "788";
                    }
                    else if (distId.Equals("788") && adType != TorranorAd.IaAdType.IaAdType_Text)
                    {
                        distId = "659";
                    }
                }
            }
            // Reached with an empty string when the key is missing, the dictionary is null, or the
            // given id was only spaces.
            if (distId.Length == 0)
            {
                if (adType == TorranorAd.IaAdType.IaAdType_Text)
                {
                    distId = "788";
                }
                else
                {
                    distId = "659";
                }
            }
            return distId;
        }

        /// <summary>
        /// Builds a fragment of "&amp;key=value" pairs in a fixed order: a, eid, g, lg, k, l, mn.
        /// Values that fail their checks or are empty are skipped, and a null dictionary yields "".
        /// The leading "&amp;" lets callers append it directly after another query field.
        /// </summary>
        private static string GetOptionalParamsStr(Dictionary<IaOptionalParams, string> optionalParams)
        {
            double age;
            string optionalParamsStr = "";
            if (optionalParams != null)
            {
                string value = "";
                // Both the length limit and the numeric tests must pass. "25" and "025" pass, and
                // are sent as written; "2.5" parses but has a fractional part, "120" is out of
                // range, and "1000" is too long.
                if (optionalParams.ContainsKey(IaOptionalParams.Key_Age) && optionalParams.TryGetValue(IaOptionalParams.Key_Age, out value) && value.Length > 0 && value.Length < 4 && double.TryParse(value, out age) && age % 1 == 0 && age > 0 && age < 120)
                {
                    optionalParamsStr += "&a=" + value;
                }
                if (optionalParams.ContainsKey(IaOptionalParams.Key_External_Id) && optionalParams.TryGetValue(IaOptionalParams.Key_External_Id, out value) && value.Length > 0)
                {
                    optionalParamsStr += "&eid=" + value;
                }
                // Matching is exact and case-sensitive for the long forms, so only the six listed
                // spellings are sent.
                if (optionalParams.ContainsKey(IaOptionalParams.Key_Gender) && optionalParams.TryGetValue(IaOptionalParams.Key_Gender, out value) && value.Length > 0 && (value.Equals("M") || value.Equals("m") || value.Equals("F") || value.Equals("f") || value.Equals("Male") || value.Equals("Female")))
                {
                    optionalParamsStr += "&g=" + value;
                }
                if (optionalParams.ContainsKey(IaOptionalParams.Key_Gps_Coordinates) && optionalParams.TryGetValue(IaOptionalParams.Key_Gps_Coordinates, out value) && value.Length > 0)
                {
                    optionalParamsStr += "&lg=" + value;
                }
                if (optionalParams.ContainsKey(IaOptionalParams.Key_Keywords) && optionalParams.TryGetValue(IaOptionalParams.Key_Keywords, out value) && value.Length > 0)
                {
                    optionalParamsStr += "&k=" + value;
                }
                if (optionalParams.ContainsKey(IaOptionalParams.Key_Location) && optionalParams.TryGetValue(IaOptionalParams.Key_Location, out value) && value.Length > 0)
                {
                    optionalParamsStr += "&l=" + value;
                }
                if (optionalParams.ContainsKey(IaOptionalParams.Key_Msisdn) && optionalParams.TryGetValue(IaOptionalParams.Key_Msisdn, out value) && value.Length > 0)
                {
                    optionalParamsStr += "&mn=" + value;
                }
            }
            // Strips spaces from the whole fragment, values included, so Keywords "red shoes"
            // becomes "&k=redshoes" and "New York" becomes "&l=NewYork".
            optionalParamsStr = optionalParamsStr.Replace(" ", "");
            return optionalParamsStr;
        }

        /// <summary>
        /// Registered once per app by every setup path, and forces a full garbage collection as the
        /// application closes.
        /// </summary>
        private static void Current_Closing(object sender, ClosingEventArgs e)
        {
            GC.Collect();
        }
    }
}
