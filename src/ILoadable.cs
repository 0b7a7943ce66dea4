/*
 * Declares what an object loaded on demand exposes: its LoadingState, status flags, the error from
 * a failed load, load and update commands, a Loaded event and a wait method.
 */
using System;
using System.Windows.Input;

namespace HandsfreeSms
{
    public interface ILoadable
    {
        LoadingState LoadingState { get; }
        bool IsLoaded { get; }
        bool IsLoading { get; }
        ICommand LoadCommand { get; }
        ICommand UpdateCommand { get; }
        event EventHandler Loaded;
        Exception LoadingException { get; }
        void WaitForLoading();
    }

    public enum LoadingState
    {
        NotStarted,
        Loading,
        Loaded,
        LoadingError,
        Updating,
        UpdatingError
    }
}
