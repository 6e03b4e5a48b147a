// Stand-in for DynamicDataDisplay's LineGraph: draws its data source as a polyline in the
// plotter's transform and redraws the plotter when the data changes.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class LineGraph : FrameworkElement
    {
        private ObservableDataSource<Point> dataSource;

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        /// <summary>
        /// Only stored, since this stub has no legend in which DynamicDataDisplay would show it.
        /// </summary>
        public string Description { get; set; }

        public ObservableDataSource<Point> DataSource
        {
            get { return dataSource; }
            set
            {
                if (dataSource != null)
                    dataSource.Collection.CollectionChanged -= OnDataChanged;
                dataSource = value;
                if (dataSource != null)
                    dataSource.Collection.CollectionChanged += OnDataChanged;
            }
        }

        private void OnDataChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ChartPlotter plotter = Parent as ChartPlotter;
            if (plotter != null)
                plotter.Redraw();
            else
                InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            ChartPlotter plotter = Parent as ChartPlotter;
            if (plotter == null || dataSource == null || dataSource.Collection.Count < 2 || Stroke == null)
                return;
            CoordinateTransform transform = plotter.Transform;
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(dataSource.Collection[0].DataToScreen(transform), false, false);
                for (int i = 1; i < dataSource.Collection.Count; i++)
                    context.LineTo(dataSource.Collection[i].DataToScreen(transform), true, false);
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, new Pen(Stroke, StrokeThickness), geometry);
        }
    }
}
