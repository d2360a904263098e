/*
 * On load, the window asks for a CSV file and closes again if none is chosen or the file does not
 * parse. Wczytaj reads every row into one pressure series and, for each of the four compressors, a
 * list of separate data sources, one per unbroken run of work. It then adds them to two time
 * charts. Any row that breaks the expected shape throws FormatException or OverflowException,
 * which Window_Loaded turns into a message. The zmienOsY event of each chart's viewport is handled
 * by the other's UstawOsY.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplayM10.DataSources;
using Microsoft.Win32;
using BrameRio.Helpers;
using BrameRio.Model;

namespace BrameRio.View
{
    /// <summary>
    /// Odczyt pliku pomiarów zapisanego przez MainWindow.ZapiszPlikCSV: wykres ciśnienia i pracy sprężarek
    /// </summary>
    public partial class OdczytArchiwalnychWindow : Window
    {
        /// <summary>
        /// One colour per compressor index 0–3; all runs of the same compressor share it.
        /// </summary>
        private Color[] kolory = new Color[] { Colors.Green, Colors.Blue, Colors.MediumVioletRed, Colors.Gray };

        public OdczytArchiwalnychWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wybór pliku w katalogu archiwum; bez pliku lub z plikiem w innym formacie okno się zamyka.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "CSV (*.csv)|*.csv|All files (*.*)|*.*";
            // The dialog starts in the BrameRio folder under the user's Personal (Documents)
            // folder.
            dialog.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BrameRio");

            // ShowDialog returns bool?, and both null and false count as a cancel.
            if (!dialog.ShowDialog(this).GetValueOrDefault(false))
            {
                Close();
                return;
            }

            try
            {
                Wczytaj(dialog.FileName);
                Title = "Dane archiwalne - " + Path.GetFileName(dialog.FileName);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                // This catch receives date and number parse errors, as well as the FormatException
                // that Wczytaj throws itself for a bad shape. Other exception types are not caught
                // here.
                MessageBox.Show("Plik nie zawiera pomiarów zapisanych przez program", "Odczyt archiwalnych", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Close();
            }
            catch (IOException ex)
            {
                MessageBox.Show("Wystąpił błąd: " + ex.Message, "Odczyt archiwalnych", MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
            }
        }

        /// <summary>
        /// Wiersz pliku: data;ciśnienie (F2, pl-PL);S1;S2;S3;S4, sprężarka 0 albo numer jej wiersza.
        /// Każdy ciąg pracy sprężarki to osobne źródło, jak w oknie głównym.
        /// </summary>
        private void Wczytaj(string sciezka)
        {
            // The whole file is read into memory and decoded as Windows-1250.
            string[] linie = File.ReadAllLines(sciezka, Encoding.GetEncoding("Windows-1250"));
            // Only a completely empty file is rejected here; a file with just the header line
            // passes and gives empty charts.
            if (linie.Length == 0)
                throw new FormatException();

            CultureInfo kultura = new CultureInfo("pl-PL");
            ObservableDataSource<PressurePoint> cisnienie = new ObservableDataSource<PressurePoint>();
            // przebiegi collects every run of each compressor. biezacy holds the run currently
            // being extended and is null between runs.
            List<ObservableDataSource<SprezarkaPoint>>[] przebiegi = new List<ObservableDataSource<SprezarkaPoint>>[4];
            ObservableDataSource<SprezarkaPoint>[] biezacy = new ObservableDataSource<SprezarkaPoint>[4];
            for (int i = 0; i < 4; i++)
                przebiegi[i] = new List<ObservableDataSource<SprezarkaPoint>>();

            // pierwsza linia to nagłówek
            for (int n = 1; n < linie.Length; n++)
            {
                string[] pola = linie[n].Split(';');
                // Every row needs exactly six fields; a trailing semicolon or a missing column
                // rejects the whole file.
                if (pola.Length != 6)
                    throw new FormatException();

                // The date must match the format exactly, including the seconds.
                DateTime data = DateTime.ParseExact(pola[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                // Pressure is parsed with the Polish culture, so the decimal separator is a comma,
                // e.g. "3,25" gives 3.25.
                cisnienie.Collection.Add(new PressurePoint(data, double.Parse(pola[1], kultura)));
                for (int i = 0; i < 4; i++)
                {
                    // A column accepts only 0 or its own compressor number, e.g. column S3 (i = 2)
                    // accepts 0 or 3. The number becomes the Y value, so each compressor draws at
                    // its own height.
                    int praca = int.Parse(pola[i + 2], CultureInfo.InvariantCulture);
                    if (praca == 0)
                    {
                        // A 0 ends the current run, so the next working row starts a new source
                        // and no line is drawn across the idle gap. For example, S1 values 1,1,0,1
                        // give two sources with 2 points and 1 point.
                        biezacy[i] = null;
                    }
                    else if (praca == i + 1)
                    {
                        if (biezacy[i] == null)
                        {
                            biezacy[i] = new ObservableDataSource<SprezarkaPoint>();
                            przebiegi[i].Add(biezacy[i]);
                        }
                        biezacy[i].Collection.Add(new SprezarkaPoint(data, praca));
                    }
                    else
                    {
                        throw new FormatException();
                    }
                }
            }

            // The mappings are set after all points are in. The X value comes from each chart's
            // own date axis conversion.
            cisnienie.SetXMapping(p => dateAxisCisnienie.ConvertToDouble(p.Date));
            cisnienie.SetYMapping(p => p.Pressure);
            plotterCisnienie.AddLineGraph(cisnienie, Colors.Green, 2);
            plotterCisnienie.LegendVisible = false;

            for (int i = 0; i < 4; i++)
            {
                foreach (ObservableDataSource<SprezarkaPoint> zrodlo in przebiegi[i])
                {
                    zrodlo.SetXMapping(p => dateAxisPraca.ConvertToDouble(p.Datetime));
                    zrodlo.SetYMapping(p => p.Praca);
                    // With a thickness of 30, each run draws as a wide band at its compressor's
                    // level.
                    plotterPraca.AddLineGraph(zrodlo, kolory[i], 30);
                }
            }
            plotterPraca.LegendVisible = false;
            // Only ticks 1–4 get a label (S1 to S4); every other tick gets a single space.
            sprezarkaAxis.LabelProvider.CustomFormatter = tickInfo => (tickInfo.Tick >= 1 && tickInfo.Tick <= 4) ? "S" + tickInfo.Tick : " ";
            plotterPraca.Viewport.Restrictions.Add(new WymuszenieOspionowaRestriction(0, 5));

            // Oś czasu obu wykresów sprzężona jak w oknie głównym; ciśnienie dopasowane na końcu obejmuje cały plik.
            plotterCisnienie.Viewport.zmienOsY += plotterPraca.Viewport.UstawOsY;
            plotterPraca.Viewport.zmienOsY += plotterCisnienie.Viewport.UstawOsY;
            plotterPraca.FitToView();
            plotterCisnienie.FitToView();
        }
    }
}
