/*
 * Main window of a compressor-monitoring tool: it checks the licence, then polls a SterownikSK3
 * controller on a DispatcherTimer. Each tick it reads registers, turns alarm bits into logged
 * Alarm entries, appends a pressure point, and tracks each of four compressors' running state as
 * graph series. The alarm collection, pressure source and per-compressor stacks are shared with
 * report windows opened from the menu. The same data is written to semicolon-separated CSV files
 * in Windows-1250, either through a save dialog or into a timestamped archive folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Research.DynamicDataDisplayM10;
using Microsoft.Research.DynamicDataDisplayM10.DataSources;
using Microsoft.Win32;
using BrameRio.Helpers;
using BrameRio.Model;
using BrameRio.Properties;

namespace BrameRio.View
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in the constructor only after the licence check passes, so no polling happens
        /// when the application is shut down.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Raised with the newly created data source and the zero-based compressor index each time
        /// a compressor starts a new run, so an open report window can plot it live.
        /// </summary>
        public event NowaPracaSprezarkiEventHandler NowaPracaSprezarkiHandler;

        private Settings Konfiguracja = Settings.Default;
        /// <summary>
        /// Shared by reference with AlarmyWindow and shown in the list view, so additions made each
        /// tick appear in both.
        /// </summary>
        private ObservableCollection<Alarm> Alarmy = new ObservableCollection<Alarm>();
        /// <summary>
        /// One slot per compressor holding the most recent alarm; its Aktywny flag decides whether
        /// a set bit logs a new entry.
        /// </summary>
        private Alarm[] AlarmWejscia = new Alarm[4];
        private Alarm[] BrakPotwierdzenia = new Alarm[4];
        private Alarm AlarmCzujnikaCisnienia = new Alarm();
        private Alarm ZdalnaBlokada = new Alarm();
        private Alarm AlarmCisnieniaMinimum = new Alarm();
        private ObservableDataSource<PressurePoint> WykresCisnienia = new ObservableDataSource<PressurePoint>();
        /// <summary>
        /// One stack per compressor; each run gets its own series pushed on top, so separate runs
        /// plot as separate line segments and Peek returns the current run.
        /// </summary>
        private Stack<ObservableDataSource<SprezarkaPoint>>[] PracaSprezarki = new Stack<ObservableDataSource<SprezarkaPoint>>[4];
        /// <summary>
        /// Gets one point per tick per compressor, with value i+1 while running and 0 otherwise, so
        /// these lists advance in step with the pressure series for CSV export.
        /// </summary>
        private List<SprezarkaPoint>[] PracaSprezarkiArch = new List<SprezarkaPoint>[4];
        private bool[] SprezarkaPracuje = new bool[4];
        /// <summary>
        /// Indexed by compressor, so compressor 1 is green and compressor 4 is gray in the work
        /// graph.
        /// </summary>
        private Color[] kolory = new Color[] { Colors.Green, Colors.Blue, Colors.MediumVioletRed, Colors.Gray };
        private Licencja licencja = new Licencja();
        private SterownikSK3 sterownik = new SterownikSK3();

        /// <summary>
        /// Sets up the licence, bindings, per-compressor arrays, polling timer and alarm view, in
        /// that order.
        /// </summary>
        public MainWindow()
        {
            UstawJezyk();

            // If the licence dialog leaves it invalid, the application shuts down and the
            // constructor returns before any component or timer is created.
            if (!licencja.CzyAktywowany())
            {
                WindowLicencja oknoLicencji = new WindowLicencja(licencja);
                oknoLicencji.ShowDialog();
                if (!licencja.Waznosc)
                {
                    Application.Current.Shutdown();
                    return;
                }
            }

            // Assigned before InitializeComponent so XAML bindings resolve against the controller
            // from the start.
            this.DataContext = sterownik;
            InitializeComponent();

            // Must run before the timer starts, because every tick indexes these arrays.
            for (int i = 0; i < 4; i++)
            {
                PracaSprezarkiArch[i] = new List<SprezarkaPoint>();
                PracaSprezarki[i] = new Stack<ObservableDataSource<SprezarkaPoint>>();
                AlarmWejscia[i] = new Alarm();
                BrakPotwierdzenia[i] = new Alarm();
            }

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(Konfiguracja.Odswiezanie);
            timer.Tick += timer_Tick;
            timer.Start();

            listviewAlarmy.ItemsSource = Alarmy;
            CollectionView widokAlarmow = (CollectionView)CollectionViewSource.GetDefaultView(listviewAlarmy.ItemsSource);
            // Sorting is applied to the view only, so newest alarms show first on screen while the
            // collection keeps insertion order.
            widokAlarmow.SortDescriptions.Add(new SortDescription("Data", ListSortDirection.Descending));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The X value goes through the date axis conversion so points are placed by timestamp.
            WykresCisnienia.SetXMapping(p => dateAxisCisnienie.ConvertToDouble(p.Date));
            WykresCisnienia.SetYMapping(p => p.Pressure);
            TbxOdswiezanie.Text = "300";
            plotterCisnienie.AddLineGraph(WykresCisnienia, Colors.Green, 2);
            plotterCisnienie.LegendVisible = false;
            plotterCisnienie.Viewport.UzyjWidoczneSekundy = true;

            for (int i = 0; i < PracaSprezarki.Length; i++)
            {
                if (PracaSprezarki[i] == null)
                    continue;

                foreach (ObservableDataSource<SprezarkaPoint> zrodlo in PracaSprezarki[i])
                {
                    zrodlo.SetXMapping(p => dateAxisPraca.ConvertToDouble(p.Datetime));
                    zrodlo.SetYMapping(p => p.Praca);
                    plotterPraca.AddLineGraph(zrodlo, kolory[i], 30);
                }
            }

            plotterPraca.LegendVisible = false;
            // Series are plotted at y = i+1, so ticks 1 to 4 get compressor labels and every other
            // tick a blank.
            sprezarkaAxis.LabelProvider.CustomFormatter = tickInfo =>
            {
                switch (tickInfo.Tick)
                {
                    case 1: return "S1";
                    case 2: return "S2";
                    case 3: return "S3";
                    case 4: return "S4";
                    default: return " ";
                }
            };
            plotterPraca.Viewport.UzyjWidoczneSekundy = true;

            double minY = 0;
            double maxY = 5;
            // Keeps the vertical range at 0 to 5 so all four compressor lanes stay visible.
            plotterPraca.Viewport.Restrictions.Add(new WymuszenieOspionowaRestriction(minY, maxY));
            plotterPraca.FitToView();

            // Each plotter's zmienOsY is handed to the other's UstawOsY, wiring the two viewports
            // to each other in both directions.
            plotterCisnienie.Viewport.zmienOsY += plotterPraca.Viewport.UstawOsY;
            plotterPraca.Viewport.zmienOsY += plotterCisnienie.Viewport.UstawOsY;
        }

        private void UstawJezyk()
        {
            // pl-PL formats decimals with a comma, e.g. 5.25 bar becomes "5,25" in the CSV; the
            // semicolon column separator keeps that readable.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("pl-PL");
        }

        private void PolaczZeSterownikiem_Click(object sender, RoutedEventArgs e)
        {
            string komunikat;
            // The message from the controller is shown whether connecting succeeds or fails; the
            // menu items switch only on success.
            if (!sterownik.PolaczZeSterownikiem(out komunikat))
            {
                MessageBox.Show(komunikat, "Błąd połączenia", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            MessageBox.Show(komunikat, "Połączenie", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            polaczMenuItem.IsEnabled = false;
            rozlaczMenuItem.IsEnabled = true;
        }

        private void RozlaczZeSterownikiem_Click(object sender, RoutedEventArgs e)
        {
            sterownik.ZakonczPolaczenie();
            polaczMenuItem.IsEnabled = true;
            rozlaczMenuItem.IsEnabled = false;
        }

        private void KonfiguracjaPolaczenia_Click(object sender, RoutedEventArgs e)
        {
            KonfPolaczWindow okno = new KonfPolaczWindow();
            okno.ShowDialog();
        }

        private void KonfiguracjaSterownika_Click(object sender, RoutedEventArgs e)
        {
            // Non-modal; while it is open, timer_Tick skips the register reads.
            new KonfSterSK3Window(sterownik) { Owner = this }.Show();
        }

        private void UstawieniaProgramu_Click(object sender, RoutedEventArgs e)
        {
            new UstawieniaProgramu() { Owner = this }.ShowDialog();
        }

        private void RaportPracaSprezarek_Click(object sender, RoutedEventArgs e)
        {
            PracaSprezarekWindow okno = new PracaSprezarekWindow(PracaSprezarki, PracaSprezarkiArch);
            // Unsubscribed when the window closes so the event no longer calls into a closed
            // window.
            NowaPracaSprezarkiHandler += okno.PojawilSieNowyWykres;
            okno.Closed += (s, a) => NowaPracaSprezarkiHandler -= okno.PojawilSieNowyWykres;
            okno.Owner = this;
            okno.Show();
        }

        private void RaportAlarmy_Click(object sender, RoutedEventArgs e)
        {
            new AlarmyWindow(Alarmy) { Owner = this }.Show();
        }

        private void RaportPomiarCisnienia_Click(object sender, RoutedEventArgs e)
        {
            new PrzebiegCisnieniaWindow(WykresCisnienia) { Owner = this }.Show();
        }

        private void OdczytajArchiwalne_Click(object sender, RoutedEventArgs e)
        {
            new OdczytArchiwalnychWindow() { Owner = this }.Show();
        }

        private void Oprogramie_Click(object sender, RoutedEventArgs e)
        {
            new Oprogramie() { Owner = this }.ShowDialog();
        }

        private void Nawigacja_Click(object sender, RoutedEventArgs e)
        {
            new NawigacjaWindow() { Owner = this }.ShowDialog();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Read again every tick, so a changed Odswiezanie setting takes effect from the next
            // interval without restarting the timer.
            timer.Interval = TimeSpan.FromMilliseconds(Konfiguracja.Odswiezanie);

            if (!sterownik.CzyOtwarty)
                return;

            try
            {
                // Register reads pause while the controller configuration window is open; the
                // updates below still run with the last read values.
                if (!Pomocnicze.IsWindowOpen<KonfSterSK3Window>(""))
                {
                    sterownik.OdczytajRejestryKonfiguracyjne();
                    sterownik.OdczytajRejestryInformacyjne();
                }
            }
            catch (ArgumentException)
            {
                // An ArgumentException from the reads skips all collection updates for this tick.
                return;
            }

            AktualizacjaKolekcjiAlarmow(sterownik.RejestrAlarmu);
            AktualizacjaKolekcjiPomiarow(sterownik.Cisnienie);
            AktualizacjaKolekcjiPracySprezarek(sterownik.ZalaczoneSprezarki);
        }

        private void AktualizacjaKolekcjiAlarmow(int rejestrAlarmu)
        {
            for (int i = 0; i < 4; i++)
            {
                // Bits 12 to 15 are the compressor alarms: e.g. a register of 4097 has bit 12 set
                // (compressor 1 alarm) and bit 0 set (pressure sensor alarm).
                if ((rejestrAlarmu & (4096 << i)) != 0)
                {
                    // A new entry is logged only on a rising edge, when the stored alarm is not
                    // active; clearing the bit marks it inactive so the next rise logs again.
                    if (!AlarmWejscia[i].Aktywny)
                    {
                        AlarmWejscia[i] = new Alarm(DateTime.Now, "Alarm sprężarki " + (i + 1).ToString());
                        Alarmy.Add(AlarmWejscia[i]);
                    }
                }
                else
                {
                    AlarmWejscia[i].Aktywny = false;
                }

                // Bits 8 to 11 flag a missing confirmation for compressors 1 to 4.
                if ((rejestrAlarmu & (256 << i)) != 0)
                {
                    if (!BrakPotwierdzenia[i].Aktywny)
                    {
                        BrakPotwierdzenia[i] = new Alarm(DateTime.Now, "Brak potwierdzenia sprężarki " + (i + 1).ToString());
                        Alarmy.Add(BrakPotwierdzenia[i]);
                    }
                }
                else
                {
                    BrakPotwierdzenia[i].Aktywny = false;
                }
            }

            // Bit 0 is the pressure sensor alarm, bit 3 minimum pressure and bit 1 remote lock.
            if ((rejestrAlarmu & 1) != 0)
            {
                if (!AlarmCzujnikaCisnienia.Aktywny)
                {
                    AlarmCzujnikaCisnienia = new Alarm(DateTime.Now, "Alarm czujnika ciśnienia");
                    Alarmy.Add(AlarmCzujnikaCisnienia);
                }
            }
            else
            {
                AlarmCzujnikaCisnienia.Aktywny = false;
            }

            if ((rejestrAlarmu & 8) != 0)
            {
                if (!AlarmCisnieniaMinimum.Aktywny)
                {
                    AlarmCisnieniaMinimum = new Alarm(DateTime.Now, "Alarm ciśnienia minimum");
                    Alarmy.Add(AlarmCisnieniaMinimum);
                }
            }
            else
            {
                AlarmCisnieniaMinimum.Aktywny = false;
            }

            if ((rejestrAlarmu & 2) != 0)
            {
                if (!ZdalnaBlokada.Aktywny)
                {
                    ZdalnaBlokada = new Alarm(DateTime.Now, "Zdalna blokada sterownika");
                    Alarmy.Add(ZdalnaBlokada);
                }
            }
            else
            {
                ZdalnaBlokada.Aktywny = false;
            }
        }

        private void AktualizacjaKolekcjiPomiarow(double pomiar)
        {
            // The pressure source is shared with PrzebiegCisnieniaWindow, so this point also
            // appears there.
            WykresCisnienia.AppendAsync(this.Dispatcher, new PressurePoint(DateTime.Now, pomiar));
        }

        private void AktualizacjaKolekcjiPracySprezarek(int rejestrPracy)
        {
            for (int i = 0; i < 4; i++)
            {
                // Bit i is compressor i+1: e.g. a register of 5 has bits 0 and 2 set, so
                // compressors 1 and 3 are running.
                if ((rejestrPracy & (1 << i)) != 0)
                {
                    // On the first tick of a run, a fresh series is pushed, added to the graph and
                    // announced, so runs are not joined by a line across idle time.
                    if (!SprezarkaPracuje[i])
                    {
                        ObservableDataSource<SprezarkaPoint> zrodlo = new ObservableDataSource<SprezarkaPoint>();
                        PracaSprezarki[i].Push(zrodlo);
                        zrodlo.SetXMapping(p => dateAxisPraca.ConvertToDouble(p.Datetime));
                        zrodlo.SetYMapping(p => p.Praca);
                        plotterPraca.AddLineGraph(zrodlo, kolory[i], 30);
                        plotterPraca.LegendVisible = false;
                        SprezarkaPracuje[i] = true;
                        if (NowaPracaSprezarkiHandler != null)
                            NowaPracaSprezarkiHandler(zrodlo, i);
                    }

                    // Both the live series and the archive get a point while running; the archive
                    // also gets a 0 when idle, so it grows by one per tick regardless.
                    PracaSprezarki[i].Peek().AppendAsync(this.Dispatcher, new SprezarkaPoint(DateTime.Now, i + 1));
                    PracaSprezarkiArch[i].Add(new SprezarkaPoint(DateTime.Now, i + 1));
                }
                else
                {
                    SprezarkaPracuje[i] = false;
                    PracaSprezarkiArch[i].Add(new SprezarkaPoint(DateTime.Now, 0));
                }
            }
        }

        private void ArchiwizujAlarmy(string filePath)
        {
            if (Alarmy == null)
                return;

            // The false argument overwrites an existing file; Windows-1250 keeps Polish characters
            // readable.
            using (StreamWriter plik = new StreamWriter(filePath, false, Encoding.GetEncoding("Windows-1250")))
            {
                plik.WriteLine("Data; Alarm");

                StringBuilder tresc = new StringBuilder();
                // Written in collection order, i.e. the order alarms were raised, not the
                // descending order of the on-screen view.
                for (int i = 0; i < Alarmy.Count; i++)
                {
                    tresc.Append(Alarmy[i].Data.ToString("yyyy-MM-dd HH:mm:ss"));
                    tresc.Append(";");
                    tresc.AppendLine(Alarmy[i].Wiadomosc);
                }

                plik.Write(tresc);
            }
        }

        /// <summary>
        /// Writes alarm and measurement archives into a BrameRio folder under the user's documents,
        /// depending on the ArchAlarmy and ArchPomiary settings.
        /// </summary>
        private void Archiwizacja(object sender, EventArgs e)
        {
            try
            {
                string katalog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BrameRio");
                if (!Directory.Exists(katalog))
                    Directory.CreateDirectory(katalog);

                if (Konfiguracja.ArchAlarmy)
                {
                    // The name has minute resolution, so two runs within the same minute overwrite
                    // the same file.
                    string plikAlarmow = Path.Combine(katalog, "alarmy_" + DateTime.Now.ToString("yyyyMMddHHmm") + ".csv");
                    ArchiwizujAlarmy(plikAlarmow);
                }

                if (Konfiguracja.ArchPomiary)
                {
                    string plikPomiarow = Path.Combine(katalog, "pomiary_" + DateTime.Now.ToString("yyyyMMddHHmm") + ".csv");
                    ZapiszPlikCSV(plikPomiarow);
                }
            }
            catch (Exception ex)
            {
                // Any exception during archiving is reported in a message box instead of
                // propagating.
                MessageBox.Show("Wystąpił błąd: " + ex.Message, "Archiwizacja", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void ZapiszDane_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "CSV (*.csv)|*.csv|All files (*.*)|*.*";
            dialog.FileName = "pomiary_" + DateTime.Now.ToString("yyyyMMdd_HHmm") + ".csv";
            dialog.FilterIndex = 1;

            if (dialog.ShowDialog().GetValueOrDefault(false))
            {
                string sciezka = dialog.FileName;
                try
                {
                    ZapiszPlikCSV(sciezka);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    MessageBox.Show("Wystąpił błąd: " + ex.Message, "Zapis danych", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Returns without writing anything if any data source or archive list is null, the path is
        /// empty or it has no extension.
        /// </summary>
        private void ZapiszPlikCSV(string filePath)
        {
            if (WykresCisnienia == null)
                return;
            if (PracaSprezarkiArch == null)
                return;

            foreach (List<SprezarkaPoint> lista in PracaSprezarkiArch)
            {
                if (lista == null)
                    return;
            }

            if (string.IsNullOrEmpty(filePath))
                return;
            if (string.IsNullOrEmpty(Path.GetExtension(filePath).TrimStart('.')))
                return;

            string katalog = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(katalog) && !Directory.Exists(katalog))
                Directory.CreateDirectory(katalog);

            using (StreamWriter plik = new StreamWriter(filePath, false, Encoding.GetEncoding("Windows-1250")))
            {
                plik.WriteLine("Data;Ciśnienie[bar];Sprężarka 1;Sprężarka 2;Sprężarka 3;Sprężarka 4");

                StringBuilder tresc = new StringBuilder();
                // Row i pairs the i-th pressure point with the i-th archive entry of each
                // compressor; both grow by one per polling tick.
                for (int i = 0; i < WykresCisnienia.Collection.Count; i++)
                {
                    tresc.Append(WykresCisnienia.Collection[i].Date.ToString("yyyy-MM-dd HH:mm:ss"));
                    tresc.Append(";");
                    tresc.Append(WykresCisnienia.Collection[i].Pressure.ToString("F2"));
                    tresc.Append(";");
                    tresc.Append(PracaSprezarkiArch[0][i].Praca.ToString());
                    tresc.Append(";");
                    tresc.Append(PracaSprezarkiArch[1][i].Praca.ToString());
                    tresc.Append(";");
                    tresc.Append(PracaSprezarkiArch[2][i].Praca.ToString());
                    tresc.Append(";");
                    tresc.AppendLine(PracaSprezarkiArch[3][i].Praca.ToString());
                }

                plik.Write(tresc);
            }
        }

        private void Autoprzewijanie_Click(object sender, RoutedEventArgs e)
        {
            // Refits the pressure viewport to all plotted data.
            plotterCisnienie.Viewport.FitToView();
        }
    }
}
