using System.Collections.ObjectModel;
using System.Windows;
using BrameRio.Model;

namespace BrameRio.View
{
    /// <summary>
    /// Raport alarmów: lista alarmów, która rośnie razem z kolekcją okna głównego
    /// </summary>
    public partial class AlarmyWindow : Window
    {
        public AlarmyWindow(ObservableCollection<Alarm> alarmy)
        {
            InitializeComponent();
            // Ten sam domyślny widok kolekcji co w oknie głównym, więc najnowsze alarmy są na górze.
            listviewAlarmy.ItemsSource = alarmy;
        }
    }
}
