/*
 * A list that wraps a private List<T> and raises INotifyCollectionChanged events so bound views
 * follow its changes. Single-item edits (Add, Insert, RemoveAt, Remove, the indexer setter) report
 * the item and index, and Clear reports a Reset. Bulk edits (AddRange, InsertRange, Merge) change
 * the inner list silently and then raise one Reset. Setting IsNotificationsEnabled to false holds
 * back per-item events; a change made meanwhile sets a flag, and re-enabling raises a single
 * Reset. SelectedItem and TotalCount are extra bindable properties that the list operations never
 * touch.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace HandsfreeSms
{
    public class BindingList<T> : NotifyPropertyChangedBase, ISelectableList<T>
    {
        private readonly List<T> list;

        public BindingList()
        {
            list = new List<T>();
        }

        public BindingList(IEnumerable<T> list)
            : this()
        {
            foreach (T item in list)
                Add(item);
        }

        #region INotifyCollectionChanged members

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Remembers that a change happened while it could not be reported, so re-enabling
        /// notifications can raise a catch-up Reset.
        /// </summary>
        private bool _isCollectionChanged = false;

        /// <summary>
        /// Sets the pending flag first and clears it only after an event is raised, so a suppressed
        /// change or one with no listeners stays pending.
        /// </summary>
        private void NotifyCollectionChanged(NotifyCollectionChangedAction action, object newItem = null, int index = -1,
                                             object oldItem = null)
        {
            _isCollectionChanged = true;
            if (CollectionChanged != null && IsNotificationsEnabled)
            {
                NotifyCollectionChangedEventArgs eventArgs = null;

                switch (action)
                {
                    case NotifyCollectionChangedAction.Add:
                        eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItem,
                                                                         index);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // For Remove, the removed item travels in the newItem parameter, together
                        // with the index it had before removal.
                        eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, newItem,
                                                                         index);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem,
                                                                         oldItem, index);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                        break;
                }

                // Off the UI thread the event is posted to it; the handler is checked again inside
                // because listeners may detach before the posted call runs. The event arguments
                // are built before posting and are captured by the lambda.
                if (Dispatcher != null && !Dispatcher.CheckAccess())
                    AsyncInvoke.InvokeInGui(() =>
                    {
                        if (CollectionChanged != null)
                            CollectionChanged(this, eventArgs);
                    }, false);
                else
                    CollectionChanged(this, eventArgs);
                // In the posted case this clears the flag before the event has actually been
                // delivered.
                _isCollectionChanged = false;
            }
        }

        private bool _isNotificationsEnabled = true;
        public bool IsNotificationsEnabled
        {
            get
            {
                return _isNotificationsEnabled;
            }
            set
            {
                _isNotificationsEnabled = value;
                // Re-enabling does not replay the individual changes; one Reset tells listeners to
                // re-read the whole list.
                if (_isNotificationsEnabled && _isCollectionChanged)
                    RaiseCollectionChanged();
            }
        }

        /// <summary>
        /// Always raises Reset. Whenever a Dispatcher exists, the event is queued with BeginInvoke
        /// even on the UI thread, so it arrives later. IsNotificationsEnabled is not checked here.
        /// With no listeners, nothing is raised and the pending flag keeps its value.
        /// </summary>
        public void RaiseCollectionChanged()
        {
            if (CollectionChanged != null)
            {
                if (Dispatcher != null)
                    Dispatcher.BeginInvoke(() =>
                    {
                        if (CollectionChanged != null)
                            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    });
                else
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                _isCollectionChanged = false;
            }
        }

        #endregion

        #region IList<T> members

        public int IndexOf(T item)
        {
            return list.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            list.Insert(index, item);
            NotifyCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
        }

        public void RemoveAt(int index)
        {
            // The item is read before removal so the Remove event can carry it; an out-of-range
            // index throws here before the list changes.
            RemoveAt(index, list[index]);
        }

        private void RemoveAt(int index, T item)
        {
            list.RemoveAt(index);
            NotifyCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
        }

        public T this[int index]
        {
            get { return list[index]; }
            set
            {
                // The old value is read first, so a bad index throws before the assignment, and
                // the Replace event can report both items.
                T oldValue = this[index];
                list[index] = value;
                NotifyCollectionChanged(NotifyCollectionChangedAction.Replace, value, index, oldValue);
            }
        }

        #endregion

        #region ICollection<T> members

        public void Add(T item)
        {
            list.Add(item);
            // After the add, Count - 1 is the new item's index, e.g. 2 when the list grows from
            // two items to three.
            NotifyCollectionChanged(NotifyCollectionChangedAction.Add, item, list.Count - 1);
        }

        public void Clear()
        {
            list.Clear();
            // Reset is used because the event does not list the cleared items.
            NotifyCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return list.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(T item)
        {
            // Only the first equal item is removed. The event reports the argument rather than the
            // stored element.
            int index = list.IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index, item);
            return true;
        }

        #endregion

        #region IEnumerable<T> members

        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion

        #region IList<T> members

        /// <summary>
        /// Not tied to list membership; a value equal to the current one raises no PropertyChanged.
        /// </summary>
        private T _selectedItem;
        public T SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (!Equals(_selectedItem, value))
                {
                    _selectedItem = value;
                    NotifyPropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// Kept apart from Count and set only from inside the assembly; no list operation here
        /// updates it.
        /// </summary>
        private long _totalCount = 0;
        public long TotalCount
        {
            get
            {
                return _totalCount;
            }
            internal set
            {
                if (value != _totalCount)
                {
                    _totalCount = value;
                    NotifyPropertyChanged("TotalCount");
                }
            }
        }

        #endregion

        /// <summary>
        /// One Reset replaces a separate Add event for each item.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            list.AddRange(collection);
            RaiseCollectionChanged();
        }

        public void InsertRange(int index, IEnumerable<T> collection)
        {
            list.InsertRange(index, collection);
            RaiseCollectionChanged();
        }

        /// <summary>
        /// Merges by walking an index forward through the list. For each incoming item, larger
        /// existing items are stepped over, an equal item is replaced in place, a smaller one is
        /// inserted before, and past the end the item is appended. E.g. list [1,3,5] merged with
        /// [3,4,6]: 3 replaces 3, 4 is inserted before 5, 6 is appended, giving [1,3,4,5,6]. The
        /// result is in comparer order only when both inputs already are, since the index never
        /// moves back.
        /// </summary>
        public void Merge(IEnumerable<T> collection, IComparer<T> comparer)
        {
            // With an empty list the collection is added and then walked a second time. Each item
            // then compares equal to its own copy and is rewritten in place, so it appears once,
            // provided the comparer returns 0 for an item against itself.
            if (list.Count == 0)
                list.AddRange(collection);
            int index = 0;
            int compared;
            foreach(var item in collection) {
                for(; ; ) {
                    if(index < list.Count) {
                        compared = comparer.Compare(item, list[index]);
                        if (compared == 0)
                        {
                            // Writes to the inner list directly, so no per-item Replace or Add
                            // events are raised here; the single Reset at the end covers them.
                            list[index++] = item;
                            break;
                        }
                        else if (compared < 0)
                        {
                            list.Insert(index++, item);
                            break;
                        }
                        index++;
                    }
                    else
                    {
                        list.Add(item);
                        index++;
                        break;
                    }
                }
            }
            RaiseCollectionChanged();
        }
    }
}
