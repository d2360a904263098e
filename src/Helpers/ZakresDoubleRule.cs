/*
 * WPF validation rule that accepts text only when it parses as a double within the inclusive range
 * Min to Max. Both limits default to 0, so an unconfigured rule accepts only zero.
 */
using System;
using System.Windows.Controls;

namespace BrameRio.Helpers
{
    /// <summary>
    /// Klasa pomocnicza do sprawdzania wprowadzonych danych na ekranach w aplikacji
    /// </summary>
    public class ZakresDoubleRule : ValidationRule
    {
        public ZakresDoubleRule()
        {
        }

        private double _min;
        private double _max;

        public double Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Empty text skips parsing and is range-checked as 0, so it passes only when Min <= 0
            // <= Max.
            double echeck = 0;

            // Null, non-string or unparsable input throws here and is caught as invalid, and
            // parsing uses the current culture, not cultureInfo.
            try
            {
                if (((string)value).Length > 0)
                {
                    echeck = double.Parse((String)value);
                }
            }
            catch (Exception)
            {
                return new ValidationResult(false, null);
            }

            if ((echeck < Min) || (echeck > Max))
            {
                return new ValidationResult(false, null);
            }
            else
            {
                return new ValidationResult(true, null);
            }
        }
    }
}
