/*
 * Lets the user pick one recognized text: a selection is handed to the main view model's SendSms,
 * and Back sets its GoBack flag before the normal back handling.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace HandsfreeSms
{
    public partial class SelectTextPage : PhoneApplicationPage
    {
        // Constructor
        public SelectTextPage()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, so nothing is sent then.
            if (e.AddedItems.Count > 0)
            {
                ViewModel.ViewModelLocator.MainStatic.SendSms(e.AddedItems[0].ToString());
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            ViewModel.ViewModelLocator.MainStatic.GoBack = true;
            base.OnBackKeyPress(e);
        }
    }
}
