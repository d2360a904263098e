/*
 * Sprezarka holds the display state of one compressor for a WPF list binding: number, model, run
 * counter, lead flag, priority, status and visibility. Each setter stores its backing field and
 * then raises PropertyChanged for itself and for any read-only property computed from it (Nazwa,
 * PriorytetString, StatusString, StatusKolor). Bound views can then refresh the derived text and
 * colour even though those properties have no setters.
 */
namespace BrameRio.Model
{
    /// <summary>
    /// Informacje na temat poszczególnych sprężarek
    /// Skomplexowane jako binding dla Listview
    /// </summary>
    public class Sprezarka : System.ComponentModel.INotifyPropertyChanged
    {
        private int _LicznikPracy;
        private string _Model;
        private int _Numer;
        private bool _Wiodaca;
        private bool _Priorytet;
        private StatusSprezarki _Status;
        private System.Windows.Visibility _Widocznosc;

        /// <summary>
        /// Tworzenie sprężarki i ustalenie nazwy
        /// </summary>
        /// <param name="n">Numer sprężarki</param>
        public Sprezarka(int n)
        {
            // Assigning through the property rather than the field runs the setter, so Nazwa is
            // also announced, though no handler can be attached yet during construction.
            Numer = n;
        }

        public int LicznikPracy
        {
            get { return _LicznikPracy; }
            set
            {
                _LicznikPracy = value;
                NotifyPropertyChanged("LicznikPracy");
            }
        }

        public string Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
                NotifyPropertyChanged("Model");
            }
        }

        public int Numer
        {
            get { return _Numer; }
            set
            {
                _Numer = value;
                NotifyPropertyChanged("Numer");
                // Nazwa contains the number, so its label must be refreshed whenever Numer
                // changes.
                NotifyPropertyChanged("Nazwa");
            }
        }

        public string Nazwa
        {
            get
            {
                // Example: Numer 2 with Wiodaca true gives "Sprężarka 2 - WIODĄCA", and with
                // Wiodaca false gives "Sprężarka 2".
                if (Wiodaca) return "Sprężarka " + Numer.ToString() + " - WIODĄCA";
                else return "Sprężarka " + Numer.ToString();
            }
        }

        public bool Wiodaca
        {
            get { return _Wiodaca; }
            set
            {
                _Wiodaca = value;
                NotifyPropertyChanged("Wiodaca");
                // Nazwa depends on this flag, so the list label updates when the lead compressor
                // changes.
                NotifyPropertyChanged("Nazwa");
            }
        }

        public bool Priorytet
        {
            get { return _Priorytet; }
            set
            {
                _Priorytet = value;
                NotifyPropertyChanged("Priorytet");
                // PriorytetString is derived from Priorytet and has no notification of its own.
                NotifyPropertyChanged("PriorytetString");
            }
        }

        public string PriorytetString
        {
            get
            {
                // false maps to "Niski" and true to "Wysoki".
                if (!Priorytet) return "Niski";
                else return "Wysoki";
            }
        }
        public StatusSprezarki Status
        {
            get { return _Status; }
            set
            {
                _Status = value;
                NotifyPropertyChanged("Status");
                NotifyPropertyChanged("StatusString");
                // Both the status text and its colour derive from Status, so both are announced
                // here.
                NotifyPropertyChanged("StatusKolor");
            }
        }

        public string StatusString
        {
            get
            {
                if (Status == StatusSprezarki.Alarm) return "Alarm!";
                if (Status == StatusSprezarki.BrakPotwierdzenia) return "Brak potwierdzenia!";
                if (Status == StatusSprezarki.Postoj) return "Postój";
                if (Status == StatusSprezarki.Praca) return "Praca";
                // Any StatusSprezarki value not checked above yields an empty string.
                return "";
            }
        }
        public System.Windows.Media.SolidColorBrush StatusKolor
        {
            get
            {
                // Alarm and BrakPotwierdzenia both show red; a new brush is created on every read.
                if (Status == StatusSprezarki.Alarm) return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                if (Status == StatusSprezarki.BrakPotwierdzenia) return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                if (Status == StatusSprezarki.Postoj) return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                if (Status == StatusSprezarki.Praca) return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                // Statuses not listed above fall back to gray, the same as Postoj.
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
            }
        }
        public System.Windows.Visibility Widocznosc
        {
            get { return _Widocznosc; }
            set
            {
                _Widocznosc = value;
                NotifyPropertyChanged("Widocznosc");
            }
        }

        #region Interface
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name only when no argument is passed; the setters
        /// pass names explicitly so derived properties can be announced too.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // The null check skips raising the event when no view is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
