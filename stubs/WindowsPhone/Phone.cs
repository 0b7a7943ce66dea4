/*
 * Stand-in for the phone's frame, pages, navigation, application service and tasks. Navigation
 * takes effect on the dispatcher after the caller returns; the back stack keeps page instances.
 * Tasks show nothing: Show() prints what the phone would show.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        protected internal virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<KeyValuePair<Uri, PhoneApplicationPage>> backStack = new Stack<KeyValuePair<Uri, PhoneApplicationPage>>();
        private readonly NavigationService navigationService;
        private Uri source;

        public PhoneApplicationFrame()
        {
            navigationService = new NavigationService(this);
            Current = this;
        }

        /// <summary>
        /// The frame the app made last, for the host.
        /// </summary>
        internal static PhoneApplicationFrame Current { get; private set; }

        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool Navigate(Uri source)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => Show(source, false));
            return true;
        }

        public void GoBack()
        {
            // An empty back stack makes Peek throw InvalidOperationException only later, when the
            // posted delegate runs on the dispatcher; the phone's GoBack throws at the call itself
            // when there is nothing to go back to.
            Deployment.Current.Dispatcher.BeginInvoke(() => Show(backStack.Peek().Key, true));
        }

        /// <summary>
        /// The back key: the page may cancel it; else the frame goes back, or with an empty back
        /// stack returns false, and the app closes.
        /// </summary>
        internal bool OnBackKey()
        {
            var e = new CancelEventArgs();
            ((PhoneApplicationPage)Content).OnBackKeyPress(e);
            if (e.Cancel)
                return true;
            if (backStack.Count == 0)
                return false;
            GoBack();
            return true;
        }

        private void Show(Uri uri, bool back)
        {
            var from = Content as PhoneApplicationPage;
            if (from != null)
            {
                var e = new NavigatingCancelEventArgs(uri);
                from.OnNavigatingFrom(e);
                if (e.Cancel)
                    return;
            }
            PhoneApplicationPage page;
            if (back)
            {
                page = backStack.Pop().Value;
            }
            else
            {
                var type = PageType(uri);
                if (type == null)
                {
                    if (NavigationFailed != null)
                        NavigationFailed(this, new NavigationFailedEventArgs(uri));
                    return;
                }
                page = (PhoneApplicationPage)Activator.CreateInstance(type);
                if (from != null)
                    backStack.Push(new KeyValuePair<Uri, PhoneApplicationPage>(source, from));
            }
            page.NavigationService = navigationService;
            source = uri;
            Content = page;
            var args = new NavigationEventArgs(uri, page);
            if (Navigated != null)
                Navigated(this, args);
            page.OnNavigatedTo(args);
        }

        /// <summary>
        /// The class named by x:Class in the app's XAML at the URI's path.
        /// </summary>
        private static Type PageType(Uri uri)
        {
            var assembly = Application.Current.GetType().Assembly;
            var root = XamlLoader.Read(assembly, uri.OriginalString.Split('?')[0].TrimStart('/'));
            var name = root == null ? null : (string)root.Attribute(XamlLoader.X + "Class");
            return name == null ? null : assembly.GetType(name);
        }
    }
}

namespace System.Windows.Navigation
{
    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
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

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, object content)
        {
            Uri = uri;
            Content = content;
        }

        public Uri Uri { get; private set; }

        public object Content { get; private set; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        /// <summary>
        /// A stored value only: Disabled here does not keep the screen from locking, as it does on
        /// the phone.
        /// </summary>
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>
        /// Handlers for Activated and Deactivated are dropped, and neither event is ever raised; on
        /// the phone they come when the app returns from or goes into the background.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated { add { } remove { } }

        public event EventHandler<DeactivatedEventArgs> Deactivated { add { } remove { } }

        internal void OnLaunching()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }

        internal void OnClosing()
        {
            if (Closing != null)
                Closing(this, new ClosingEventArgs());
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class SmsComposeTask
    {
        public string Body { get; set; }

        /// <summary>
        /// Prints the body instead of opening the phone's message compose screen.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("SmsComposeTask: Body=" + Body);
        }
    }

    public class WebBrowserTask
    {
        public string URL { get; set; }

        /// <summary>
        /// Prints the address instead of opening the browser at it.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("WebBrowserTask: URL=" + URL);
        }
    }

    public class MarketplaceReviewTask
    {
        public void Show()
        {
            Console.WriteLine("MarketplaceReviewTask");
        }
    }
}
