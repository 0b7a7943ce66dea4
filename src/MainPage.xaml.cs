/*
 * Code-behind for the home page. Creating the page stops any recording held by the shared main
 * view model. Its icon button opens RecordPage with action=startrecord in the query, and its
 * settings button goes through Navigation.ToSettings.
 */
using HandsfreeSms.ViewModel;
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Json;

namespace HandsfreeSms
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Constructor
        public MainPage()
        {
            // Runs each time a MainPage is constructed, before its XAML is loaded.
            ViewModelLocator.MainStatic.StopRecording();
            InitializeComponent();
        }

        private void IconButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/RecordPage.xaml?action=startrecord", UriKind.Relative));
        }

        private void settingsButton_Click(object sender, EventArgs e)
        {
            Navigation.ToSettings();
        }
    }
}
