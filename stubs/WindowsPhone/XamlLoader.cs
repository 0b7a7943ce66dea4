/*
 * Stand-in for the phone's XAML reader behind Application.LoadComponent: makes each element, names
 * it, wires its events to the component's methods, sets plain properties, reads {StaticResource}
 * and {Binding} once at load, and fills property elements and children. What the stand-in does
 * not model (layout, styles, attached properties) is skipped.
 */
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly object Skip = new object();

        internal static void Load(object component, Uri resourceLocator)
        {
            var path = resourceLocator.OriginalString;
            var root = Read(component.GetType().Assembly, path.Substring(path.IndexOf(";component/") + 11));
            Fill(component, root, component, null);
        }

        /// <summary>
        /// The root of a XAML file embedded in the assembly, or null when there is none.
        /// </summary>
        internal static XElement Read(Assembly assembly, string path)
        {
            using (var stream = assembly.GetManifestResourceStream(path))
                return stream == null ? null : XDocument.Load(stream).Root;
        }

        private static void Fill(object target, XElement element, object component, object dataContext)
        {
            var type = target.GetType();
            var context = element.Attribute("DataContext");
            if (context != null)
            {
                dataContext = Value(context.Value, dataContext);
                ((FrameworkElement)target).DataContext = dataContext;
            }
            foreach (var attribute in element.Attributes())
            {
                var name = attribute.Name.LocalName;
                if (attribute.Name == X + "Name")
                {
                    ((FrameworkElement)target).Name = attribute.Value;
                    ((FrameworkElement)component).RegisterName(attribute.Value, target);
                    continue;
                }
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None || name == "DataContext")
                    continue;
                var eventInfo = type.GetEvent(name);
                if (eventInfo != null)
                {
                    var handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, handler));
                    continue;
                }
                var property = type.GetProperty(name);
                // Attributes naming no writable property are passed over here, while the phone's
                // XAML reader fails with a parse error for an unknown property.
                if (property == null || !property.CanWrite)
                    continue;
                var value = Value(attribute.Value, dataContext);
                if (value is string && property.PropertyType != typeof(string) && property.PropertyType != typeof(object))
                    value = property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, (string)value) : Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture);
                if (value != Skip)
                    property.SetValue(target, value);
            }
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    var property = type.GetProperty(child.Name.LocalName.Split('.')[1]);
                    var collection = property == null ? null : property.GetValue(target);
                    foreach (var item in child.Elements())
                    {
                        var value = Create(item, component, dataContext);
                        if (value == null || collection == null)
                            continue;
                        if (collection is IDictionary)
                            ((IDictionary)collection)[(string)item.Attribute(X + "Key")] = value;
                        else
                            ((IList)collection).Add(value);
                    }
                    continue;
                }
                var content = Create(child, component, dataContext);
                if (content == null)
                    continue;
                // Children go to a panel's Children and to any other element's Content, while the
                // phone's reader uses whatever property a type declares as its content property.
                if (target is Panel)
                    ((Panel)target).Children.Add((UIElement)content);
                else
                    type.GetProperty("Content").SetValue(target, content);
            }
        }

        private static object Create(XElement element, object component, object dataContext)
        {
            var ns = element.Name.NamespaceName;
            var type = ns == Presentation
                ? typeof(UIElement).Assembly.GetTypes().FirstOrDefault(t => t.Name == element.Name.LocalName && t.Namespace.StartsWith("System.Windows"))
                : AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType(ns.Substring(ns.IndexOf(':') + 1).Split(';')[0] + "." + element.Name.LocalName))
                    .FirstOrDefault(t => t != null);
            // An element whose type isn't found is dropped along with its subtree, while the
            // phone's reader fails the load with a parse error.
            if (type == null)
                return null;
            var value = Activator.CreateInstance(type);
            Fill(value, element, component, dataContext);
            return value;
        }

        /// <summary>
        /// {StaticResource K} from Application.Resources (Skip when absent), {Binding Path} and
        /// {Binding Path, Source={StaticResource K}} read once, else the text itself.
        /// </summary>
        private static object Value(string text, object dataContext)
        {
            if (text.StartsWith("{StaticResource "))
            {
                object resource;
                // Only Application.Resources is searched, while the phone's reader looks first in
                // the resources of the element and its ancestors and fails when no key matches.
                return Application.Current.Resources.TryGetValue(text.Substring(16, text.Length - 17).Trim(), out resource) ? resource : Skip;
            }
            if (!text.StartsWith("{Binding"))
                return text;
            var body = text.Substring(8, text.Length - 9);
            var comma = body.IndexOf(',');
            var source = comma < 0 ? dataContext : Value(body.Substring(comma + 1).Trim().Substring("Source=".Length), null);
            foreach (var name in (comma < 0 ? body : body.Substring(0, comma)).Trim().Split('.'))
                source = source == null ? null : source.GetType().GetProperty(name).GetValue(source);
            return source;
        }
    }
}
