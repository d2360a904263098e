/*
 * Licence window that records the launch date, shows remaining demo days and displays a key
 * generated by the licence object. The user either continues in demo mode or activates with a code
 * checked against that key; both paths update the shared licence object and close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using BrameRio.Model;

namespace BrameRio.View
{
    /// <summary>
    /// Logika interakcji dla klasy WindowLicencja.xaml
    /// </summary>
    public partial class WindowLicencja : Window
    {
        Model.Licencja licencja;
        public WindowLicencja(Model.Licencja lic)
        {
            InitializeComponent();
            DataContext = this;
            licencja = lic;
            licencja.ZapamietajNajnowszaDateUruchomienia();
            int pozostaloDoDemo = licencja.SprawdzWaznoscDemo();
            // Zero and -1 both count as expired and a positive value is days left; any other
            // negative value matches neither branch, leaving the text and button as set in XAML.
            if ((pozostaloDoDemo == 0) || (pozostaloDoDemo == -1))
            {
                TxblPozostalo.Text = "Upłynął czas ważności wersji demonstracyjnej.";
                BtnDemo.IsEnabled = false;
            }
            else if (pozostaloDoDemo > 0)
            {
                TxblPozostalo.Text = "Pozostało " + pozostaloDoDemo + " dni do końca wersji demonstracyjnej";
                BtnDemo.IsEnabled = true;
            }
            TxbxKlucz.Text = licencja.UtworzKlucz();
        }

        private void Demo_Click(object sender, RoutedEventArgs e)
        {
            licencja.Waznosc = true; // umożliwia pracę w trybie DEMO
            Close();
        }

        private void OnNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens a mailto link whose body is the displayed key, escaped as a URI; address and
            // subject are fixed.
            Process.Start(Uri.EscapeUriString(
                String.Format("mailto:{0}?Subject={1}&Body={2}",
                "kontakt@producent.example", "Aktywacja MikroAirSmart", TxbxKlucz.Text)));
            e.Handled = true;
        }

        private void Aktywuj_Click(object sender, RoutedEventArgs e)
        {
            bool kodOk = false;
            try
            {
                // Any exception from the check is treated as a wrong code, the same as a false
                // result.
                kodOk = licencja.SprawdzKod(TxbxKlucz.Text, TxbxKod.Text);
            }
            catch (Exception)
            {
                LblBladKodu.Content = "Błędny kod";
                LblBladKodu.BorderThickness = new Thickness(2);
                return;
            }

            if (!kodOk)
            {
                LblBladKodu.Content = "Błędny kod";
                LblBladKodu.BorderThickness = new Thickness(2);               
            }
            else
            {
                // The code is stored only after SprawdzKod has accepted it.
                licencja.ZapamietajZeAktywowany(TxbxKod.Text);
                MessageBox.Show("Program został aktywowany", "Aktywacja", MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }
        }
    }
}
