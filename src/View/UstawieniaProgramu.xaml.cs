/*
 * Edits the four compressor model names and two archiving flags kept in application settings, and
 * saves them when the set button is pressed.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrameRio.View
{
    /// <summary>
    /// Logika interakcji dla klasy UstawieniaProgramu.xaml
    /// </summary>
    public partial class UstawieniaProgramu : Window
    {
        public UstawieniaProgramu()
        {
            InitializeComponent();         
            // Filled before DataContext is set; these properties raise no change notifications, so
            // bindings pick up the values only because they are read when the context is assigned.
            ModelS1 = Konfiguracja.ModelS1;
            ModelS2 = Konfiguracja.ModelS2;
            ModelS3 = Konfiguracja.ModelS3;
            ModelS4 = Konfiguracja.ModelS4;
            DataContext = this;
            chbxArchPomiary.IsChecked = Konfiguracja.ArchPomiary;
            chbxArchAlarm.IsChecked = Konfiguracja.ArchAlarmy;
        }

        public string ModelS1 { get; set; }
        public string ModelS2 { get; set; }
        public string ModelS3 { get; set; }
        public string ModelS4 { get; set; }

        /// <summary>
        /// Field initialiser, so it is ready before the constructor body reads from it.
        /// </summary>
        Properties.Settings Konfiguracja = Properties.Settings.Default;

        private void btnUstawProg_Click(object sender, RoutedEventArgs e)
        {            
            Konfiguracja.ModelS1 = ModelS1;
            Konfiguracja.ModelS2 = ModelS2;
            Konfiguracja.ModelS3 = ModelS3;
            Konfiguracja.ModelS4 = ModelS4;
            Konfiguracja.ArchPomiary = chbxArchPomiary.IsChecked.Value;
            Konfiguracja.ArchAlarmy = chbxArchAlarm.IsChecked.Value;
            // Persists all six values together; closing the window any other way leaves the stored
            // settings unchanged.
            Konfiguracja.Save();
            this.Close();
        }
    }
}
