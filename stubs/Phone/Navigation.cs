// Stand-in for the Windows Phone 8 SDK: the frame, its pages and navigation. Navigation is queued
// on the dispatcher, as on the phone.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Only New and Back. The phone's enum also has Forward, Refresh and Reset, which this stub
    /// never raises.
    /// </summary>
    public enum NavigationMode
    {
        New,
        Back
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, object content, NavigationMode mode)
        {
            Uri = uri;
            Content = content;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }
        public object Content { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }

    public sealed class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack
        {
            get { return frame.CanGoBack; }
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : UserControl
    {
        internal Uri Source;

        public PhoneApplicationPage()
        {
            NavigationContext = new NavigationContext();
        }

        public ApplicationBar ApplicationBar { get; set; }
        public NavigationContext NavigationContext { get; private set; }
        public NavigationService NavigationService { get; internal set; }
        public PageOrientation Orientation { get; set; } = PageOrientation.PortraitUp;
        public SupportedPageOrientation SupportedOrientations { get; set; } = SupportedPageOrientation.Portrait;

        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal void RaiseBackKeyPress(CancelEventArgs e)
        {
            BackKeyPress?.Invoke(this, e);
        }

        /// <summary>
        /// The page turns only to an orientation it supports.
        /// </summary>
        internal void Rotate(PageOrientation orientation)
        {
            if (((int)orientation & (int)SupportedOrientations) != 0)
            {
                Orientation = orientation;
                OrientationChanged?.Invoke(this, new OrientationChangedEventArgs(orientation));
            }
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame()
        {
            RenderSize = new Size(480, 800);
        }

        public UriMapperBase UriMapper { get; set; }

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        /// <summary>
        /// Always true. No OnNavigatingFrom can cancel a navigation here as it can on the phone,
        /// and a page that cannot be made fails later, when the dispatcher runs the queued step.
        /// </summary>
        public bool Navigate(Uri source)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => Show(Create(source), NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            // With an empty back stack, Pop throws InvalidOperationException only when the
            // dispatcher runs this step, not inside GoBack itself, where the phone throws at once.
            Deployment.Current.Dispatcher.BeginInvoke(() => Show(backStack.Pop(), NavigationMode.Back));
        }

        /// <summary>
        /// Maps the uri, creates the x:Class page of its XAML and fills its query string.
        /// </summary>
        private PhoneApplicationPage Create(Uri source)
        {
            Uri uri = UriMapper != null ? UriMapper.MapUri(source) : source;
            string[] parts = uri.OriginalString.Split(new[] { '?' }, 2);
            Assembly assembly;
            XDocument xaml = XamlLoader.Read(parts[0], out assembly);
            Type type = assembly.GetType((string)xaml.Root.Attribute(XamlLoader.X + "Class"));
            PhoneApplicationPage page = (PhoneApplicationPage)Activator.CreateInstance(type);
            page.Source = uri;
            page.NavigationService = new NavigationService(this);
            if (parts.Length > 1)
            {
                foreach (string pair in parts[1].Split('&'))
                {
                    string[] keyValue = pair.Split(new[] { '=' }, 2);
                    page.NavigationContext.QueryString[Uri.UnescapeDataString(keyValue[0])] = keyValue.Length > 1 ? Uri.UnescapeDataString(keyValue[1]) : "";
                }
            }
            return page;
        }

        private void Show(PhoneApplicationPage page, NavigationMode mode)
        {
            PhoneApplicationPage old = Content as PhoneApplicationPage;
            if (old != null)
            {
                old.NavigatedFrom(new NavigationEventArgs(page.Source, page, mode));
                old.SetLoaded(false);
                if (mode == NavigationMode.New)
                {
                    backStack.Push(old);
                }
            }
            content = page;
            page.VisualParent = this;
            page.NavigatedTo(new NavigationEventArgs(page.Source, page, mode));
            page.SetLoaded(true);
        }

        /// <summary>
        /// The hardware back key: the page may cancel it; else the frame goes back, or the app
        /// closes when there is no page to go back to.
        /// </summary>
        internal void BackKey()
        {
            CancelEventArgs e = new CancelEventArgs();
            (Content as PhoneApplicationPage)?.RaiseBackKeyPress(e);
            if (e.Cancel)
            {
                return;
            }
            if (CanGoBack)
            {
                GoBack();
            }
            else
            {
                Application.Current.Terminate();
            }
        }
    }
}
