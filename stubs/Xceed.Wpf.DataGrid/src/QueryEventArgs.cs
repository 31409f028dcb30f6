// Stand-in for the outside Xceed WPF DataGrid library: the query event arguments of the virtualizing view.
namespace Xceed.Wpf.DataGrid
{
    using System;

    /// <summary>
    /// One page request of a virtualizing collection view, answered with <see cref="EndQuery"/>.
    /// </summary>
    public class AsyncQueryInfo
    {
        private readonly DataGridVirtualizingCollectionView view;

        internal AsyncQueryInfo(DataGridVirtualizingCollectionView view, int generation, int page, int startIndex, int requestedItemCount)
        {
            this.view = view;
            this.Generation = generation;
            this.Page = page;
            this.StartIndex = startIndex;
            this.RequestedItemCount = requestedItemCount;
        }

        /// <summary>Index of the first requested item.</summary>
        public int StartIndex { get; private set; }

        /// <summary>Number of requested items.</summary>
        public int RequestedItemCount { get; private set; }

        /// <summary>State the answering code keeps with the request.</summary>
        public object AsyncState { get; set; }

        /// <summary>The error that stopped the query; the page is not asked again until a refresh.</summary>
        public Exception Error { get; set; }

        internal int Generation { get; private set; }

        internal int Page { get; private set; }

        /// <summary>
        /// Answers the request with the fetched items (from any thread).
        /// </summary>
        public void EndQuery(object[] items)
        {
            this.view.EndQuery(this, items);
        }
    }

    /// <summary>
    /// Arguments of <see cref="DataGridVirtualizingCollectionView.QueryItems"/>.
    /// </summary>
    public class QueryItemsEventArgs : EventArgs
    {
        internal QueryItemsEventArgs(DataGridVirtualizingCollectionView collectionView, AsyncQueryInfo asyncQueryInfo)
        {
            this.CollectionView = collectionView;
            this.AsyncQueryInfo = asyncQueryInfo;
        }

        /// <summary>The view that asks (its sort descriptions order the query).</summary>
        public DataGridVirtualizingCollectionView CollectionView { get; private set; }

        /// <summary>The request to answer.</summary>
        public AsyncQueryInfo AsyncQueryInfo { get; private set; }
    }

    /// <summary>
    /// Arguments of <see cref="DataGridVirtualizingCollectionView.QueryItemCount"/>.
    /// </summary>
    public class QueryItemCountEventArgs : EventArgs
    {
        internal QueryItemCountEventArgs(DataGridVirtualizingCollectionView collectionView)
        {
            this.CollectionView = collectionView;
        }

        /// <summary>The view that asks.</summary>
        public DataGridVirtualizingCollectionView CollectionView { get; private set; }

        /// <summary>The number of items, set by the handler.</summary>
        public int Count { get; set; }
    }
}
