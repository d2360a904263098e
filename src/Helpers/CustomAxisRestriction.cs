using Microsoft.Research.DynamicDataDisplayM10;
using Microsoft.Research.DynamicDataDisplayM10.ViewportRestrictions;
using System.Windows;

namespace BrameRio.Helpers
{
    /// <summary>
    /// Rejects any pan or zoom that would push the visible Y range outside ymin..ymax, keeping the
    /// previous view instead.
    /// </summary>
    public class CustomAxisRestriction : ViewportRestrictionBase
    {
        private double ymin;//wartosc minimalna zasobnika na wykresie
        private double ymax;//wartosc maksymalna zasobnika na wykresie

        public CustomAxisRestriction(double yMin, double yMax)
        {
            ymin = yMin;
            ymax = yMax;
        }

        /// <summary>
        /// Nadpisana metoda do przpisania ograniczenie wykresu do kontrolki
        /// </summary>
        public override Rect Apply(Rect oldDataRect, Rect newDataRect, Viewport2D viewport)
        {
            // The top edge is Y + Height; for example, with ymax 10, a rect at Y 8 and Height 3
            // reaches 11 and is refused.
            if (newDataRect.Y + newDataRect.Height > ymax || newDataRect.Y < ymin)
            {
                return oldDataRect;
            }
            return newDataRect;
        }
    }
}
