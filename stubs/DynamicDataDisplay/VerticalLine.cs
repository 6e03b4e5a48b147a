// Stand-in for DynamicDataDisplay's VerticalLine: a cursor line at the data X in Value.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class VerticalLine : FrameworkElement
    {
        private double value;

        public double Value
        {
            get { return value; }
            set
            {
                this.value = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            ChartPlotter plotter = Parent as ChartPlotter;
            if (plotter == null)
                return;
            double x = new Point(value, 0).DataToScreen(plotter.Transform).X;
            // The pen is fixed at gray, one pixel, whereas DynamicDataDisplay's VerticalLine takes
            // its stroke from properties.
            drawingContext.DrawLine(new Pen(Brushes.Gray, 1), new Point(x, 0), new Point(x, RenderSize.Height));
        }
    }
}
