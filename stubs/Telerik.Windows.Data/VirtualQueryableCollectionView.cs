// Stands in for the commercial Telerik.Windows.Data assembly, which no registry here serves: only the
// members that WpfApplication7's ViewModel calls, loading for real from the source it is given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Telerik.Windows.Data
{
    /// <summary>
    /// A view of VirtualItemCount items that loads them from its source on demand, LoadSize at a time.
    /// </summary>
    public class VirtualQueryableCollectionView
    {
        readonly IEnumerable source;
        readonly Dictionary<int, object> loaded = new Dictionary<int, object>();
        readonly HashSet<int> loading = new HashSet<int>();
        int loadSize, generation;

        public VirtualQueryableCollectionView(IEnumerable source)
        {
            this.source = source;
        }

        public event EventHandler<VirtualQueryableCollectionViewItemsLoadedEventArgs> ItemsLoaded;

        public int VirtualItemCount { get; set; }

        /// <summary>
        /// How many items one load reads. Another value forgets the items loaded so far and drops the
        /// loads still under way.
        /// </summary>
        public int LoadSize
        {
            get
            {
                return loadSize;
            }
            set
            {
                if (loadSize != value)
                {
                    loadSize = value;
                    loaded.Clear();
                    loading.Clear();
                    generation++;
                }
            }
        }

        /// <summary>
        /// The item at index once it is loaded; before that null, and a load of LoadSize items from index
        /// is started unless one already covers it. The load finishes later, through the current
        /// SynchronizationContext, and raises ItemsLoaded.
        /// </summary>
        public object this[int index]
        {
            get
            {
                if (index < 0 || index >= VirtualItemCount)
                    return null;

                object item;
                if (loaded.TryGetValue(index, out item))
                    return item;

                if (!loading.Contains(index))
                    Load(index, Math.Min(LoadSize, VirtualItemCount - index));

                return null;
            }
        }

        void Load(int startIndex, int count)
        {
            var range = Enumerable.Range(startIndex, count).ToList();
            var started = generation;
            loading.UnionWith(range);

            (SynchronizationContext.Current ?? new SynchronizationContext()).Post(_ =>
            {
                if (started != generation)
                    return;

                var items = source.Cast<object>().Skip(startIndex).Take(count).ToList();
                loading.ExceptWith(range);
                for (int i = 0; i < items.Count; i++)
                    loaded[startIndex + i] = items[i];

                if (ItemsLoaded != null)
                    ItemsLoaded(this, new VirtualQueryableCollectionViewItemsLoadedEventArgs(items, startIndex));
            }, null);
        }
    }

    public class VirtualQueryableCollectionViewItemsLoadedEventArgs : EventArgs
    {
        public VirtualQueryableCollectionViewItemsLoadedEventArgs(IEnumerable items, int startIndex)
        {
            Items = items;
            StartIndex = startIndex;
        }

        public IEnumerable Items { get; private set; }

        /// <summary>
        /// The index of the first of Items.
        /// </summary>
        public int StartIndex { get; private set; }
    }
}
