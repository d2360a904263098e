using Microsoft.Research.DynamicDataDisplayM10;
using Microsoft.Research.DynamicDataDisplayM10.ViewportRestrictions;
using System.Windows;

namespace BrameRio.Helpers
{
    /// <summary>
    /// Klasa służąca do zablokowania zakresu Os'i Y jednego wykresu
    /// </summary>
    public class WymuszenieOspionowaRestriction : ViewportRestrictionBase
    {
        private double ymin;//zadany zakres osi Y
        private double ymax;//zadany zakres osi Y

        public WymuszenieOspionowaRestriction(double yMin, double yMax)
        {
            ymin = yMin;
            ymax = yMax;
        }

        public override Rect Apply(Rect oldDataRect, Rect newDataRect, Viewport2D viewport)
        {
            // Only X and Width follow the user; Y is always reset to ymin with height ymax - ymin,
            // so the vertical axis never moves.
            return new Rect(newDataRect.X, ymin, newDataRect.Width, ymax - ymin);
        }
    }
}
