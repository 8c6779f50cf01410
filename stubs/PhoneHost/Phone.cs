// Stand-in for the phone itself: it starts the app, delivers the user's input as commands and
// shows the screen as text. PhoneHost's console and the tests both drive the app through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhoneDirect3DXamlAppInterop;
using Windows.Phone.Storage.SharedAccess;

namespace PhoneHost
{
    public class Phone
    {
        public const string Commands = "back | tap | bar N | menu N | click NAME [ITEM] | set NAME VALUE | drag NAME DX DY | link N | answer ok|cancel | share PATH | go URI | rotate ORIENTATION | wait SECONDS | quit";

        private readonly PhoneApplicationFrame frame;

        /// <summary>
        /// How long the phone waits for more work (a network answer) after a command.
        /// </summary>
        public int IdleMilliseconds = 50;

        public Phone(Application app)
        {
            frame = (PhoneApplicationFrame)app.RootVisual;
        }

        /// <summary>
        /// Starts the emulator app.
        /// </summary>
        public Phone() : this(new App())
        {
        }

        public bool Closed
        {
            get { return Application.Current.Closed; }
        }

        public PhoneApplicationPage Page
        {
            get { return frame.Content as PhoneApplicationPage; }
        }

        /// <summary>
        /// Carries out one command, lets the app run, and gives what it printed and the screen.
        /// </summary>
        public string Do(string command)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Run(command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                Deployment.Current.Dispatcher.Pump(IdleMilliseconds);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output + Screen();
        }

        private void Run(string[] words)
        {
            switch (words[0])
            {
                case "back":
                    frame.BackKey();
                    break;
                case "tap":
                    // The tap goes to the page as a left-button-down with no position, unlike a
                    // touch on a phone, which reaches the element under the finger and carries its
                    // point.
                    Page.RaiseMouseLeftButtonDown();
                    break;
                case "bar":
                    Bar().Buttons[int.Parse(words[1]) - 1].RaiseClick();
                    break;
                case "menu":
                    Bar().MenuItems[int.Parse(words[1]) - 1].RaiseClick();
                    break;
                case "click":
                    Click(Named(words[1]), words.Length > 2 ? int.Parse(words[2]) : 0);
                    break;
                case "set":
                    Set(Named(words[1]), words[2]);
                    break;
                case "drag":
                    Named(words[1]).RaiseManipulationDelta(double.Parse(words[2]), double.Parse(words[3]));
                    break;
                case "link":
                    Tree(Page).OfType<WebBrowser>().Last(b => b.Visibility == Visibility.Visible).FollowLink(int.Parse(words[1]));
                    break;
                case "answer":
                    // The answer is set before any message box appears and is given to the next
                    // one shown, whereas on a phone MessageBox.Show waits for the user's tap.
                    MessageBox.NextAnswer = words[1] == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    break;
                case "share":
                    // The token comes from this stub's Share, whereas on a phone the system issues
                    // the token when another app opens a file with this one.
                    frame.Navigate(new Uri("/FileTypeAssociation?fileToken=" + SharedStorageAccessManager.Share(string.Join(" ", words.Skip(1))), UriKind.Relative));
                    break;
                case "go":
                    frame.Navigate(new Uri(words[1], UriKind.Relative));
                    break;
                case "rotate":
                    Page.Rotate((PageOrientation)Enum.Parse(typeof(PageOrientation), words[1]));
                    break;
                case "wait":
                    // The dispatcher's clock jumps ahead by the span at once, and each timer due
                    // within it ticks in order of its due time, unlike a phone, where timers fire
                    // as real time passes.
                    Deployment.Current.Dispatcher.Advance(TimeSpan.FromSeconds(double.Parse(words[1])), IdleMilliseconds);
                    break;
                default:
                    throw new ArgumentException("commands: " + Commands);
            }
        }

        private ApplicationBar Bar()
        {
            if (Page?.ApplicationBar == null || !Page.ApplicationBar.IsVisible)
            {
                throw new ArgumentException("no app bar shown");
            }
            return Page.ApplicationBar;
        }

        private FrameworkElement Named(string name)
        {
            FrameworkElement element;
            if (Page?.Names == null || !Page.Names.TryGetValue(name, out element))
            {
                throw new ArgumentException("no element named " + name);
            }
            return element;
        }

        /// <summary>
        /// Clicks a button, or item N (counted from 1, as everywhere) of a list: its button if it is one, else it is
        /// picked.
        /// </summary>
        private static void Click(FrameworkElement element, int item)
        {
            ListBox list = element as ListBox;
            if (list != null && list.Containers[item - 1] is Button)
            {
                ((Button)list.Containers[item - 1]).RaiseClick();
            }
            else if (list != null)
            {
                list.SelectedIndex = item - 1;
            }
            else
            {
                ((Button)element).RaiseClick();
            }
        }

        private static void Set(FrameworkElement element, string value)
        {
            if (element is Slider)
            {
                ((Slider)element).Value = double.Parse(value);
            }
            else if (element is ToggleButton)
            {
                ((ToggleButton)element).IsChecked = bool.Parse(value);
            }
            else
            {
                ((ListBox)element).SelectedIndex = int.Parse(value) - 1;
            }
        }

        /// <summary>
        /// The screen as text: the page, the app bar and tray, a message shown, and each named
        /// element with its value.
        /// </summary>
        public string Screen()
        {
            StringWriter screen = new StringWriter();
            if (Closed)
            {
                screen.WriteLine("[app closed]");
                return screen.ToString();
            }
            screen.WriteLine("[page " + Uri.UnescapeDataString(Page?.Source.OriginalString ?? "") + "]");
            ApplicationBar bar = Page?.ApplicationBar;
            if (bar != null)
            {
                screen.WriteLine("bar " + (bar.IsVisible ? bar.Mode.ToString().ToLowerInvariant() : "hidden") + ": " + string.Join(" | ", bar.Buttons.Select(b => b.Text)) + (bar.IsMenuEnabled && bar.MenuItems.Count > 0 ? "; menu: " + string.Join(" | ", bar.MenuItems.Select(m => m.Text)) : ""));
            }
            screen.WriteLine("tray " + (SystemTray.IsVisible ? "shown" : "hidden"));
            if (MessageBox.Shown != null)
            {
                screen.WriteLine("message " + MessageBox.Shown);
                MessageBox.Shown = null;
            }
            foreach (KeyValuePair<string, FrameworkElement> named in Page?.Names ?? new Dictionary<string, FrameworkElement>())
            {
                string value = Value(named.Value);
                if (value != null)
                {
                    screen.WriteLine(named.Key + (named.Value.Visibility == Visibility.Collapsed ? " (collapsed)" : "") + ": " + value);
                }
            }
            foreach (WebBrowser browser in Tree(Page).OfType<WebBrowser>().Where(b => b.Visibility == Visibility.Visible))
            {
                screen.WriteLine("browser " + browser.ActualWidth + "x" + browser.ActualHeight + (browser.Source != null ? " " + browser.Source : "") + ": " + Regex.Replace(browser.Document, "<script.*?</script>|<[^>]*>", "").Trim() + string.Concat(browser.Links.Select((l, i) => "\n  " + (i + 1) + ") " + l.Value + " -> " + l.Key)));
            }
            return screen.ToString();
        }

        /// <summary>
        /// The element and all that it holds, in the order they were added.
        /// </summary>
        private static IEnumerable<UIElement> Tree(UIElement element)
        {
            return element == null ? new UIElement[0] : new[] { element }.Concat(element.VisualChildren.SelectMany(Tree));
        }

        private static string Value(UIElement element)
        {
            if (element is ListBox)
            {
                ListBox list = (ListBox)element;
                return (list.SelectedIndex < 0 ? "list" : "picked " + (list.SelectedIndex + 1)) + string.Concat(list.Containers.Select((c, i) => "\n  " + (i + 1) + ") " + Text(c)));
            }
            if (element is Slider)
            {
                return ((Slider)element).Value.ToString();
            }
            if (element is ToggleButton)
            {
                return ((ToggleButton)element).IsChecked == true ? "checked" : "unchecked";
            }
            if (element.VisualParent is Canvas)
            {
                TranslateTransform drag = element.RenderTransform as TranslateTransform;
                return "at " + Canvas.GetLeft(element) + "," + Canvas.GetTop(element) + (drag != null ? " dragged " + drag.X + "," + drag.Y : "");
            }
            return element is TextBlock || element is Button ? Text(element) : null;
        }

        /// <summary>
        /// The text an element shows: its own and its children's.
        /// </summary>
        private static string Text(UIElement element)
        {
            List<string> parts = new List<string>();
            if (element is TextBlock)
            {
                parts.Add(((TextBlock)element).Text);
            }
            else if (element is Image)
            {
                parts.Add("[" + ((Image)element).Source + "]");
            }
            else if (element is ContentControl && ((ContentControl)element).Content is string)
            {
                parts.Add((string)((ContentControl)element).Content);
            }
            parts.AddRange(element.VisualChildren.Where(c => c.Visibility == Visibility.Visible).Select(Text).Where(t => t.Length > 0));
            return string.Join(" ", parts);
        }
    }
}
