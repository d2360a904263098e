// Stand-in for the chart library: a plain chart control that draws line graphs, labels its axes
// and takes keys for panning, zooming, fitting and copying.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Research.DynamicDataDisplayM10.Charts;
using Microsoft.Research.DynamicDataDisplayM10.DataSources;

namespace Microsoft.Research.DynamicDataDisplayM10
{
    /// <summary>
    /// A chart: line graphs of data sources in the visible rectangle of its Viewport, with the
    /// labels of its two axes. It draws no legend.
    /// </summary>
    public class ChartPlotter : FrameworkElement
    {
        private const double LeftMargin = 60;
        private const double RightMargin = 10;
        private const double TopMargin = 10;
        private const double BottomMargin = 25;

        private readonly List<LineGraph> graphs = new List<LineGraph>();
        private readonly Viewport2D viewport;
        private readonly ChartKeyboardNavigation keyboardNavigation;
        private readonly AxisBase defaultAxis = new NumericAxis();
        private AxisBase mainHorizontalAxis;
        private AxisBase mainVerticalAxis;

        public ChartPlotter()
        {
            viewport = new Viewport2D(this);
            keyboardNavigation = new ChartKeyboardNavigation(this);
            Focusable = true;
            ClipToBounds = true;
        }

        public Viewport2D Viewport
        {
            get { return viewport; }
        }

        public ChartKeyboardNavigation KeyboardNavigation
        {
            get { return keyboardNavigation; }
        }

        public AxisBase MainHorizontalAxis
        {
            get { return mainHorizontalAxis; }
            set { mainHorizontalAxis = value; InvalidateVisual(); }
        }

        public AxisBase MainVerticalAxis
        {
            get { return mainVerticalAxis; }
            set { mainVerticalAxis = value; InvalidateVisual(); }
        }

        /// <summary>
        /// In this stub the property is only stored and changes nothing, since this plotter draws
        /// no legend. The library's plotter draws a legend that this property shows or hides.
        /// </summary>
        public bool LegendVisible { get; set; }

        public void AddLineGraph(IPointDataSource dataSource, Color color, double thickness)
        {
            graphs.Add(new LineGraph(dataSource, color, thickness));
            dataSource.DataChanged += (sender, e) => OnDataChanged();
            OnDataChanged();
        }

        public void FitToView()
        {
            viewport.FitToView();
        }

        internal IEnumerable<Point> AllPoints()
        {
            return graphs.SelectMany(graph => graph.DataSource.GetPoints());
        }

        /// <summary>
        /// The chart as it is drawn now.
        /// </summary>
        internal BitmapSource Image()
        {
            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                Math.Max(1, (int)Math.Ceiling(ActualWidth)), Math.Max(1, (int)Math.Ceiling(ActualHeight)), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            return bitmap;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled)
            {
                e.Handled = keyboardNavigation.HandleKey(e.Key);
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, ActualWidth, ActualHeight));
            Rect area = new Rect(LeftMargin, TopMargin,
                Math.Max(0, ActualWidth - LeftMargin - RightMargin), Math.Max(0, ActualHeight - TopMargin - BottomMargin));
            dc.DrawRectangle(null, new Pen(Brushes.Gray, 1), area);
            Rect visible = viewport.Visible;
            if (visible.IsEmpty || area.Width == 0 || area.Height == 0)
            {
                return;
            }

            Pen tickPen = new Pen(Brushes.LightGray, 1);
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            AxisBase horizontal = mainHorizontalAxis ?? defaultAxis;
            foreach (double x in horizontal.Ticks(visible.Left, visible.Right))
            {
                double screenX = ToScreen(new Point(x, visible.Y), visible, area).X;
                dc.DrawLine(tickPen, new Point(screenX, area.Top), new Point(screenX, area.Bottom));
                FormattedText text = Text(horizontal.Label(x), pixelsPerDip);
                dc.DrawText(text, new Point(screenX - text.Width / 2, area.Bottom + 4));
            }
            AxisBase vertical = mainVerticalAxis ?? defaultAxis;
            foreach (double y in vertical.Ticks(visible.Top, visible.Bottom))
            {
                double screenY = ToScreen(new Point(visible.X, y), visible, area).Y;
                dc.DrawLine(tickPen, new Point(area.Left, screenY), new Point(area.Right, screenY));
                FormattedText text = Text(vertical.Label(y), pixelsPerDip);
                dc.DrawText(text, new Point(area.Left - text.Width - 4, screenY - text.Height / 2));
            }

            dc.PushClip(new RectangleGeometry(area));
            foreach (LineGraph graph in graphs)
            {
                StreamGeometry line = new StreamGeometry();
                using (StreamGeometryContext context = line.Open())
                {
                    bool first = true;
                    foreach (Point point in graph.DataSource.GetPoints())
                    {
                        Point screen = ToScreen(point, visible, area);
                        if (first)
                        {
                            context.BeginFigure(screen, false, false);
                            first = false;
                        }
                        else
                        {
                            context.LineTo(screen, true, false);
                        }
                    }
                }
                line.Freeze();
                dc.DrawGeometry(null, new Pen(new SolidColorBrush(graph.Color), graph.Thickness), line);
            }
            dc.Pop();
        }

        /// <summary>
        /// Where a point of the visible data rectangle stands in the drawing area.
        /// </summary>
        private static Point ToScreen(Point point, Rect visible, Rect area)
        {
            return new Point(
                area.Left + (point.X - visible.X) / visible.Width * area.Width,
                area.Bottom - (point.Y - visible.Y) / visible.Height * area.Height);
        }

        private FormattedText Text(string text, double pixelsPerDip)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 11, Brushes.Black, pixelsPerDip);
        }

        private void OnDataChanged()
        {
            viewport.DataChanged();
            InvalidateVisual();
        }

        private class LineGraph
        {
            public LineGraph(IPointDataSource dataSource, Color color, double thickness)
            {
                DataSource = dataSource;
                Color = color;
                Thickness = thickness;
            }

            public IPointDataSource DataSource { get; private set; }

            public Color Color { get; private set; }

            public double Thickness { get; private set; }
        }
    }

    /// <summary>
    /// A chart of values over time: its horizontal axis is a time axis unless another is set.
    /// </summary>
    public class TimeChartPlotter : ChartPlotter
    {
        public TimeChartPlotter()
        {
            MainHorizontalAxis = new HorizontalDateTimeAxis();
        }
    }

    /// <summary>
    /// The keys of a focused plotter: arrows pan, + and - zoom, Home fits, F11 copies the chart to
    /// the clipboard; and saving the chart as a PNG file.
    /// </summary>
    public class ChartKeyboardNavigation
    {
        private const double PanStep = 0.1;
        private const double ZoomStep = 0.8;

        private readonly ChartPlotter plotter;

        internal ChartKeyboardNavigation(ChartPlotter plotter)
        {
            this.plotter = plotter;
        }

        /// <summary>
        /// Asks for a file name and saves the chart there as a PNG image.
        /// </summary>
        public void ZapiszWykres()
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "PNG (*.png)|*.png";
            dialog.DefaultExt = ".png";
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(plotter.Image()));
            using (System.IO.FileStream file = System.IO.File.Create(dialog.FileName))
            {
                encoder.Save(file);
            }
        }

        internal bool HandleKey(Key key)
        {
            Rect visible = plotter.Viewport.Visible;
            switch (key)
            {
                case Key.Home:
                    plotter.Viewport.FitToView();
                    return true;
                case Key.F11:
                    Clipboard.SetImage(plotter.Image());
                    return true;
            }
            if (visible.IsEmpty)
            {
                return false;
            }
            switch (key)
            {
                case Key.Left:
                    visible.X -= visible.Width * PanStep;
                    break;
                case Key.Right:
                    visible.X += visible.Width * PanStep;
                    break;
                case Key.Up:
                    visible.Y += visible.Height * PanStep;
                    break;
                case Key.Down:
                    visible.Y -= visible.Height * PanStep;
                    break;
                case Key.Add:
                case Key.OemPlus:
                    visible = Zoom(visible, ZoomStep);
                    break;
                case Key.Subtract:
                case Key.OemMinus:
                    visible = Zoom(visible, 1 / ZoomStep);
                    break;
                default:
                    return false;
            }
            plotter.Viewport.Change(visible, true);
            return true;
        }

        private static Rect Zoom(Rect visible, double factor)
        {
            Point center = new Point(visible.X + visible.Width / 2, visible.Y + visible.Height / 2);
            double width = visible.Width * factor;
            double height = visible.Height * factor;
            return new Rect(center.X - width / 2, center.Y - height / 2, width, height);
        }
    }
}
