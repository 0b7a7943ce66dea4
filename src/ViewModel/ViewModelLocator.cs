/*
 * Gives views one shared MainViewModel kept in a static field, so every locator instance and
 * MainStatic return the same object.
 */
using HandsfreeSms.ViewModel;

namespace HandsfreeSms.ViewModel
{
    public class ViewModelLocator
    {
        private static MainViewModel _main;

        public ViewModelLocator()
        {
            CreateMain();
        }
        public static MainViewModel MainStatic
        {
            get
            {
                if (_main == null)
                {
                    CreateMain();
                }

                return _main;
            }
        }
        public MainViewModel Main
        {
            get
            {
                return MainStatic;
            }
        }
        public static void ClearMain()
        {
            _main = null;
        }

        /// <summary>
        /// Creates and loads the model only when none exists. After ClearMain or Cleanup, the next
        /// MainStatic read builds and loads a fresh one.
        /// </summary>
        public static void CreateMain()
        {
            if (_main == null)
            {
                _main = new MainViewModel();
                _main.Load();
            }
        }

        public static void Cleanup()
        {
            ClearMain();
        }
    }
}
