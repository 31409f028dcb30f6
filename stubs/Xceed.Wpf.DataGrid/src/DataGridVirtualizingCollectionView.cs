// Stand-in for the outside Xceed WPF DataGrid library: a virtualizing collection view that asks its
// owner for the item count and for pages of items through the QueryItemCount/QueryItems events.
namespace Xceed.Wpf.DataGrid
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows.Threading;

    /// <summary>
    /// How the automatic column filters combine.
    /// </summary>
    public enum AutoFilterMode
    {
        None,
        And,
        Or
    }

    /// <summary>
    /// A read-only list whose items are fetched a page at a time through <see cref="QueryItems"/>;
    /// an item that is not fetched yet reads as null and is announced by a Replace once it arrives.
    /// </summary>
    public class DataGridVirtualizingCollectionView : IList, INotifyCollectionChanged, INotifyPropertyChanged
    {
        #region Fields

        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private readonly Dictionary<int, object[]> pages = new Dictionary<int, object[]>();
        private readonly LinkedList<int> pageOrder = new LinkedList<int>();
        private readonly HashSet<int> pendingPages = new HashSet<int>();
        private int? count;
        private int generation;
        private bool answeringInline;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty view; it refreshes itself when its sort descriptions change.
        /// </summary>
        public DataGridVirtualizingCollectionView()
        {
            this.PageSize = 200;
            this.MaxRealizedItemCount = 1000;
            this.ItemProperties = new DataGridItemPropertyCollection();
            this.SortDescriptions = new SortDescriptionCollection();
            ((INotifyCollectionChanged)this.SortDescriptions).CollectionChanged += (s, e) => this.Refresh();
        }

        #endregion

        #region Events

        /// <summary>Raised to fetch a page of items.</summary>
        public event EventHandler<QueryItemsEventArgs> QueryItems;

        /// <summary>Raised to learn how many items there are.</summary>
        public event EventHandler<QueryItemCountEventArgs> QueryItemCount;

        /// <summary>Raised when items arrive or the view is refreshed.</summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>Raised when Count changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>Number of items fetched per query.</summary>
        public int PageSize { get; set; }

        /// <summary>Number of items kept in memory before the least recently used pages are dropped.</summary>
        public int MaxRealizedItemCount { get; set; }

        /// <summary>How the automatic column filters combine.</summary>
        public AutoFilterMode AutoFilterMode { get; set; }

        /// <summary>Descriptions of the item fields.</summary>
        public DataGridItemPropertyCollection ItemProperties { get; private set; }

        /// <summary>The sort order handed to each query; a change refreshes the view.</summary>
        public SortDescriptionCollection SortDescriptions { get; private set; }

        /// <summary>
        /// Number of items, asked through QueryItemCount the first time after a refresh.
        /// </summary>
        public int Count
        {
            get
            {
                if (this.count == null)
                {
                    var args = new QueryItemCountEventArgs(this);
                    var handler = this.QueryItemCount;
                    if (handler != null)
                    {
                        handler(this, args);
                    }

                    this.count = Math.Max(0, args.Count);
                }

                return this.count.Value;
            }
        }

        /// <summary>
        /// The item at <paramref name="index"/>, or null while its page is being fetched.
        /// </summary>
        public object this[int index]
        {
            get
            {
                if (index < 0 || index >= this.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                int pageSize = Math.Max(1, this.PageSize);
                int page = index / pageSize;
                object[] items;
                if (!this.pages.TryGetValue(page, out items))
                {
                    this.RequestPage(page, pageSize);
                    if (!this.pages.TryGetValue(page, out items))
                    {
                        return null;
                    }
                }

                this.pageOrder.Remove(page);
                this.pageOrder.AddLast(page);
                int offset = index - (page * pageSize);
                return offset < items.Length ? items[offset] : null;
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        bool IList.IsReadOnly
        {
            get { return true; }
        }

        bool IList.IsFixedSize
        {
            get { return true; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Drops every fetched item and the count, so both are asked again.
        /// </summary>
        public void Refresh()
        {
            if (!this.dispatcher.CheckAccess())
            {
                this.dispatcher.BeginInvoke(new Action(this.Refresh));
                return;
            }

            this.generation++;
            this.pages.Clear();
            this.pageOrder.Clear();
            this.pendingPages.Clear();
            this.count = null;
            this.RaisePropertyChanged("Count");
            this.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Position of a fetched item, or -1.
        /// </summary>
        public int IndexOf(object value)
        {
            int pageSize = Math.Max(1, this.PageSize);
            foreach (KeyValuePair<int, object[]> page in this.pages)
            {
                int offset = Array.IndexOf(page.Value, value);
                if (offset >= 0)
                {
                    return (page.Key * pageSize) + offset;
                }
            }

            return -1;
        }

        /// <summary>
        /// Whether the item is among the fetched ones.
        /// </summary>
        public bool Contains(object value)
        {
            return this.IndexOf(value) >= 0;
        }

        /// <summary>
        /// Enumerates every position, fetching pages as they are reached.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < this.Count; i++)
            {
                yield return this[i];
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            for (int i = 0; i < this.Count; i++)
            {
                array.SetValue(this[i], index + i);
            }
        }

        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        void IList.Clear()
        {
            throw new NotSupportedException();
        }

        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        void IList.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Stores a page answered through <see cref="AsyncQueryInfo.EndQuery"/>; answers from other
        /// threads are carried to the view's thread, answers from before a refresh are dropped.
        /// </summary>
        internal void EndQuery(AsyncQueryInfo info, object[] items)
        {
            if (!this.dispatcher.CheckAccess())
            {
                this.dispatcher.BeginInvoke(new Action(() => this.EndQuery(info, items)));
                return;
            }

            if (info.Generation != this.generation)
            {
                return;
            }

            this.pendingPages.Remove(info.Page);
            this.pages[info.Page] = items ?? new object[0];
            this.pageOrder.Remove(info.Page);
            this.pageOrder.AddLast(info.Page);

            int maxPages = Math.Max(1, this.MaxRealizedItemCount / Math.Max(1, this.PageSize));
            while (this.pageOrder.Count > maxPages)
            {
                this.pages.Remove(this.pageOrder.First.Value);
                this.pageOrder.RemoveFirst();
            }

            if (this.answeringInline)
            {
                // Answered while the indexer asked: the indexer hands the item back itself.
                return;
            }

            int generationAtAnswer = this.generation;
            this.dispatcher.BeginInvoke(new Action(() =>
            {
                if (generationAtAnswer != this.generation)
                {
                    return;
                }

                for (int i = 0; i < items.Length && info.StartIndex + i < this.Count; i++)
                {
                    this.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Replace, items[i], null, info.StartIndex + i));
                }
            }));
        }

        #endregion

        #region Private Methods

        private void RequestPage(int page, int pageSize)
        {
            var handler = this.QueryItems;
            if (handler == null || !this.pendingPages.Add(page))
            {
                return;
            }

            int start = page * pageSize;
            var info = new AsyncQueryInfo(this, this.generation, page, start, Math.Min(pageSize, this.Count - start));
            this.answeringInline = true;
            try
            {
                handler(this, new QueryItemsEventArgs(this, info));
            }
            finally
            {
                this.answeringInline = false;
            }
        }

        private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            var handler = this.CollectionChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void RaisePropertyChanged(string name)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
