// Stand-in for DynamicDataDisplay's ObservableDataSource: an observable collection of points.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public class ObservableDataSource<T>
    {
        public ObservableCollection<T> Collection { get; } = new ObservableCollection<T>();

        /// <summary>
        /// Each item raises its own CollectionChanged here, so a bound LineGraph redraws once per
        /// point.
        /// </summary>
        public void AppendMany(IEnumerable<T> data)
        {
            foreach (T item in data)
                Collection.Add(item);
        }
    }
}
