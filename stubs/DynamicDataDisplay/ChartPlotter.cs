// Stand-in for DynamicDataDisplay's ChartPlotter: a panel whose children fill it. Every line
// graph is drawn scaled to the bounds of all the plotted data, and Transform maps between the
// panel's pixels and those bounds.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class ChartPlotter : Grid
    {
        public ChartPlotter()
        {
            Background = Brushes.Black;
            ClipToBounds = true;
            Viewport = new Viewport2D(this);
        }

        public Viewport2D Viewport { get; }

        /// <summary>
        /// Only stored here, since this stub draws no legend; DynamicDataDisplay's ChartPlotter
        /// uses it to show or hide its legend.
        /// </summary>
        public bool NewLegendVisible { get; set; }

        public Visibility LegendVisibility { get; set; }

        public CoordinateTransform Transform
        {
            // Always maps the bounds of all the plotted data, whereas DynamicDataDisplay maps the
            // viewport's visible rectangle, which can be zoomed or panned.
            get { return new CoordinateTransform(DataBounds(), new Rect(RenderSize)); }
        }

        public LineGraph AddLineGraph(ObservableDataSource<Point> pointSource, Color color, double thickness, string description)
        {
            LineGraph graph = new LineGraph
            {
                Stroke = new SolidColorBrush(color),
                StrokeThickness = thickness,
                Description = description,
                DataSource = pointSource
            };
            Children.Add(graph);
            return graph;
        }

        internal Rect DataBounds()
        {
            Rect bounds = Rect.Empty;
            foreach (UIElement child in Children)
            {
                LineGraph graph = child as LineGraph;
                if (graph == null || graph.DataSource == null)
                    continue;
                foreach (Point point in graph.DataSource.Collection)
                    bounds.Union(point);
            }
            if (bounds.IsEmpty)
                return new Rect(0, 0, 1, 1);
            if (bounds.Width == 0)
                bounds = new Rect(bounds.X - 0.5, bounds.Y, 1, bounds.Height);
            if (bounds.Height == 0)
                bounds = new Rect(bounds.X, bounds.Y - 0.5, bounds.Width, 1);
            return bounds;
        }

        internal void Redraw()
        {
            foreach (UIElement child in Children)
                child.InvalidateVisual();
        }
    }

    public class Viewport2D
    {
        private readonly ChartPlotter plotter;

        internal Viewport2D(ChartPlotter plotter)
        {
            this.plotter = plotter;
        }

        /// <summary>
        /// The stand-in always shows all of the data, so fitting only redraws.
        /// </summary>
        public void FitToView()
        {
            plotter.Redraw();
        }
    }
}
