/*
 * WPF validation rule that accepts text only when it parses as an int within the inclusive range
 * Min to Max, both defaulting to 0.
 */
using System;
using System.Windows.Controls;
namespace BrameRio.Helpers
{
    /// <summary>
    /// Klasa pomocnicza do sprawdzania wprowadzonych danych na ekranach w aplikacji
    /// </summary>
    public class ZakresIntRule : ValidationRule
    {
        public ZakresIntRule()
        {
        }
        private int _min;
        public int Min
        {
            get { return _min; }
            set { _min = value; }
        }
        private int _max;
        public int Max
        {
            get { return _max; }
            set { _max = value; }
        }
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Empty text stays 0 and is then range-checked, so with Min 1 an empty field fails.
            int echeck = 0;
            // Null, non-string, non-numeric or out-of-int-range text (OverflowException) throws
            // and is caught, giving an invalid result.
            try
            {
                if (((string)value).Length > 0)
                {
                    echeck = int.Parse((String)value);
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
