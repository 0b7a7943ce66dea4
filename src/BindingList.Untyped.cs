/*
 * Keeps an ordered list of untyped items and reports changes to bound views through
 * CollectionChanged, next to a selected item and a separately set total count. Single edits raise
 * Add, Remove or Replace with the item and its index. Bulk edits (AddRange, InsertRange, Merge)
 * and Clear raise one Reset instead. When a Dispatcher is present, a single edit made on another
 * thread waits while its event runs on the Dispatcher's thread, so handlers see the list as the
 * event reports it, and a Reset is posted with BeginInvoke; otherwise it is raised at once. Setting
 * IsNotificationsEnabled to false holds back per-item events; the pending change comes back as a
 * single Reset when it is set to true again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace HandsfreeSms
{
    public class BindingList : NotifyPropertyChangedBase, ISelectableList, INotifyCollectionChanged
    {
        /// <summary>
        /// Backing storage. Every member reads or writes it directly, so it holds the real order
        /// and content.
        /// </summary>
        private readonly List<object> list;
        private long _totalCount;
        public BindingList()
        {
            list = new List<object>();
        }
        #region CollectionChanged
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raises the event for one edit. _isCollectionChanged is set first and cleared only after
        /// an event was actually raised. An edit made while notifications are off, or while no one
        /// listens, therefore leaves the flag set for IsNotificationsEnabled to report later.
        /// </summary>
        private void NotifyCollectionChanged(NotifyCollectionChangedAction action,
            object newItem = null, int index = -1, object oldItem = null)
        {
            _isCollectionChanged = true;
            if (CollectionChanged != null && IsNotificationsEnabled)
            {
                switch (action)
                {
                    case NotifyCollectionChangedAction.Add:
                        {
                            if (Dispatcher != null && !Dispatcher.CheckAccess())
                            {
                                // The handler is checked again inside the posted delegate because
                                // subscribers can detach between posting and running.
                                AsyncInvoke.InvokeInGui(() =>
                               {
                                   if (CollectionChanged != null)
                                   {
                                       CollectionChanged(this,
                                           new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItem, index));
                                   }
                               }, false);
                            }
                            else
                            {
                                CollectionChanged(this,
                                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItem, index));
                            }
                            break;
                        }
                    case NotifyCollectionChangedAction.Remove:
                        {
                            if (Dispatcher != null && !Dispatcher.CheckAccess())
                            {
                                AsyncInvoke.InvokeInGui(() =>
                               {
                                   // For Remove, the removed item travels in the newItem slot,
                                   // with the index it had before removal.
                                   if (CollectionChanged != null)
                                   {
                                       CollectionChanged(this,
                                           new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, newItem, index));
                                   }
                               }, false);
                            }
                            else
                            {
                                CollectionChanged(this,
                                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, newItem, index));
                            }
                            break;
                        }
                    case NotifyCollectionChangedAction.Replace:
                        {
                            if (Dispatcher != null && !Dispatcher.CheckAccess())
                            {
                                AsyncInvoke.InvokeInGui(() =>
                               {
                                   // Replace carries both the new item and the old one at the same
                                   // index.
                                   if (CollectionChanged != null)
                                   {
                                       CollectionChanged(this,
                                           new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem,oldItem, index));
                                   }
                               }, false);
                            }
                            else
                            {
                                CollectionChanged(this,
                                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem, oldItem, index));
                            }
                            break;
                        }
                    case NotifyCollectionChangedAction.Reset:
                        {
                            if (Dispatcher != null)
                            {
                                Dispatcher.BeginInvoke(() =>
                               {
                                   if (CollectionChanged != null)
                                   {
                                       CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                                   }
                               });
                            }
                            else
                            {
                                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                            }
                            break;
                        }
                }
                _isCollectionChanged = false;
            }
        }
        private bool _isNotificationsEnabled = true;
        /// <summary>
        /// Turning notifications back on raises one Reset if any edit happened in between. For
        /// example, three Add calls while disabled give one Reset, not three Add events. Turning
        /// them off raises nothing.
        /// </summary>
        public bool IsNotificationsEnabled
        {
            get
            {
                return _isNotificationsEnabled;
            }
            set
            {
                _isNotificationsEnabled = value;
                if (_isNotificationsEnabled && _isCollectionChanged)
                {
                    RaiseCollectionChanged();
                }
            }
        }
        /// <summary>
        /// Raises Reset without checking IsNotificationsEnabled, so bulk edits are always
        /// announced. The pending flag is cleared only when a handler exists.
        /// </summary>
        public void RaiseCollectionChanged()
        {
            if (CollectionChanged != null)
            {
                if (Dispatcher != null)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        if (CollectionChanged != null)
                        {
                            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        }
                    });
                }
                else
                {
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                _isCollectionChanged = false;
            }
        }
        #endregion
        #region IList Members

        public int IndexOf(object item)
        {
            return list.IndexOf(item);
        }

        public void Insert(int index, object item)
        {
            // Reported as Add at the given index, so views insert at that position rather than at
            // the end.
            list.Insert(index, item);
            NotifyCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
        }

        public void RemoveAt(int index)
        {
            // Reads the item before removing it, so the Remove event can carry it.
            RemoveAt(index, list[index]);
            
        }

        private void RemoveAt(int index, object item)
        {
            list.RemoveAt(index);
            NotifyCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
        }

        public object this[int index]
        {
            get
            {
                return list[index];
            }
            set
            {
                // The old value is read before it is overwritten, so Replace can report it.
                var old = this[index];
                list[index] = value;
                NotifyCollectionChanged(NotifyCollectionChangedAction.Replace, value, index, old);
            }
        }

        public int Add(object item)
        {
            list.Add(item);
            // The event index and the returned value are the new last position, Count - 1.
            NotifyCollectionChanged(NotifyCollectionChangedAction.Add, item, list.Count - 1);
            return list.Count - 1;
        }

        public void Clear()
        {
            list.Clear();
            // Clear has no single item or index to report, so views are told to Reset.
            NotifyCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        public bool Contains(object item)
        {
            return list.Contains(item);
        }

        public void CopyTo(object[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        #endregion

        #region ICollection Members
        public void CopyTo(Array array, int index)
        {
            ((ICollection)list).CopyTo(array, index);
        }
        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// Plain stored values: nothing in this class locks on SyncRoot or reads IsSynchronized.
        /// </summary>
        public object SyncRoot { get; set; }

        public bool IsSynchronized { get; set; }

        #endregion

        #region IList Members


        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        /// <summary>
        /// Does nothing when the item is absent. With duplicates, only the first equal item found
        /// by IndexOf is removed.
        /// </summary>
        public void Remove(object item)
        {
            var index = list.IndexOf(item);
            if (index >= 0)
            {
                RemoveAt(index, item);
            }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator<object> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion
        private object _selectedItem;
        public object SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Compared with Equals, so setting an equal item again raises no PropertyChanged.
                if (!Equals(_selectedItem, value))
                {
                    _selectedItem = value;
                    NotifyPropertyChanged("SelectedItem");
                }
            }
        }
        private bool _isCollectionChanged;

        /// <summary>
        /// Independent of Count and never changed by the list edits here. Only code in the same
        /// assembly can set it, and it notifies only on a real change.
        /// </summary>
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

        #region Additional actions
        /// <summary>
        /// Bulk edits change the list without per-item events and end with one Reset, so views
        /// rebuild once.
        /// </summary>
        public void AddRange(IEnumerable<object> collection)
        {
            list.AddRange(collection);
            RaiseCollectionChanged();
        }

        public void InsertRange(int index, IEnumerable<object> collection)
        {
            list.InsertRange(index, collection);
            RaiseCollectionChanged();
        }

        /// <summary>
        /// Expects both the list and the collection to be sorted by comparer. One index walks the
        /// list: an incoming item replaces an equal one, is inserted before the first larger one,
        /// or is appended past the end. For example, list [1,3,5] with collection [2,3,6] gives
        /// [1,2,3,5,6], with 3 replaced in place by the incoming 3.
        /// </summary>
        public void Merge(IEnumerable<object> collection, IComparer<object> comparer)
        {
            // When the list starts empty, the collection is copied in first. The loop then meets
            // each item at its own position, finds it equal and replaces it.
            if (list.Count == 0)
            {
                list.AddRange(collection);

            }
            int i = 0;
            foreach (var item in collection)
            {
                while (true)
                {
                    if (i >= list.Count)
                    {
                        list.Add(item);
                        i++;
                        break;
                    }
                    var result = comparer.Compare(item, list[i]);
                    if (result == 0)
                    {
                        // i moves past the placed item, so the next incoming item, which is not
                        // smaller, starts comparing after it.
                        list[i++] = item;
                        break;
                    }
                    if (result < 0)
                    {
                        list.Insert(i++, item);
                        break;
                    }
                    // The incoming item is larger, so move past the current list item and compare
                    // again.
                    i++;
                }
            }
            RaiseCollectionChanged();
        }
        #endregion
    }
}
