// Stand-in for the chart library: the visible rectangle of a plotter, in data coordinates.
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Research.DynamicDataDisplayM10.ViewportRestrictions;

namespace Microsoft.Research.DynamicDataDisplayM10
{
    /// <summary>
    /// The part of the data a plotter shows. Every change goes through the restrictions, in
    /// order; a change of the horizontal range is announced by zmienOsY.
    /// </summary>
    public class Viewport2D
    {
        /// <summary>
        /// The width a following view starts with when it has none yet: five minutes on a time
        /// axis.
        /// </summary>
        private const double StartWidth = 300;

        private readonly ChartPlotter plotter;
        private readonly List<ViewportRestrictionBase> restrictions = new List<ViewportRestrictionBase>();
        private Rect visible = Rect.Empty;

        internal Viewport2D(ChartPlotter plotter)
        {
            this.plotter = plotter;
        }

        /// <summary>
        /// Raised with the start and the width of the horizontal range whenever the view itself
        /// changes it; not when it is set by UstawOsY.
        /// </summary>
        public event Action<double, double> zmienOsY;

        public List<ViewportRestrictionBase> Restrictions
        {
            get { return restrictions; }
        }

        /// <summary>
        /// When true, the view keeps its width and follows the newest point.
        /// </summary>
        public bool UzyjWidoczneSekundy { get; set; }

        internal Rect Visible
        {
            get { return visible; }
        }

        /// <summary>
        /// Shows the horizontal range another view announced, keeping this view's vertical range.
        /// </summary>
        public void UstawOsY(double start, double width)
        {
            double y = visible.IsEmpty ? 0 : visible.Y;
            double height = visible.IsEmpty ? 1 : visible.Height;
            Change(new Rect(start, y, width, height), false);
        }

        /// <summary>
        /// Shows all the data of the plotter's graphs.
        /// </summary>
        public void FitToView()
        {
            Rect bounds = DataBounds();
            if (!bounds.IsEmpty)
            {
                Change(bounds, true);
            }
        }

        internal void Change(Rect wanted, bool announce)
        {
            if (wanted.IsEmpty || wanted.Width <= 0 || wanted.Height <= 0)
            {
                return;
            }
            Rect old = visible.IsEmpty ? wanted : visible;
            foreach (ViewportRestrictionBase restriction in restrictions)
            {
                wanted = restriction.Apply(old, wanted, this);
            }
            if (wanted == visible)
            {
                return;
            }
            bool horizontalChanged = visible.IsEmpty || wanted.X != visible.X || wanted.Width != visible.Width;
            visible = wanted;
            plotter.InvalidateVisual();
            Action<double, double> handler = zmienOsY;
            if (announce && horizontalChanged && handler != null)
            {
                handler(visible.X, visible.Width);
            }
        }

        /// <summary>
        /// Called when a graph's data change: a following view moves to the newest point and
        /// shows the data's vertical range.
        /// </summary>
        internal void DataChanged()
        {
            if (!UzyjWidoczneSekundy)
            {
                return;
            }
            Rect bounds = DataBounds();
            if (bounds.IsEmpty)
            {
                return;
            }
            double width = visible.IsEmpty ? Math.Max(bounds.Width, StartWidth) : visible.Width;
            Change(new Rect(bounds.Right - width, bounds.Y, width, bounds.Height), true);
        }

        /// <summary>
        /// The rectangle of all points; a single value gets a width or height of one.
        /// </summary>
        private Rect DataBounds()
        {
            Rect bounds = Rect.Empty;
            foreach (Point point in plotter.AllPoints())
            {
                bounds.Union(point);
            }
            if (bounds.IsEmpty)
            {
                return bounds;
            }
            if (bounds.Width == 0)
            {
                bounds = new Rect(bounds.X - 0.5, bounds.Y, 1, bounds.Height);
            }
            if (bounds.Height == 0)
            {
                bounds = new Rect(bounds.X, bounds.Y - 0.5, bounds.Width, 1);
            }
            return bounds;
        }
    }
}
