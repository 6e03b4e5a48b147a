// Stand-in for DynamicDataDisplay's CursorCoordinateGraph: Position is where the mouse is over
// the plotter that holds it.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Research.DynamicDataDisplay.Navigation
{
    public class CursorCoordinateGraph : FrameworkElement
    {
        public Point Position
        {
            get
            {
                IInputElement plotter = Parent as IInputElement;
                return plotter == null ? new Point() : Mouse.GetPosition(plotter);
            }
        }
    }
}
