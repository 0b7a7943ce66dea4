/*
 * Sets up the application object: it routes unhandled exceptions and navigation failures to a
 * debugger break, creates the root phone frame once, and forces the theme's foreground and
 * background brushes to white and black. The frame is created at startup but becomes the visible
 * root only on its first navigation, after which that hook detaches itself. On closing, the
 * current wallpaper index is saved as a single byte to an isolated storage file. The launching,
 * activation and deactivation handlers are empty.
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using HandsfreeSms.ViewModel;
using System.Windows.Media;
using System.IO.IsolatedStorage;

namespace HandsfreeSms
{
    public partial class App : Application
    {
        private bool phoneApplicationInitialized = false;

        public App()
        {
            // Registered first so that later unhandled exceptions reach the handler below, which
            // only breaks into an attached debugger.
            UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(Application_UnhandledException);

            InitializeComponent();

            InitializePhoneApplication();
            
            if (Debugger.IsAttached)
            {
                // While debugging, idle detection is off so the phone's lock screen does not
                // suspend the app mid-session.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

            (Application.Current.Resources["PhoneForegroundBrush"] as SolidColorBrush).Color = Colors.White;
            (Application.Current.Resources["PhoneBackgroundBrush"] as SolidColorBrush).Color = Colors.Black;
            
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            string settingsFileName = "setting.dat";
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
            // CreateFile creates or overwrites the file, so after each close it holds exactly one
            // byte.
            IsolatedStorageFileStream isfs = isf.CreateFile(settingsFileName);
            // The byte cast keeps only the low 8 bits, so an index of 300 would be stored as 44.
            isfs.WriteByte((byte)ViewModel.ViewModelLocator.MainStatic.Wallpapers.Index);
            isfs.Close();
        }

        #region Phone application initialization

        private void InitializePhoneApplication()
        {
            // Makes repeat calls harmless; the frame and its handlers are created only once.
            if (phoneApplicationInitialized)
                return;

            RootFrame = new PhoneApplicationFrame();
            // RootVisual is not assigned here; it waits until the frame has navigated to its first
            // page.
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Unsubscribing makes this a one-time step, so later navigations do not reassign
            // RootVisual.
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        public PhoneApplicationFrame RootFrame { get; private set; }
    }
}
