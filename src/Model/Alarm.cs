/*
 * Model of one alarm holding time, message and an active flag. Only Aktywny raises
 * PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System;
namespace BrameRio.Model
{
    /// <summary>
    /// Model alarmu
    /// </summary>
    public class Alarm : INotifyPropertyChanged
    {
        public DateTime Data { get; set; }

        public string Wiadomosc { get; set; }

        private bool _Aktywny;

        /// <summary>
        /// Setting it always notifies, even when the value is unchanged.
        /// </summary>
        public bool Aktywny
        {
            get { return _Aktywny; }
            set 
            {
                _Aktywny = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// A blank alarm starts inactive, while the other constructor creates an active one.
        /// </summary>
        public Alarm()
        {
            Aktywny = false;
        }

        public Alarm(DateTime d, string w)
        {
            Data = d;
            Wiadomosc = w;
            Aktywny = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, here "Aktywny".
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
