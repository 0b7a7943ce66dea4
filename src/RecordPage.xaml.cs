/*
 * Code-behind for the recording page, which shows a listening dialog while recording and a
 * thinking dialog once the recording is sent. On arrival, a set GoBack flag in the shared view
 * model is cleared and the page returns at once; otherwise recording starts. The stop button ends
 * recording, calls SendToGoogle and switches to the thinking dialog. Leaving the page resets its
 * dialogs and recording state.
 */
using Microsoft.Phone.Controls;
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Resources;

namespace HandsfreeSms
{
    public partial class RecordPage : PhoneApplicationPage
    {
        public RecordPage()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {

        }

        protected override void OnNavigatedTo(NavigationEventArgs e) {
            // GoBack is one-shot: it is cleared before going back, so the next arrival records
            // normally.
            if (ViewModel.ViewModelLocator.MainStatic.GoBack)
            {
                ViewModel.ViewModelLocator.MainStatic.GoBack = false;
                NavigationService.GoBack();
                return;
            }

            listeningDialog.Visibility = Visibility.Visible;
            thinkingDialog.Visibility = Visibility.Collapsed;
            ViewModel.ViewModelLocator.MainStatic.StartRecording();
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Navigation to another RecordPage URI, such as the one with action=startrecord, is
            // cancelled so this page stays.
            if (e.Uri.OriginalString.StartsWith("/RecordPage"))
                e.Cancel = true;
            // Stopping and starting again puts the page back into the listening state.
            ViewModel.ViewModelLocator.MainStatic.StopRecording();
            listeningDialog.Visibility = Visibility.Visible;
            thinkingDialog.Visibility = Visibility.Collapsed;
            ViewModel.ViewModelLocator.MainStatic.StartRecording();
            // StartRecording counts a new recording, so an answer still on its way is dropped;
            // unless the navigation was cancelled, the page is left, so the recording stops again.
            if (!e.Cancel)
                ViewModel.ViewModelLocator.MainStatic.StopRecording();
            base.OnNavigatingFrom(e);
        }

        private void stopButton_Click(object sender, RoutedEventArgs e)
        {
            // The recording is stopped before it is sent, and the dialogs swap only after
            // SendToGoogle has been called.
            ViewModel.ViewModelLocator.MainStatic.StopRecording();
            HandsfreeSms.ViewModel.ViewModelLocator.MainStatic.SendToGoogle();
            listeningDialog.Visibility = Visibility.Collapsed;
            thinkingDialog.Visibility = Visibility.Visible;
        }
    }
}
