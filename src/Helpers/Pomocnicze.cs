using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;

namespace BrameRio.Helpers
{
    /// <summary>
    /// Klasa pomocnicze statycznych metod dla aplikacji
    /// </summary>
    public class Pomocnicze
    {
        /// <summary>
        /// Metoda sprawdzająca czy zadane okienko jest właczone
        /// </summary>
        /// <typeparam name="T">Dowolne okienko</typeparam>
        public static bool IsWindowOpen<T>(string name = "") where T : Window
        {
            // Application.Current.Windows must be read on the UI thread, so call this only from
            // the dispatcher thread.
            return string.IsNullOrEmpty(name)
               ? Application.Current.Windows.OfType<T>().Any()
               : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
        }
    }
}
