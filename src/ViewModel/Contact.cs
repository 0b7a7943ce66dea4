/*
 * Holds one contact's name, photo and phone for binding, and raises PropertyChanged when the name
 * or photo address changes. The phone number is made up at construction, and the photo image is
 * built on first read from PhotoUri.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace HandsfreeSms.ViewModel
{
    public class Contact : NotifyPropertyChangedBase
    {
        private string _fullName;
        public Contact()
        {
            // Builds "+79" followed by nine random digits from 0 to 9, giving twelve characters
            // such as "+79041234567".
            Phone = "+79";
            for (int i = 0; i < 9; i++)
            {
                Phone += RandomEx.Next(10);
            }
        }
        public string FullName
        {
            get
            {
                return _fullName;
            }
            set
            {
                if (_fullName != value)
                {
                    _fullName = value;
                    NotifyPropertyChanged("FullName");
                }
            }
        }
        private ImageSource _photo;
        public ImageSource Photo
        {
            get
            {
                // The first read hands AsyncInvoke.InvokeInGui a delegate that creates the
                // BitmapImage from _photoUri and raises Photo. The getter returns the field as it
                // is now, which may still be null, and the binding picks up the image from that
                // notification.
                if (_photo == null)
                {
                    AsyncInvoke.InvokeInGui(() =>
                    {
                        _photo = new BitmapImage(_photoUri);

                        NotifyPropertyChanged("Photo");
                    }, true);
                }
                return _photo;
            }
        }
        private Uri _photoUri;
        public Uri PhotoUri
        {
           
            get
            {
                return _photoUri;
            }
            set
            {
                if (_photoUri != value)
                {
                    _photoUri = value;
                    _photo = null;
                    NotifyPropertyChanged("PhotoUri");
                    NotifyPropertyChanged("Photo");
                }
            }
        }
        public string Phone { get; set; }
        public string LineTwo { get; set; }
    }
}
