/*
 * Stand-in for the phone's shell. Starts the dispatcher, creates HandsfreeSms.App, raises Launching
 * and navigates to the manifest's DefaultTask page; prints each navigation and the items of the
 * page's list. Reads `tap NAME`, `select N` and `back` from standard input; at the end of input the
 * app closes (Closing) and the program exits. SPEECH_API_URL, when set, is the recognizer address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using HandsfreeSms.ViewModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public static class Host
    {
        private static PhoneApplicationFrame frame;

        public static void Main()
        {
            Start();
            string line;
            while ((line = Console.ReadLine()) != null && Execute(line))
            {
            }
            // At the end of input this raises Closing. On a phone, Closing comes only when the
            // user backs out past the first page, and leaving the app any other way raises
            // Deactivated.
            Close();
            Environment.Exit(0);
        }

        public static void Start()
        {
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"));
            var page = (string)manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage");
            var speechApiUrl = Environment.GetEnvironmentVariable("SPEECH_API_URL");
            if (speechApiUrl != null)
                MainViewModel.SpeechApiUrl = speechApiUrl;
            Deployment.Start();
            Deployment.Current.Dispatcher.Invoke(() =>
            {
                new HandsfreeSms.App();
                frame = PhoneApplicationFrame.Current;
                frame.Navigated += (sender, e) => Print(e);
                PhoneApplicationService.Current.OnLaunching();
                frame.Navigate(new Uri("/" + page, UriKind.Relative));
            });
        }

        /// <summary>
        /// Runs one command on the UI thread; false when the back key closed the app.
        /// </summary>
        public static bool Execute(string line)
        {
            var words = line.Trim().Split(' ');
            var open = true;
            Deployment.Current.Dispatcher.Invoke(() =>
            {
                switch (words[0])
                {
                    case "tap":
                        // The named Button is clicked directly, with no hit test, so the click
                        // runs even where a finger on a real screen could not reach the button.
                        var button = ((FrameworkElement)frame.Content).FindName(words[1]) as Button;
                        if (button == null)
                            Console.WriteLine("No Button named " + words[1]);
                        else
                            button.OnClick();
                        break;
                    case "select":
                        Elements(frame.Content).OfType<ListBox>().First().SelectedIndex = int.Parse(words[1]);
                        break;
                    case "back":
                        open = frame.OnBackKey();
                        break;
                }
            });
            return open;
        }

        public static void Close()
        {
            Deployment.Current.Dispatcher.Invoke(() => PhoneApplicationService.Current.OnClosing());
        }

        private static void Print(NavigationEventArgs e)
        {
            Console.WriteLine("Navigated: " + e.Uri);
            var list = Elements(e.Content).OfType<ListBox>().FirstOrDefault();
            if (list == null || list.ItemsSource == null)
                return;
            var i = 0;
            foreach (var item in list.ItemsSource)
                Console.WriteLine("  " + i++ + ": " + (list.DisplayMemberPath == null ? item : item.GetType().GetProperty(list.DisplayMemberPath).GetValue(item)));
        }

        private static IEnumerable<object> Elements(object element)
        {
            yield return element;
            var children = element is Panel ? ((Panel)element).Children.Cast<object>()
                : element is UserControl ? new object[] { ((UserControl)element).Content }
                : element is ContentControl ? new[] { ((ContentControl)element).Content }
                : new object[0];
            foreach (var child in children.Where(c => c != null))
                foreach (var descendant in Elements(child))
                    yield return descendant;
        }
    }
}
