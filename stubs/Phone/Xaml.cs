// Stand-in for the phone's XAML parser: reads a XAML file embedded in an assembly and builds its
// element tree, with one-time bindings and static resources.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// An attribute for an attached property, such as Grid.Row, finds no property in SetMember and
    /// throws there, unlike the phone's XAML parser, which sets the attached value on the element.
    /// </summary>
    internal class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly string[] PresentationNamespaces = { "System.Windows.Controls", "System.Windows", "System.Windows.Media" };

        private readonly object root;
        private readonly Dictionary<string, object> resources;
        private readonly Dictionary<string, FrameworkElement> names;
        private readonly object dataContext;

        private XamlLoader(object root, Dictionary<string, object> resources, Dictionary<string, FrameworkElement> names, object dataContext)
        {
            this.root = root;
            this.resources = resources;
            this.names = names;
            this.dataContext = dataContext;
        }

        /// <summary>
        /// Reads "/Page.xaml" from the app's assembly, or "/Asm;component/Page.xaml" from Asm.
        /// </summary>
        internal static XDocument Read(string path, out Assembly assembly)
        {
            int component = path.IndexOf(";component/");
            assembly = component < 0 ? Application.Current.GetType().Assembly : Assembly.Load(path.Substring(1, component - 1));
            string name = component < 0 ? path.TrimStart('/') : path.Substring(component + 11);
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("No XAML at " + path);
                }
                return XDocument.Load(stream);
            }
        }

        internal static void Load(object component, Uri resourceLocator)
        {
            Assembly assembly;
            XDocument xaml = Read(resourceLocator.OriginalString, out assembly);
            Dictionary<string, FrameworkElement> names = new Dictionary<string, FrameworkElement>();
            ((FrameworkElement)component).Names = names;
            new XamlLoader(component, new Dictionary<string, object>(), names, null).Fill(component, xaml.Root);
        }

        private object Create(XElement element)
        {
            if (element.Name.LocalName == "DataTemplate")
            {
                XElement content = element.Elements().Single();
                return new DataTemplate { Build = item => (UIElement)new XamlLoader(root, resources, null, item).Create(content) };
            }
            object created = Activator.CreateInstance(ResolveType(element.Name));
            Fill(created, element);
            return created;
        }

        private static Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            string assemblyName = null;
            IEnumerable<string> candidates = PresentationNamespaces;
            if (ns != Presentation)
            {
                // clr-namespace:NS;assembly=A
                string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
                candidates = new[] { parts[0] };
                assemblyName = parts.Length > 1 ? parts[1].Substring("assembly=".Length) : null;
            }
            List<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            try
            {
                if (assemblyName != null)
                {
                    assemblies.Insert(0, Assembly.Load(assemblyName));
                }
            }
            catch (FileNotFoundException)
            {
                // the type is looked up in the loaded assemblies
            }
            foreach (string candidate in candidates)
            {
                foreach (Assembly assembly in assemblies)
                {
                    Type type = assembly.GetType(candidate + "." + name.LocalName);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            throw new InvalidOperationException("Unknown XAML element " + name);
        }

        private void Fill(object target, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name == X + "Name" || attribute.Name.LocalName == "Name")
                {
                    SetName((FrameworkElement)target, attribute.Value);
                }
                else if (attribute.Name.Namespace != X)
                {
                    SetMember(target, attribute.Name.LocalName, attribute.Value);
                }
            }
            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddChild(target, Create(child));
                }
                else if (child.Name.LocalName.EndsWith(".Resources"))
                {
                    foreach (XElement resource in child.Elements())
                    {
                        resources[(string)resource.Attribute(X + "Key")] = Create(resource);
                    }
                }
                else
                {
                    PropertyInfo property = target.GetType().GetProperty(child.Name.LocalName.Substring(dot + 1));
                    property.SetValue(target, Create(child.Elements().Single()));
                }
            }
        }

        private void SetName(FrameworkElement element, string name)
        {
            element.Name = name;
            // Names inside a template belong to each item's copy, not to the page.
            if (names != null)
            {
                names[name] = element;
                root.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(root, element);
            }
        }

        private void SetMember(object target, string name, string value)
        {
            EventInfo handler = target.GetType().GetEvent(name);
            if (handler != null)
            {
                MethodInfo method = root.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, root, method));
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property == null)
            {
                throw new InvalidOperationException("No property " + name + " on " + target.GetType().Name);
            }
            property.SetValue(target, Value(value, property.PropertyType));
        }

        /// <summary>
        /// Turns an attribute into a property value: {StaticResource K}, a one-time
        /// {Binding Path, Converter={StaticResource K}} on the template's item, or plain text.
        /// </summary>
        private object Value(string text, Type type)
        {
            if (text.StartsWith("{StaticResource "))
            {
                // Keys are looked up in one dictionary that holds every Resources section read so
                // far from this file, however nested, and never in the application's resources.
                // The phone's parser does search the application's resources.
                return resources[text.Substring(16).TrimEnd('}').Trim()];
            }
            if (text.StartsWith("{Binding"))
            {
                object value = dataContext;
                IValueConverter converter = null;
                foreach (string part in text.Substring(8, text.Length - 9).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()))
                {
                    if (part.StartsWith("Converter="))
                    {
                        converter = (IValueConverter)Value(part.Substring(10), typeof(object));
                    }
                    else
                    {
                        string path = part.StartsWith("Path=") ? part.Substring(5) : part;
                        // A dotted path such as A.B finds no property here and fails, whereas the
                        // phone's binding follows each step of the path.
                        value = value?.GetType().GetProperty(path).GetValue(value);
                    }
                }
                if (converter != null)
                {
                    value = converter.Convert(value, type, null, null);
                }
                return type == typeof(string) ? Convert.ToString(value) : value;
            }
            if (type == typeof(object) || type == typeof(string))
            {
                return text;
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        private static void AddChild(object parent, object child)
        {
            if (parent is Panel)
            {
                ((Panel)parent).Children.Add((UIElement)child);
            }
            else if (parent is ItemsControl)
            {
                ((ItemsControl)parent).Items.Add(child);
                ((ItemsControl)parent).Generate();
            }
            else
            {
                ((ContentControl)parent).Content = child;
            }
        }
    }
}
