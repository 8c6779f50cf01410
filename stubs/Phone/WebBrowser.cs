// Stand-in for the phone's WebBrowser control. A document's scripts run in Jint, then its body's
// onload; window.external.notify raises ScriptNotify and navigator.userAgent is the phone's.
// There is no rendering: following a link is the host's tap on it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Navigation;
using Jint;

namespace Microsoft.Phone.Controls
{
    public class NotifyEventArgs : EventArgs
    {
        internal NotifyEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
        internal NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public class WebBrowser : FrameworkElement
    {
        internal const string UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows Phone 8.0; Trident/6.0; IEMobile/10.0; ARM; Touch; PhoneHost)";
        private Engine engine = new Engine();
        internal string Document = "";

        public bool IsScriptEnabled { get; set; }
        /// <summary>
        /// Read-only here. On the phone, setting Source navigates to it.
        /// </summary>
        public Uri Source { get; private set; }

        public event EventHandler<NotifyEventArgs> ScriptNotify;
        public event EventHandler<NavigatingEventArgs> Navigating;
        public event LoadCompletedEventHandler LoadCompleted;

        public void NavigateToString(string html)
        {
            Load(html, null);
        }

        /// <summary>
        /// Raises Navigating, then, unless it is cancelled, loads the page at uri.
        /// </summary>
        public void Navigate(Uri uri)
        {
            NavigatingEventArgs e = new NavigatingEventArgs(uri);
            Navigating?.Invoke(this, e);
            if (e.Cancel)
            {
                return;
            }
            // The load is synchronous here: the page's scripts run and LoadCompleted is raised
            // before Navigate returns. The phone's WebBrowser loads asynchronously and raises
            // LoadCompleted later.
            using (WebResponse response = WebRequest.Create(uri).GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                Load(reader.ReadToEnd(), uri);
            }
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            return (scriptName == "eval" ? engine.Evaluate(args[0]) : engine.Invoke(scriptName, args.Cast<object>().ToArray())).ToObject();
        }

        private void Load(string html, Uri uri)
        {
            Document = html;
            Source = uri;
            engine = new Engine();
            engine.SetValue("external", new External(this));
            engine.Execute("var window = this; var navigator = { userAgent: '" + UserAgent + "' };");
            if (IsScriptEnabled)
            {
                foreach (Match script in Regex.Matches(html, "<script[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                {
                    engine.Execute(script.Groups[1].Value);
                }
                Match onload = Regex.Match(html, "<body[^>]*\\sonload=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                if (onload.Success)
                {
                    engine.Execute(WebUtility.HtmlDecode(onload.Groups[1].Value));
                }
            }
            LoadCompleted?.Invoke(this, new NavigationEventArgs(uri, null, NavigationMode.New));
        }

        /// <summary>
        /// The document's links: their address and text.
        /// </summary>
        internal List<KeyValuePair<string, string>> Links
        {
            get
            {
                return Regex.Matches(Document, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
                    .Select(m => new KeyValuePair<string, string>(WebUtility.HtmlDecode(m.Groups[1].Value), Regex.Replace(m.Groups[2].Value, "<[^>]*>", ""))).ToList();
            }
        }

        /// <summary>
        /// The user taps link n (from 1).
        /// </summary>
        internal void FollowLink(int n)
        {
            Navigate(new Uri(Source ?? new Uri("about:blank"), Links[n - 1].Key));
        }

        public class External
        {
            private readonly WebBrowser browser;

            internal External(WebBrowser browser)
            {
                this.browser = browser;
            }

            public void notify(string value)
            {
                browser.ScriptNotify?.Invoke(browser, new NotifyEventArgs(value));
            }
        }
    }
}
