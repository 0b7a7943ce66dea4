/*
 * Serves as a base for view models that track a loading lifecycle and raise property-change
 * notifications, posted to the UI dispatcher when one can be read. Load and Update run the
 * subclass's LoadOverride or UpdateOverride through AsyncInvoke.Invoke, which uses a new thread by
 * default. The state moves through Loading or Updating to Loaded or an error state, and any
 * exception is kept in LoadingException. Every assignment of Loaded or LoadingError sets a
 * manual-reset event and raises Loaded; every other state resets the event. WaitForLoading blocks
 * on that event, and Update falls back to Load until a load has once succeeded.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VkApplication;

namespace HandsfreeSms
{
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged, ILoadable
    {
        /// <summary>
        /// Starts unset and is set only by a LoadingState assignment of Loaded or LoadingError.
        /// </summary>
        private readonly ManualResetEvent loadingResetEvent = new ManualResetEvent(false);

        protected NotifyPropertyChangedBase()
        {
            LoadCommand = new RelayCommand(Load);
            UpdateCommand = new RelayCommand(Update);
        }

        public virtual Dispatcher Dispatcher
        {
            get
            {
                try
                {
                    return Deployment.Current.Dispatcher;
                }
                catch
                {
                    // With no readable Deployment the dispatcher is null, so NotifyPropertyChanged
                    // raises the event directly on the calling thread.
                    return null;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            // Handlers run later on the UI thread, not before this returns; PropertyChanged is
            // read inside the posted lambda, so it reaches whoever is subscribed when it runs.
            if (Dispatcher != null)
                Dispatcher.BeginInvoke(() =>
                {
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                });
            else if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private LoadingState _loadingState;
        public LoadingState LoadingState
        {
            get { return _loadingState; }
            set
            {
                // IsLoaded and IsLoading are derived from the state, so they are announced
                // whenever it changes.
                if (value != _loadingState)
                {
                    _loadingState = value;
                    NotifyPropertyChanged("LoadingState");
                    NotifyPropertyChanged("IsLoaded");
                    NotifyPropertyChanged("IsLoading");
                }

                // This runs even when the value is unchanged, so assigning Loaded twice raises the
                // Loaded event twice.
                switch (value)
                {
                    case LoadingState.Loaded:
                    case LoadingState.LoadingError:
                        loadingResetEvent.Set();
                        if (Loaded != null)
                            Loaded(this, new EventArgs());
                        break;
                    default:
                        loadingResetEvent.Reset();
                        break;
                }
            }
        }

        public bool IsLoaded
        {
            // Updating and both error states count as neither loaded nor loading.
            get { return LoadingState == LoadingState.Loaded; }
        }

        public bool IsLoading
        {
            get { return LoadingState == LoadingState.Loading; }
            set
            {
                // Setting false always yields Loaded, not the state held before loading.
                if (value) LoadingState = LoadingState.Loading;
                else LoadingState = LoadingState.Loaded;
            }
        }

        private Exception _loadingException;
        public Exception LoadingException
        {
            get { return _loadingException; }
            set
            {
                if (value != _loadingException)
                {
                    _loadingException = value;
                    NotifyPropertyChanged("LoadingException");
                }
            }
        }

        public event EventHandler Loaded;

        public ICommand LoadCommand { get; protected set; }
        public ICommand UpdateCommand { get; protected set; }

        protected virtual void LoadOverride(bool async = true) { }
        protected virtual void UpdateOverride(bool async = true) { }

        /// <summary>
        /// Set by a successful Load or InvokeInLoading; until then Update calls Load instead.
        /// </summary>
        private bool _loadingSucceeded = false;

        public void Load()
        {
            Load(true);
        }

        public void Load(bool async)
        {
            AsyncInvoke.Invoke(() =>
            {
		        // LoadingError is not in this check, so a failed load can be retried.
		        if (IsLoaded || IsLoading) return;

		        LoadingState = LoadingState.Loading;

		        try
		        {
                    LoadOverride(async);

		            _loadingSucceeded = true;

		            LoadingState = LoadingState.Loaded;
		        }
		        catch (Exception ex)
		        {
                    // The exception is stored before the state changes, so a Loaded handler raised
                    // for LoadingError can already read it.
                    LoadingException = ex;
                    LoadingState = LoadingState.LoadingError;
                }
            }, async);
        }

        public void Update()
        {
            Update(true);
        }

        public void Update(bool async)
        {
            if (_loadingSucceeded)
            {
                AsyncInvoke.Invoke(() =>
                {
                    // Only an active load stops an update; an update started during another update
                    // still runs.
                    if (IsLoading) return;

                    LoadingState = LoadingState.Updating;
			
			        try
			        {
                        UpdateOverride(async);

                        LoadingState = LoadingState.Loaded;
                    }
			        catch (Exception ex)
			        {
                        // UpdatingError resets the loading event and does not raise Loaded.
                        LoadingState = LoadingState.UpdatingError;
                        LoadingException = ex;
                    }
		        }, async);
            }
            else
                Load(async);
        }

        public void WaitForLoading()
        {
            // Waits only while the state is Loading; in Updating or any other state it returns at
            // once.
            if (LoadingState == LoadingState.Loading)
                loadingResetEvent.WaitOne();
        }

        /// <summary>
        /// Wraps any action in the same state steps as Load, without Load's check for being already
        /// loaded or loading.
        /// </summary>
        public void InvokeInLoading(Action action, bool async = true)
        {
            AsyncInvoke.Invoke(() =>
            {
                LoadingState = LoadingState.Loading;
                try
                {
                    action();
                    _loadingSucceeded = true;
                    LoadingState = LoadingState.Loaded;
                }
                catch (Exception ex)
                {
                    LoadingException = ex;
                    LoadingState = LoadingState.LoadingError;
                }
            }, async);
        }
    }
}
