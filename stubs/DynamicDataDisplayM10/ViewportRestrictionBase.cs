// Stand-in for the chart library: the base of the restrictions that Viewport2D applies to every change of the view.
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplayM10.ViewportRestrictions
{
    /// <summary>
    /// A rule for the visible rectangle: gets the old and the wanted rectangle (in data
    /// coordinates) and returns the one that is shown.
    /// </summary>
    public abstract class ViewportRestrictionBase
    {
        public abstract Rect Apply(Rect oldDataRect, Rect newDataRect, Viewport2D viewport);
    }
}
