// Stand-in for the Windows Phone 8 SDK: the controls, media, input, imaging and data types the
// pages use. Plain behaviour, no layout or rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            owner.Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            UIElement item = this[index];
            base.RemoveItem(index);
            owner.Detach(item);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        /// <summary>
        /// Background accepts any object here, while the real Panel property takes only a Brush.
        /// </summary>
        public object Background { get; set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Children; }
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.Register("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.Register("Top", typeof(double), typeof(Canvas), null);

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }

        public static double GetTop(UIElement element)
        {
            return (double)element.GetValue(TopProperty);
        }
    }

    /// <summary>
    /// The surface the native renderer draws on; nothing is drawn here.
    /// </summary>
    public class DrawingSurfaceBackgroundGrid : Grid
    {
        /// <summary>
        /// The provider is dropped, so nothing ever calls it, unlike the real grid, which hands it
        /// to the native Direct3D renderer.
        /// </summary>
        public void SetBackgroundContentProvider(object contentProvider)
        {
        }

        public void SetBackgroundManipulationHandler(object manipulationHandler)
        {
        }
    }

    public class ContentControl : FrameworkElement
    {
        internal object content;

        public object Content
        {
            get { return content; }
            set
            {
                if (content is UIElement)
                {
                    Detach((UIElement)content);
                }
                content = value;
                if (value is UIElement)
                {
                    Attach((UIElement)value);
                }
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (content is UIElement)
                {
                    yield return (UIElement)content;
                }
            }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class ListBoxItem : ContentControl
    {
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class CheckBox : System.Windows.Controls.Primitives.ToggleButton
    {
    }

    public class Slider : FrameworkElement
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 10;
        public double Value { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public object Source { get; set; }
    }

    public class ItemsControl : FrameworkElement
    {
        private IEnumerable itemsSource;
        internal readonly List<UIElement> Containers = new List<UIElement>();

        public List<object> Items { get; } = new List<object>();
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                Generate();
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Containers; }
        }

        /// <summary>
        /// Builds one element per item: the item itself when it is an element, else the template
        /// filled from it.
        /// </summary>
        internal void Generate()
        {
            foreach (UIElement container in Containers)
            {
                Detach(container);
            }
            Containers.Clear();
            if (itemsSource != null)
            {
                Items.Clear();
                foreach (object item in itemsSource)
                {
                    Items.Add(item);
                }
            }
            foreach (object item in Items)
            {
                UIElement container = item as UIElement ?? ItemTemplate?.LoadContent(item) ?? new TextBlock { Text = Convert.ToString(item) };
                Containers.Add(container);
                Attach(container);
            }
        }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList RemovedItems { get; private set; }
        public IList AddedItems { get; private set; }
    }

    /// <summary>
    /// Items are not wrapped in ListBoxItem containers in this stub, unlike the real ListBox, so
    /// the visual tree has the item or its template directly under the list.
    /// </summary>
    public class ListBox : ItemsControl
    {
        private int selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex)
                {
                    return;
                }
                object removed = SelectedItem;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(removed == null ? new object[0] : new[] { removed }, SelectedItem == null ? new object[0] : new[] { SelectedItem }));
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null; }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ToggleButton : ContentControl
    {
        public bool? IsChecked { get; set; } = false;
    }
}

namespace System.Windows.Media
{
    public class GeneralTransform
    {
        /// <summary>
        /// There is no layout, so every transform to another element is the identity.
        /// </summary>
        public Rect TransformBounds(Rect rect)
        {
            return rect;
        }
    }

    public class Transform : GeneralTransform
    {
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            return (reference as UIElement)?.VisualParent;
        }

        /// <summary>
        /// With no layout every visible element of the subtree is under any point; the topmost,
        /// the last added, comes first.
        /// </summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Rect intersectingRect, UIElement subtree)
        {
            List<UIElement> found = new List<UIElement>();
            AddVisible(subtree, found);
            found.Reverse();
            return found;
        }

        private static void AddVisible(UIElement element, List<UIElement> found)
        {
            if (element.Visibility == Visibility.Visible)
            {
                found.Add(element);
                foreach (UIElement child in element.VisualChildren)
                {
                    AddVisible(child, found);
                }
            }
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        /// <summary>
        /// Premultiplied ARGB, one int a pixel, row after row.
        /// </summary>
        public int[] Pixels { get; private set; }
    }
}

namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }

    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; } = new ManipulationDelta();
    }

    public class ManipulationDelta
    {
        public Point Translation { get; internal set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
