/*
 * Stand-in for the phone's System.Windows runtime: Application with its resources, lifetime
 * objects, content files and XAML loading; Deployment and its dispatcher; the element base classes;
 * MessageBox, which prints what the phone would show.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            Resources["PhoneForegroundBrush"] = new SolidColorBrush { Color = Colors.White };
            Resources["PhoneBackgroundBrush"] = new SolidColorBrush { Color = Colors.Black };
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; private set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        public UIElement RootVisual { get; set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// A content file beside the app assembly, or null when there is none.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            // Content files are read from the folder holding the app's assembly, where the phone
            // reads them from the installed app package.
            var path = Path.Combine(Path.GetDirectoryName(Current.GetType().Assembly.Location), uriResource.OriginalString.TrimStart('/'));
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path)) : null;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>
        /// Raises UnhandledException; what no handler marks handled is written to standard error.
        /// </summary>
        internal void OnUnhandledException(Exception exception)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(exception);
            if (UnhandledException != null)
                UnhandledException(this, args);
            if (!args.Handled)
                Console.Error.WriteLine("Unhandled exception: " + exception);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            ExceptionObject = exception;
        }

        public Exception ExceptionObject { get; private set; }

        public bool Handled { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public sealed class Deployment
    {
        /// <summary>
        /// Null until the host starts the app.
        /// </summary>
        public static Deployment Current { get; private set; }

        public Dispatcher Dispatcher { get; private set; }

        internal static void Start()
        {
            Current = new Deployment { Dispatcher = new Dispatcher() };
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        private readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public string Name { get; set; }

        public object DataContext { get; set; }

        /// <summary>
        /// Handlers added to Loaded are dropped and never run, while the phone raises Loaded once
        /// an element joins the visual tree.
        /// </summary>
        public event RoutedEventHandler Loaded { add { } remove { } }

        public object FindName(string name)
        {
            object element;
            return names.TryGetValue(name, out element) ? element : null;
        }

        internal void RegisterName(string name, object element)
        {
            names[name] = element;
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public enum MessageBoxResult
    {
        None,
        OK
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            // Prints and returns OK at once, where the phone shows a modal dialog and returns only
            // after the user dismisses it.
            Console.WriteLine("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}
