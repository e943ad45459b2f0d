/*
 * Wraps HashSet<T> so that each change raises a Reset collection notification followed by a
 * "Count" property notification, which lets bound views refresh. Add, Remove and Clear notify only
 * when the set actually changed. ExceptWith and IntersectWith detect a change by comparing the
 * count before and after. SuspendNotifications silences both events through the shared Suppression
 * object, and ResumeNotifications then raises one reset to cover every change made in between.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Collections.Specialized;

namespace ElvaVio.Common
{
    [Serializable]
    public sealed class ObservableHashSet<T> : HashSet<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// The event is private and exposed only through the explicit interface implementation, so
        /// subscribers must go through INotifyPropertyChanged.
        /// </summary>
        private event PropertyChangedEventHandler PropertyChanged;

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                this.PropertyChanged += value;
            }

            remove
            {
                this.PropertyChanged -= value;
            }
        }

        private readonly Suppression notificationSupression = new Suppression();

        public ObservableHashSet()
        {
        }

        public ObservableHashSet(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public ObservableHashSet(IEqualityComparer<T> comparer)
            : base(comparer)
        {
        }

        public ObservableHashSet(IEnumerable<T> collection, IEqualityComparer<T> comparer)
            : base(collection, comparer)
        {
        }

        private ObservableHashSet(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// These methods hide the HashSet members instead of overriding them, so calls made through
        /// a HashSet&lt;T&gt; reference run the base method and raise no notification.
        /// </summary>
        public bool Add(T item)
        {
            var added = base.Add(item);

            if (added)
            {
                this.NotifyCollectionChanged();

                return true;
            }

            return false;
        }

        public void Clear()
        {
            if (this.Count > 0)
            {
                base.Clear();

                this.NotifyCollectionChanged();
            }
        }

        public void ExceptWith(IEnumerable<T> other)
        {
            if (other != null)
            {
                // Comparing counts works because ExceptWith can only remove items; IntersectWith
                // below relies on the same rule.
                var originalCount = this.Count;

                base.ExceptWith(other);

                if (this.Count != originalCount)
                {
                    this.NotifyCollectionChanged();
                }
            }
        }

        public void IntersectWith(IEnumerable<T> other)
        {
            if (other != null)
            {
                var originalCount = this.Count;

                base.IntersectWith(other);

                if (this.Count != originalCount)
                {
                    this.NotifyCollectionChanged();
                }
            }
        }

        public bool Remove(T item)
        {
            var removed = base.Remove(item);

            if (removed)
            {
                this.NotifyCollectionChanged();

                return true;
            }

            return false;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public void SuspendNotifications()
        {
            this.notificationSupression.Suppress();
        }

        public void ResumeNotifications()
        {
            // The reset and Count notifications raised next reach handlers only if IsSuppressed
            // reports false after Resume. Otherwise, changes made while suspended go unreported
            // until a later notification.
            this.notificationSupression.Resume();

            this.NotifyCollectionChanged();
        }

        private void NotifyCollectionChanged()
        {
            // A Reset carries no item details, so handlers must re-read the whole set instead of
            // applying a delta.
            this.OnCollectionReset();

            this.OnPropertyChanged("Count");
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the check and the call cannot leave a null delegate.
            if (!this.notificationSupression.IsSuppressed)
            {
                var eventHandler = this.CollectionChanged;

                if (eventHandler != null)
                {
                    eventHandler(this, e);
                }
            }
        }

        private void OnCollectionReset()
        {
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!this.notificationSupression.IsSuppressed)
            {
                var eventHandler = this.PropertyChanged;

                if (eventHandler != null)
                {
                    eventHandler(this, e);
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
