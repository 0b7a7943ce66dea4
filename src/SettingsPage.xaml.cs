/*
 * Code-behind for the settings page. Choosing an item in the wallpaper list stores its index in
 * the view model's Wallpapers and sets the view model's Wallpaper to a new ImageBrush made from
 * the item's SourceUri. Two further buttons open a fixed web page in the phone's browser and the
 * store review page for this application.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace HandsfreeSms
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        private void SettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded += SettingsPage_Loaded;


        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is used; its position in the Wallpapers list becomes the
            // index.
            ViewModel.ViewModelLocator.MainStatic.Wallpapers.Index = ViewModel.ViewModelLocator.MainStatic.Wallpapers.IndexOf(e.AddedItems[0] as ViewModel.Wallpaper);
            // Each selection builds a new brush; UniformToFill fills the area and crops the image
            // to keep its proportions.
            ViewModel.ViewModelLocator.MainStatic.Wallpaper = new ImageBrush()
            {
                ImageSource = new BitmapImage((e.AddedItems[0] as ViewModel.Wallpaper).SourceUri),
                Stretch = Stretch.UniformToFill
            };
        }

        private void moreButton_Click(object sender, RoutedEventArgs e)
        {
            // WebBrowserTask opens the phone's browser outside the app at the fixed address set
            // below.
            var browser = new WebBrowserTask();
            browser.URL = "http://www.weldavel.example";
            browser.Show();
        }

        private void reviewButton_Click(object sender, RoutedEventArgs e)
        {
            // MarketplaceReviewTask opens the store page where the user can review this
            // application.
            var storeTask = new MarketplaceReviewTask();
            storeTask.Show();
        }

        public void LayoutRoot_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }

    }
}
