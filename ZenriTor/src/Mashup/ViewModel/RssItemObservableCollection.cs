/*
 * Exposes a growing list of ItemViewModel objects to bound controls as a read-only IList that
 * raises collection and Count change events. Items enter only through AddData and leave only
 * through ClearData, while the standard IList mutators and most other members throw
 * NotImplementedException. The list is shared across threads and guarded by a lock, and _count is
 * tracked separately to drive the Count notifications. Passing dispatch as true queues each event
 * on the UI dispatcher with BeginInvoke instead of raising it on the calling thread.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;



namespace ZenriTor.Mashup.ViewModel
{
    public class RssItemObservableCollection :
        IList<ItemViewModel>,
        ICollection<ItemViewModel>,
        IEnumerable<ItemViewModel>,
        System.Collections.IEnumerable,
        INotifyPropertyChanged,
        INotifyCollectionChanged
    {
        /// <summary>
        /// Kept apart from _loadedItems and updated outside the lock; Count reads this field, not
        /// the list.
        /// </summary>
        private int _count = 0;
        /// <summary>
        /// Null before the first AddData and again after ClearData; AddData creates it when it is
        /// needed.
        /// </summary>
        private List<ItemViewModel> _loadedItems = null;
        /// <summary>
        /// Guards _loadedItems: AddData runs on the parsing thread while bound controls read.
        /// </summary>
        private readonly object _loadedItemsLock = new object();

        #region [ INotifyPropertyChanged ]
        /// <summary>
        /// changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// call a propertychanged
        /// </summary>
        void OnPropertyChanged(string propertyName, bool dispatch = false)
        {
            // Copies the delegate first, so a handler removed between the null check and the call
            // cannot lead to invoking null.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                // With dispatch set, the event is queued and raised later on the dispatcher
                // thread, and the caller does not wait for it.
                if (dispatch)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        handler(this, new PropertyChangedEventArgs(propertyName));
                    });
                }
                else
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
        #endregion
        #region [ INotifyCollectionChanged ]
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raises an event that carries only the action; ClearData uses it for Reset.
        /// </summary>
        void OnCollectionChanged(NotifyCollectionChangedAction action, bool dispatch = false)
        {
            var handler = this.CollectionChanged;
            if (handler != null)
            {
                if (dispatch)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        handler(this, new NotifyCollectionChangedEventArgs(action));
                    });
                }
                else
                {
                    handler(this, new NotifyCollectionChangedEventArgs(action));
                }
            }
        }

        /// <summary>
        /// Raises an event that carries the changed item and its index; AddData uses it for Add.
        /// </summary>
        void OnCollectionChanged(NotifyCollectionChangedAction action, object changedItem, int index, bool dispatch = false)
        {
            var handler = this.CollectionChanged;

            if (handler != null)
            {
                if (dispatch)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        handler(this, new NotifyCollectionChangedEventArgs(action, changedItem, index));
                    });
                }
                else
                {
                    handler(this, new NotifyCollectionChangedEventArgs(action, changedItem, index));
                }
            }
        }
        #endregion


        /// <summary>
        /// Skips the notification when the count is unchanged. For example, ClearData on an already
        /// empty collection sends no Count event but still sends Reset.
        /// </summary>
        void SetCount(int count, bool dispatch = false)
        {
            if (_count == count)
                return;

            _count = count;
            OnPropertyChanged("Count", dispatch);
        }

        public int Count
        {
            get { return _count; }
        }


        /// <summary>
        /// Appends under the lock, then raises the count and sends Add with the new item's index
        /// after the lock is released. Example: with 2 items loaded, the item lands at index 2,
        /// Count becomes 3, and the event carries index 3 - 1 = 2.
        /// </summary>
        public void AddData(ItemViewModel item, bool dispatch = false)
        {
            lock (_loadedItemsLock)
            {
                if (null == _loadedItems)
                {
                    _loadedItems = new List<ItemViewModel>();
                }
                _loadedItems.Add(item);
            }
            SetCount(Count + 1, dispatch);
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, Count - 1, dispatch);
        }

        /// <summary>
        /// Nulls the list under the lock, which returns the collection to its state before the
        /// first add; Count then drops to 0 and a Reset event follows.
        /// </summary>
        public void ClearData(bool dispatch = false)
        {
            lock (_loadedItemsLock)
            {
                _loadedItems = null;
            }
            SetCount(0, dispatch);
            OnCollectionChanged(NotifyCollectionChangedAction.Reset, dispatch);
        }



        


        #region [ IList<T> ]
        #region [ Ilist impl ] 
        /// <summary>
        /// Only the explicit getter works, and the setter throws. A negative index passes the bound
        /// check and reaches List indexing, which throws ArgumentOutOfRangeException.
        /// </summary>
        ItemViewModel IList<ItemViewModel>.this[int index]
        {
            get
            {
                ItemViewModel item = null;
                // An index at or past the loaded count, or any index while nothing is loaded,
                // gives null instead of throwing.
                lock (_loadedItemsLock)
                {
                    if (_loadedItems != null && index < _loadedItems.Count)
                    {
                        item = _loadedItems[index];
                    }
                }
                return item;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// This member and every member down to SyncRoot throw NotImplementedException, so AddData
        /// and ClearData are the only ways to change the contents.
        /// </summary>
        public void Add(ItemViewModel value)
        {
            throw new NotImplementedException();
        }

        int IList<ItemViewModel>.IndexOf(ItemViewModel item)
        {
            throw new NotImplementedException();
        }

        public void Clear()
        {
            throw new NotImplementedException();
        }

        public bool Contains(ItemViewModel value)
        {
            throw new NotImplementedException();
        }


        public void Insert(int index, ItemViewModel value)
        {
            throw new NotImplementedException();
        }

        public bool IsFixedSize
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsReadOnly
        {
            get { throw new NotImplementedException(); }
        }

        public bool Remove(ItemViewModel value)
        {
            throw new NotImplementedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotImplementedException();
        }

        public void CopyTo(ItemViewModel[] array, int index)
        {
            throw new NotImplementedException();
        }

        public bool IsSynchronized
        {
            get { throw new NotImplementedException(); }
        }

        public object SyncRoot
        {
            get { throw new NotImplementedException(); }
        }
        #endregion

        /// <summary>
        /// The copy is taken inside the lock, so it never reflects an AddData that is only partly
        /// done.
        /// </summary>
        public IEnumerator<ItemViewModel> GetEnumerator()
        {
            // Before the first add or after a clear this yields an empty sequence. Otherwise it
            // walks a copy, so later adds do not disturb it.
            lock (_loadedItemsLock)
            {
                return _loadedItems == null ? new List<ItemViewModel>().GetEnumerator() : new List<ItemViewModel>(_loadedItems).GetEnumerator();
            }
        }
        #endregion

        /// <summary>
        /// Non-generic path used by bindings; returns the same snapshot enumerator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
