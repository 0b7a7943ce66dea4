/*
 * Reads the saved wallpaper choice from isolated storage, lists every bundled images/imgN picture,
 * and sets the main view model's Wallpaper brush to the chosen one. The setting is a single byte
 * holding a list position. Wallpaper is the plain title-and-address record for each item.
 */
using HandsfreeSms;
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Media;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Media;

namespace HandsfreeSms.ViewModel
{
    public class Wallpapers : BindingList<Wallpaper>
    {
        public int Index { get; set; }
        protected override void LoadOverride(bool async = true)
        {
            var path = "setting.dat";
            //Load setting
            if (!IsolatedStorageFile.GetUserStoreForApplication().FileExists(path))
            {
                var fs = IsolatedStorageFile.GetUserStoreForApplication().CreateFile(path);
                fs.WriteByte(0);
                fs.Close();
            }
            else
            {
                var fs = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(path, FileMode.Open);
                Index = fs.ReadByte();
                fs.Close();
            }
            int i = 0;
            // Probes img0, img1 and so on, trying .jpg before .png, and stops at the first number
            // with neither. For example, img0.jpg, img1.png and no img2 give two items, Image0 and
            // Image1.
            while (true)
            {
                path = string.Format("images/img{0}.jpg", i);
                var src = Application.GetResourceStream(new Uri(path, UriKind.Relative));
                if (src != null)
                {
                    src.Stream.Close();
                    Add(new Wallpaper
                    {
                        Title = "Image" + i,
                        SourceUri = new Uri(path, UriKind.Relative),
                    });
                }
                else
                {
                    path = string.Format("images/img{0}.png", i);
                    src = Application.GetResourceStream(new Uri(path, UriKind.Relative));
                    if (src == null) break;
                    src.Stream.Close();
                    Add(new Wallpaper
                    {
                        Title = "Image" + i,
                        SourceUri = new Uri(path, UriKind.Relative),
                    });
                }
                i++;
            }
            // Reading MainStatic may create and load the main view model. UniformToFill fills the
            // area while keeping the picture's proportions, cropping any overflow.
            ViewModelLocator.MainStatic.Wallpaper = new ImageBrush
            {
                ImageSource = new BitmapImage(this[Index].SourceUri),
                Stretch = Stretch.UniformToFill,
            };
        }
    }

    public class Wallpaper
    {
        public string Title { get; set; }
        public Uri SourceUri { get; set; }
    }
}
