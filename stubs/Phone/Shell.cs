// Stand-in for the Windows Phone 8 SDK: app bar, system tray, app lifetime, store tasks and the
// dispatcher. The host (PhoneHost, or a test) pumps the dispatcher and moves its clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode
    {
        Default,
        Minimized
    }

    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public double Opacity { get; set; } = 1;
        public ApplicationBarMode Mode { get; set; }
        public List<ApplicationBarIconButton> Buttons { get; } = new List<ApplicationBarIconButton>();
        public List<ApplicationBarMenuItem> MenuItems { get; } = new List<ApplicationBarMenuItem>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public ApplicationBarIconButton(Uri iconUri)
        {
            IconUri = iconUri;
        }

        public Uri IconUri { get; set; }
    }

    public static class SystemTray
    {
        public static bool IsVisible { get; set; }
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; internal set; }

        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>
    /// Opens the app's store page; here it does nothing. Nothing makes the app paid.
    /// </summary>
    public class MarketplaceDetailTask
    {
        public void Show()
        {
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public class LicenseInformation
    {
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The UI thread's queue. Other threads queue work with BeginInvoke; the host runs it. Timers
    /// run on a clock that moves only when the host says.
    /// </summary>
    public class Dispatcher
    {
        private readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal TimeSpan Now;

        public void BeginInvoke(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>
        /// Runs what is queued, and what comes in until nothing has come for idleMilliseconds.
        /// </summary>
        internal void Pump(int idleMilliseconds)
        {
            while (true)
            {
                Action next;
                lock (queue)
                {
                    if (queue.Count == 0 && !Monitor.Wait(queue, idleMilliseconds))
                    {
                        return;
                    }
                    if (queue.Count == 0)
                    {
                        continue;
                    }
                    next = queue.Dequeue();
                }
                next();
            }
        }

        /// <summary>
        /// Moves the clock on, ticking each timer as it comes due.
        /// </summary>
        internal void Advance(TimeSpan span, int idleMilliseconds)
        {
            TimeSpan end = Now + span;
            DispatcherTimer due;
            while ((due = Timers.Where(t => t.IsEnabled && t.Due <= end).OrderBy(t => t.Due).FirstOrDefault()) != null)
            {
                Now = due.Due;
                due.Due = Now + due.Interval;
                due.RaiseTick();
                Pump(idleMilliseconds);
            }
            Now = end;
        }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher dispatcher = System.Windows.Deployment.Current.Dispatcher;
        internal TimeSpan Due;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            IsEnabled = true;
            Due = dispatcher.Now + Interval;
            if (!dispatcher.Timers.Contains(this))
            {
                dispatcher.Timers.Add(this);
            }
        }

        public void Stop()
        {
            IsEnabled = false;
        }

        internal void RaiseTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
