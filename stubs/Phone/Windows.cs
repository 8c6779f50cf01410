// Stand-in for the Windows Phone 8 SDK: System.Windows (elements, application, message box).
// Plain behaviour, no layout or rendering; the phone's screen is 480x800.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class PropertyMetadata
    {
    }

    public class DependencyProperty
    {
        internal object DefaultValue;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // An unset value reads as the default of its type, so an unset int is 0.
            return new DependencyProperty { DefaultValue = propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null };
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        /// <summary>
        /// The value is stored as given, and no change callback runs. This PropertyMetadata holds
        /// none, while on the phone a PropertyChangedCallback given at registration runs on each
        /// change.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            values[dp] = value;
        }
    }

    /// <summary>
    /// A class here, while the phone's System.Windows.Size is a struct. Assigning one therefore
    /// copies nothing, and two holders share one instance and see each other's changes.
    /// </summary>
    public class Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// Also a class, though the phone's Rect is a struct, so every copy of a Rect here is the same
    /// instance.
    /// </summary>
    public class Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>
    /// A class here and a struct on the phone. Changing Left on a Margin read from an element
    /// changes that element's margin here, which the phone's value type never allows.
    /// </summary>
    public class Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class UIElement : DependencyObject
    {
        internal UIElement VisualParent;
        internal bool IsLoaded;

        public Visibility Visibility { get; set; }
        public Transform RenderTransform { get; set; }
        public Size RenderSize { get; internal set; } = new Size(0, 0);

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;

        /// <summary>
        /// The visual argument is ignored and a new GeneralTransform comes back, since nothing is
        /// laid out. On the phone the transform maps between the two elements' positions.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            return new GeneralTransform();
        }

        internal virtual IEnumerable<UIElement> VisualChildren
        {
            get { yield break; }
        }

        internal virtual void OnLoadedChanged()
        {
        }

        /// <summary>
        /// Loads or unloads this element and then its children; a child added by a Loaded handler
        /// is loaded as it is added.
        /// </summary>
        internal void SetLoaded(bool loaded)
        {
            if (IsLoaded == loaded)
            {
                return;
            }
            IsLoaded = loaded;
            OnLoadedChanged();
            foreach (UIElement child in new List<UIElement>(VisualChildren))
            {
                child.SetLoaded(loaded);
            }
        }

        internal void Attach(UIElement child)
        {
            child.VisualParent = this;
            child.SetLoaded(IsLoaded);
        }

        internal void Detach(UIElement child)
        {
            child.VisualParent = null;
            child.SetLoaded(false);
        }

        internal void RaiseMouseLeftButtonDown()
        {
            MouseLeftButtonDown?.Invoke(this, new MouseButtonEventArgs());
        }

        internal void RaiseManipulationDelta(double dx, double dy)
        {
            ManipulationDeltaEventArgs e = new ManipulationDeltaEventArgs();
            e.DeltaManipulation.Translation = new Point(dx, dy);
            ManipulationDelta?.Invoke(this, e);
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;

        /// <summary>
        /// The x:Names of a XAML tree, kept on its root.
        /// </summary>
        internal Dictionary<string, FrameworkElement> Names;

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }

        /// <summary>
        /// This is Width when it is set, else 0. On the phone ActualWidth comes from layout, so an
        /// element sized by its parent reports its arranged width there but 0 here.
        /// </summary>
        public double ActualWidth
        {
            get { return double.IsNaN(Width) ? 0 : Width; }
        }

        public double ActualHeight
        {
            get { return double.IsNaN(Height) ? 0 : Height; }
        }

        public DependencyObject Parent
        {
            get { return VisualParent; }
        }

        public object DataContext
        {
            get { return dataContext ?? (VisualParent as FrameworkElement)?.DataContext; }
            set { dataContext = value; }
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        internal override void OnLoadedChanged()
        {
            (IsLoaded ? Loaded : Unloaded)?.Invoke(this, new RoutedEventArgs());
        }

        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                FrameworkElement element;
                if ((e as FrameworkElement)?.Names != null && ((FrameworkElement)e).Names.TryGetValue(name, out element))
                {
                    return element;
                }
            }
            return null;
        }
    }

    public class DataTemplate
    {
        internal Func<object, UIElement> Build;

        /// <summary>
        /// Builds the template's tree for one item, with that item as its DataContext.
        /// </summary>
        internal UIElement LoadContent(object item)
        {
            FrameworkElement element = (FrameworkElement)Build(item);
            element.DataContext = item;
            return element;
        }
    }

    public class Application
    {
        internal bool Closed;

        public Application()
        {
            Current = this;
            Deployment.Current = new Deployment();
            PhoneApplicationService.Current = new PhoneApplicationService();
            SystemTray.IsVisible = false;
            MessageBox.Shown = null;
            System.IO.IsolatedStorage.IsolatedStorageSettings.applicationSettings = null;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>
        /// Closes the app; PhoneApplicationService raises Closing first.
        /// </summary>
        public void Terminate()
        {
            if (!Closed)
            {
                Closed = true;
                PhoneApplicationService.Current.RaiseClosing();
            }
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; internal set; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2
    }

    public static class MessageBox
    {
        /// <summary>
        /// The host's answer to the next message box, and what the last one showed.
        /// </summary>
        internal static MessageBoxResult NextAnswer = MessageBoxResult.OK;
        internal static string Shown;

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Shown = caption + ": " + messageBoxText;
            // No one is asked. An OK-only box always gives OK, and an OKCancel box gives
            // NextAnswer, which then resets to OK, so a Cancel must be set again before each box.
            // On the phone Show blocks until the user answers.
            MessageBoxResult answer = button == MessageBoxButton.OK ? MessageBoxResult.OK : NextAnswer;
            NextAnswer = MessageBoxResult.OK;
            return answer;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Content Content { get; } = new Content();
    }

    public class Content
    {
        public double ActualWidth { get { return 480; } }
        public double ActualHeight { get { return 800; } }
        /// <summary>
        /// Fixed at 100 with a 480x800 screen. Real phones also report 150 or 160, with larger
        /// screens.
        /// </summary>
        public int ScaleFactor { get { return 100; } }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            // The device id is derived from this machine's name, so it stays the same between runs.
            if (propertyName == "DeviceUniqueId")
            {
                return SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
            }
            throw new ArgumentOutOfRangeException(propertyName);
        }
    }
}
