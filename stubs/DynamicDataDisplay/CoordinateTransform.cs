// Stand-in for DynamicDataDisplay's coordinate transform: the data rectangle shown and the screen
// rectangle it is shown in, with Y growing upwards in data and downwards on screen.
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class CoordinateTransform
    {
        public CoordinateTransform(Rect dataRect, Rect screenRect)
        {
            DataRect = dataRect;
            ScreenRect = screenRect;
        }

        public Rect DataRect { get; }

        public Rect ScreenRect { get; }
    }

    public static class CoordinateTransformExtensions
    {
        public static Point ScreenToData(this Point screenPoint, CoordinateTransform transform)
        {
            Rect data = transform.DataRect;
            Rect screen = transform.ScreenRect;
            if (screen.Width == 0 || screen.Height == 0)
                return new Point(data.X, data.Y);
            return new Point(
                data.X + (screenPoint.X - screen.X) / screen.Width * data.Width,
                data.Y + (screen.Bottom - screenPoint.Y) / screen.Height * data.Height);
        }

        public static Point DataToScreen(this Point dataPoint, CoordinateTransform transform)
        {
            Rect data = transform.DataRect;
            Rect screen = transform.ScreenRect;
            return new Point(
                screen.X + (dataPoint.X - data.X) / data.Width * screen.Width,
                screen.Bottom - (dataPoint.Y - data.Y) / data.Height * screen.Height);
        }
    }
}
