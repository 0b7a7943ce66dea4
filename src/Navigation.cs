/*
 * Static helpers that navigate the application's root frame. Navigate takes the current page from
 * Application.Current.RootVisual and uses that page's NavigationService. It returns false without
 * navigating when there is no PhoneApplicationFrame or no current page. The To* shortcuts each
 * open one fixed page and ignore that result.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace HandsfreeSms
{
    public static class Navigation
    {
        public static bool Navigate(Uri uri)
        {
            var phoneApplicationFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            if (phoneApplicationFrame != null)
            {
                var page = phoneApplicationFrame.Content as PhoneApplicationPage;
                if (page != null)
                {
                    page.NavigationService.Navigate(uri);
                    return true;
                }
            }
            return false;
        }
        public static void ToSelectText()
        {
            Navigate(new Uri("/SelectTextPage.xaml", UriKind.Relative));
        }

        public static void ToStartRecording()
        {
            Navigate(new Uri("/RecordPage.xaml", UriKind.Relative));
        }

        internal static void ToSettings()
        {
            Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
        }

        internal static void ToHome()
        {
            Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }
    }
}
