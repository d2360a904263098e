using Microsoft.Research.DynamicDataDisplayM10;
using Microsoft.Research.DynamicDataDisplayM10.ViewportRestrictions;
using System.Windows;
namespace BrameRio.Helpers
{
    /// <summary>
    /// Klasa do ograniczenia dostepnego zakresu w zoomowaniu wykresu
    /// </summary>
    public class ZoomInRestriction : ViewportRestrictionBase
    {
        private double _miny;
        private double _maxy;

        public ZoomInRestriction(double miny, double maxy)
        {
            _miny = miny;
            _maxy = maxy;
        }
        
        /// <summary>
        /// Despite the parameter names, the limits clamp the visible X span, meaning the time width
        /// of the zoom, not the Y axis.
        /// </summary>
        public override Rect Apply(Rect oldDataRect, Rect newDataRect, Viewport2D viewport)
        {
            if (newDataRect.Width < _miny)
            {
                // Only the width is changed; X stays fixed, so clamping grows or shrinks the view
                // from its left edge.
                newDataRect.Width = _miny;
            }
            else
                if (newDataRect.Width > _maxy)
                {
                    newDataRect.Width = _maxy;
                }
            return newDataRect;
        }
    }
}
