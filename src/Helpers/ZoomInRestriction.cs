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
        private double _minSzerokosc;
        private double _maxSzerokosc;

        public ZoomInRestriction(double minSzerokosc, double maxSzerokosc)
        {
            _minSzerokosc = minSzerokosc;
            _maxSzerokosc = maxSzerokosc;
        }
        
        /// <summary>
        /// The limits clamp the visible X span, meaning the time width of the zoom, not the Y
        /// axis.
        /// </summary>
        public override Rect Apply(Rect oldDataRect, Rect newDataRect, Viewport2D viewport)
        {
            if (newDataRect.Width < _minSzerokosc)
            {
                // Only the width is changed; X stays fixed, so clamping grows or shrinks the view
                // from its left edge.
                newDataRect.Width = _minSzerokosc;
            }
            else
                if (newDataRect.Width > _maxSzerokosc)
                {
                    newDataRect.Width = _maxSzerokosc;
                }
            return newDataRect;
        }
    }
}
