// Stand-in for the chart library: a data source of a line graph, a collection of items mapped to points.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Research.DynamicDataDisplayM10.DataSources
{
    /// <summary>
    /// What a line graph draws: the points of its source, and a signal when they change.
    /// </summary>
    public interface IPointDataSource
    {
        IEnumerable<Point> GetPoints();

        event EventHandler DataChanged;
    }

    /// <summary>
    /// Items of type T, drawn once both mappings are set.
    /// </summary>
    public class ObservableDataSource<T> : IPointDataSource
    {
        private Func<T, double> xMapping;
        private Func<T, double> yMapping;
        private readonly ObservableCollection<T> collection = new ObservableCollection<T>();

        public ObservableDataSource()
        {
            collection.CollectionChanged += (sender, e) => OnDataChanged();
        }

        public event EventHandler DataChanged;

        public ObservableCollection<T> Collection
        {
            get { return collection; }
        }

        public void SetXMapping(Func<T, double> mapping)
        {
            xMapping = mapping;
            OnDataChanged();
        }

        public void SetYMapping(Func<T, double> mapping)
        {
            yMapping = mapping;
            OnDataChanged();
        }

        /// <summary>
        /// Adds the item on the dispatcher's thread, so a graph bound to the collection is
        /// updated on its own thread.
        /// </summary>
        public void AppendAsync(Dispatcher dispatcher, T item)
        {
            dispatcher.BeginInvoke(new Action(() => collection.Add(item)));
        }

        public IEnumerable<Point> GetPoints()
        {
            if (xMapping == null || yMapping == null)
            {
                yield break;
            }
            foreach (T item in collection)
            {
                yield return new Point(xMapping(item), yMapping(item));
            }
        }

        private void OnDataChanged()
        {
            EventHandler handler = DataChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
