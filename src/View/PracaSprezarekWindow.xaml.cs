/*
 * Plots each compressor's operation over time as line graphs, one colour per compressor, and
 * exports the archived samples to CSV. The constructor takes live per-compressor stacks of data
 * sources plus archive lists. Window_Loaded maps and plots every source already present, names the
 * Y ticks 1 to 4 after compressors and restricts the view. PojawilSieNowyWykres adds later sources
 * the same way. Saving data writes the archive lists, not the plotted sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Research.DynamicDataDisplayM10.DataSources;
using Microsoft.Win32;
using System.IO;
using System.Windows.Threading;
using BrameRio.Helpers;
using BrameRio.Model;
using System.Collections;

namespace BrameRio.View
{
    /// <summary>
    /// Logika interakcji dla klasy PracaSprezarekWindow.xaml
    /// </summary>
    public partial class PracaSprezarekWindow : Window
    {
        /// <summary>
        /// Indexed by compressor from 0; each stack holds the sources drawn for that compressor,
        /// and a null entry is skipped when plotting.
        /// </summary>
        Stack<ObservableDataSource<SprezarkaPoint>>[] pracaSprezarki;
        /// <summary>
        /// Archive samples per compressor; ZapiszPlikCSV reads lists 0 to 3 side by side by
        /// position, so their entries must line up.
        /// </summary>
        List<SprezarkaPoint>[] pracaSprezarkiArch;
        /// <summary>
        /// Colour by compressor index, so only indices 0 to 3 can be plotted; a fifth stack or a
        /// sprezarka of 4 would index past this array.
        /// </summary>
        Color[] kolory = { Colors.Green, Colors.Blue, Colors.MediumVioletRed, Colors.Gray };
        

        public PracaSprezarekWindow(Stack<ObservableDataSource<SprezarkaPoint>>[] w, List<SprezarkaPoint>[] wArch)
        {
            pracaSprezarki = w;
            pracaSprezarkiArch = wArch;
            InitializeComponent();
            DataContext = this;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
          for (int i = 0; i < pracaSprezarki.Length; i++)
          {
              if(pracaSprezarki[i] != null)
              {
                  foreach (ObservableDataSource<SprezarkaPoint> d in pracaSprezarki[i])
                  {
                      // X goes through the date axis conversion so points align with its time
                      // ticks; Y is Praca, read against the compressor tick labels.
                      d.SetXMapping(x => dateAxis.ConvertToDouble(x.Datetime));
                      d.SetYMapping(y => y.Praca);
                      plotter.AddLineGraph(d, kolory[i], 30);

                  }
              }
          }
            TbxOdswiezanie.Text = "300";
            plotter.LegendVisible = false;
            // Only ticks at exactly 1, 2, 3 and 4 get a compressor name; every other tick prints a
            // blank, so intermediate ticks show no text.
            sprezarkaAxis.LabelProvider.CustomFormatter = tickInfo =>
            {
                switch (tickInfo.Tick)
                {
                    case 1:
                        return "Sprężarka 1";
                    case 2:
                        return "Sprężarka 2";
                    case 3:
                        return "Sprężarka 3";
                    case 4:
                        return "Sprężarka 4";
                    default:
                        return " ";
                }
            };
           

            plotter.FitToView();
            double yMin = 0;
            double yMax = 5;

            // Restricts the viewport with the range 0 to 5, leaving one unit of margin below tick
            // 1 and above tick 4.
            plotter.Viewport.Restrictions.Add(new WymuszenieOspionowaRestriction(
                            yMin,
                            yMax));
            plotter.Viewport.UzyjWidoczneSekundy = true;
        }

        /// <summary>
        /// Called for a source that appears after the window is open; applies the same mappings,
        /// colour and thickness as Window_Loaded, with sprezarka 0-based like the colour table.
        /// </summary>
        public void PojawilSieNowyWykres(ObservableDataSource<SprezarkaPoint> nowaKolekcja, int sprezarka)
        {
            nowaKolekcja.SetXMapping(x => dateAxis.ConvertToDouble(x.Datetime));
            nowaKolekcja.SetYMapping(y => y.Praca);
            plotter.AddLineGraph(nowaKolekcja, kolory[sprezarka], 30);
            plotter.LegendVisible = false;
        }

        private void ZapiszObraz_Click(object sender, RoutedEventArgs e)
        {
            plotter.KeyboardNavigation.ZapiszWykres();
        }

        private void ZapiszDane_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            // Set filter for file extension and default file extension
            saveFileDialog.Filter = "CSV (*.csv)|*.csv|All files (*.*)|*.*";

            saveFileDialog.FileName = "pracasprezarek_" + DateTime.Now.ToString("yyyyMMdd_HHmm") + ".csv";
            saveFileDialog.FilterIndex = 1;

            // Display SaveFileDialog by calling ShowDialog method
            Nullable<bool> result = saveFileDialog.ShowDialog();

            //Get the path of specified file
            if (result == true)
            {
                string sciezka = saveFileDialog.FileName;
                try
                {
                    ZapiszPlikCSV(pracaSprezarkiArch, sciezka);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    MessageBox.Show("Wystąpił błąd: " + ex.Message, "Zapis danych", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Writes a header, then per sample the date and the Praca value of compressors 1 to 4,
        /// semicolon separated. Rows follow dane[0], so dane needs at least four lists, each at
        /// least that long; it returns without writing if dane or any list is null.
        /// </summary>
        public static void ZapiszPlikCSV(List<SprezarkaPoint>[] dane, string filePath)
        {
            // Proceed only if the filePath isn't null or empty, and has a valid file extension.
            if (dane == null) return;
            foreach (List<SprezarkaPoint> d in dane)
            {
                if (d == null) return;
            }
            if (string.IsNullOrEmpty(filePath)) return;
            // A path such as "dane." gets the extension "." which trims to empty, so it is
            // rejected as well.
            if (string.IsNullOrEmpty(System.IO.Path.GetExtension(filePath).TrimStart('.'))) return;

            // Check to make sure the directory exists, otherwise create it.
            string directory = System.IO.Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Overwrite the file if it already exists.
            using (StreamWriter file = new StreamWriter(filePath, false, Encoding.GetEncoding("Windows-1250")))
            {
                if (file == null) return;
                file.WriteLine("Data; Sprężarka 1;Sprężarka 2;Sprężarka 3;Sprężarka 4");
                StringBuilder sb = new StringBuilder();

                // Example: if dane[0] has 3 samples, 3 lines are written and dane[1] to dane[3]
                // are read at positions 0 to 2 only; extra entries in them are ignored.
                for (int i = 0; i < dane[0].Count; i++)
                {
                    sb.Append(dane[0][i].Datetime.ToString("yyyy-MM-dd HH:mm:ss"));
                    sb.Append(";");
                    sb.Append(dane[0][i].Praca.ToString());
                    sb.Append(";");
                    sb.Append(dane[1][i].Praca.ToString());
                    sb.Append(";");
                    sb.Append(dane[2][i].Praca.ToString());
                    sb.Append(";");
                    sb.AppendLine(dane[3][i].Praca.ToString());

                }

                file.Write(sb);
            }
        }


        private void Autoprzewijanie_Click(object sender, RoutedEventArgs e)
        {
            plotter.Viewport.FitToView();
        }

        private void Screenshot_Click(object sender, RoutedEventArgs e)
        {
            // Builds a synthetic F11 KeyDown with timestamp 0 and feeds it to the input manager,
            // so this button acts as if F11 were pressed in this window.
            var routedEvent = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.F11);
            routedEvent.RoutedEvent = KeyDownEvent;
            InputManager.Current.ProcessInput(routedEvent);
        }
    }
}
