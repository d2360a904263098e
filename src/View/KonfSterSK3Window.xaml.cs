/*
 * Shows and edits the configuration registers and daily shutoffs of the SK3 controller passed in
 * by the caller, which is also the DataContext for the bound fields. Reading and writing each run
 * on their own BackgroundWorker. A button handler checks its preconditions, starts the worker and
 * then opens a modal progress window held in pasekPostepu. The matching completion handler,
 * running on the UI thread, reports the outcome and closes that window.
 */
using BrameRio.Helpers;
using BrameRio.Model;
using BrameRio.Properties;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace BrameRio.View
{
    /// <summary>
    /// Interaction logic for KonfSterSK3Window.xaml
    /// </summary>
    public partial class KonfSterSK3Window
    {
        Settings Konfiguracja = Settings.Default;

        PasekPostepu pasekPostepu;
        SterownikSK3 sterownik;
        /// <summary>
        /// One worker per direction, so reading and writing each have their own completion handler;
        /// the handlers are attached once in the constructor.
        /// </summary>
        readonly BackgroundWorker bgndWorkerOdczyt = new BackgroundWorker();
        readonly BackgroundWorker bgndWorkerZapis = new BackgroundWorker();

        public KonfSterSK3Window(SterownikSK3 s)
        {
            sterownik = s;
            DataContext = sterownik;
            this.InitializeComponent();
            bgndWorkerOdczyt.DoWork += DoWork_Odczytaj;
            bgndWorkerOdczyt.RunWorkerCompleted += RunWorkerCompleted_Odczytaj;
            bgndWorkerZapis.DoWork += DoWork_Zapis;
            bgndWorkerZapis.RunWorkerCompleted += RunWorkerCompleted_Zapis;

        }

        private void odswiezBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!sterownik.CzyOtwarty)
            {
                MessageBox.Show("Port komunikacyjny nie jest otwarty", "Błąd odczytu", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (!bgndWorkerOdczyt.IsBusy)
            {             
                bgndWorkerOdczyt.RunWorkerAsync();            
            }
            // ShowDialog returns only after RunWorkerCompleted_Odczytaj closes this window, which
            // is why the worker is started before it.
            pasekPostepu = new PasekPostepu();
            pasekPostepu.Owner = this;
            pasekPostepu.ShowDialog();


        }

        private void DoWork_Odczytaj(object sender, DoWorkEventArgs e)
        {
            // Starts as Blad so that an ArgumentException from the first read counts as a failed
            // read.
            ModbusResult result = ModbusResult.Blad;
            try
            {
                result = sterownik.OdczytajRejestryKonfiguracyjne();
            }
            catch (ArgumentException)
            {
                MessageBox.Show("Wartość zapisana w sterowniku przekracza dopuszczalną wartość", "Odczyt rejestrów", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // Stops at the first non-OK result, so the daily shutoffs are read only after the
            // configuration registers succeed, and the failing code goes to the completion
            // handler.
            if (result != ModbusResult.OK)
            {
                e.Result = result;
                return;
            }
            try
            {
                result = sterownik.OdczytajWylaczeniaDobowe();
            }
            catch (ArgumentException)
            {
                MessageBox.Show("Wartość zapisana w sterowniku przekracza dopuszczalną wartość", "Odczyt rejestrów", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            if (result != ModbusResult.OK)
            {
                e.Result = result;
                return;
            }
            e.Result = ModbusResult.OK;
        }
        private void RunWorkerCompleted_Odczytaj(object sender, RunWorkerCompletedEventArgs e)
        {
            // Error is checked first because reading Result after an exception escaped DoWork
            // would itself throw.
            if (e.Error == null)
            {
                ModbusResult result = (ModbusResult)e.Result;
                if (result != ModbusResult.OK)
                {
                    MessageBox.Show(@"Błąd odczytu rejestrów." + "\n" + Model.Modbus.ModbusResultToString(result), "Błąd odczytu", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            { MessageBox.Show("Wystąpił błąd w odczycie rejestrów", "Odczyt", MessageBoxButton.OK, MessageBoxImage.Error); }

            // Closing the progress window lets the ShowDialog call in odswiezBtn_Click return.
            if (Pomocnicze.IsWindowOpen<PasekPostepu>(""))
            {
                pasekPostepu.Close();
            }
        }

    private void zapiszBtn_Click(object sender, RoutedEventArgs e)
        {
            string tekstblad;
            // Whatever text the check returns replaces what bladprogiTxbl showed before, whether
            // or not the check passes.
            bool zaleznosci_flaga = sterownik.SprawdzZaleznosci(out tekstblad);
            bladprogiTxbl.Text = tekstblad;
            if (zaleznosci_flaga == false)
            {
                MessageBox.Show("Błędnie wprowadzone wartości", "Błąd zapisu", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The checks run in order: value dependencies, then empty fields, then the open port.
            // The first failure shows a message, and nothing is written.
            if (!sterownik.CzyWlasnosciSaNiepuste())
            {
                MessageBox.Show("Wszystkie pola muszą zostać wypełnione", "Błąd zapisu", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (!sterownik.CzyOtwarty)
            {
                MessageBox.Show("Port komunikacyjny nie jest otwarty", "Błąd zapisu", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (!bgndWorkerZapis.IsBusy)
            {
                bgndWorkerZapis.RunWorkerAsync();
            }
            pasekPostepu = new PasekPostepu();
            pasekPostepu.Owner = this;
            pasekPostepu.ShowDialog();


        }

        /// <summary>
        /// Both writes always run, and each returns its count of registers that failed. For
        /// example, 2 and 1 give a result of 3.
        /// </summary>
        private void DoWork_Zapis(object sender, DoWorkEventArgs e)
        {
            int bledneRejestry = 0;
            bledneRejestry += sterownik.ZapiszRejestryKonfiguracyjne();
            bledneRejestry += sterownik.ZapiszWylaczeniaDobowe();
            e.Result = bledneRejestry;
        }



        private void RunWorkerCompleted_Zapis(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                var bledneRejestry = (int)e.Result;
                // Zero failures gives the success message; otherwise the count is shown, so 3
                // reports that 3 registers could not be written.
                if (bledneRejestry == 0)
                {
                    MessageBox.Show("Poprawnie zapisano wszystkie rejestry", "Zapis", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show(string.Format("Nie udało się zapisać {0} rejestrów", bledneRejestry), "Zapis", MessageBoxButton.OK, MessageBoxImage.Information);

                }
            }
            else
            { MessageBox.Show("Wystąpił błąd w zapisie rejestrów", "Zapis", MessageBoxButton.OK, MessageBoxImage.Error); }

            // Same closing step as after reading, releasing the modal dialog in zapiszBtn_Click.
            if (Pomocnicze.IsWindowOpen<PasekPostepu>(""))
            {
                pasekPostepu.Close();
            }

        }


        /// <summary>
        /// Selects the whole text of the TextBox the event came from, found through OriginalSource.
        /// Events from any other element are ignored.
        /// </summary>
        private void SelectAllText(object sender, RoutedEventArgs e)
        {
            var poleTekstowe = e.OriginalSource as TextBox;
            if (poleTekstowe != null)
                poleTekstowe.SelectAll();
        }
    }




}
