/*
 * Plots one pressure-over-time series as a green line and exports its points to CSV. The window
 * keeps the data source passed in; Window_Loaded sets its date-axis X mapping and Pressure Y
 * mapping before adding the graph. Image saving, autoscroll and screenshot buttons mirror the
 * compressor window.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Research.DynamicDataDisplayM10.DataSources;
using System.Windows.Threading;
using Microsoft.Win32;
using System.IO;
using BrameRio.Model;
using System.Collections.ObjectModel;

namespace BrameRio.View
{
    /// <summary>
    /// Logika interakcji dla klasy PrzebiegCisnieniaWindow.xaml
    /// </summary>
    public partial class PrzebiegCisnieniaWindow : Window
    {
        /// <summary>
        /// The single series shown and exported; ZapiszPlikCSV reads its Collection directly, so
        /// the file holds every point in the source, not just the visible range.
        /// </summary>
        ObservableDataSource<PressurePoint> wykres;

        public PrzebiegCisnieniaWindow(ObservableDataSource<PressurePoint> w)
        {
            wykres = w;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // X uses the date axis conversion so points align with its time ticks.
            wykres.SetXMapping(x => dateAxis.ConvertToDouble(x.Date));
            wykres.SetYMapping(y => y.Pressure);
            // The refresh box starts at 300, the same default as the compressor window.
            TbxOdswiezanie.Text = "300";
            plotter.AddLineGraph(wykres, Colors.Green, 2);
            plotter.LegendVisible = false;
            plotter.Viewport.UzyjWidoczneSekundy = true;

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

            saveFileDialog.FileName = "cisnienie_" + DateTime.Now.ToString("yyyyMMdd_HHmm") + ".csv";
            saveFileDialog.FilterIndex = 1;

            // Display SaveFileDialog by calling ShowDialog method
            Nullable<bool> result = saveFileDialog.ShowDialog();

            //Get the path of specified file
            if (result == true)
            {
                string sciezka = saveFileDialog.FileName;
                try
                {
                    // Only IO and access errors are caught and shown; any other exception
                    // propagates to the caller.
                    ZapiszPlikCSV(wykres, sciezka);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    MessageBox.Show("Wystąpił błąd: " + ex.Message, "Zapis danych", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Writes a header and one line per point: timestamp as yyyy-MM-dd HH:mm:ss, a semicolon,
        /// then the pressure. It returns without writing if dane is null or the path is empty or
        /// has no extension; a missing directory is created first.
        /// </summary>
        public static void ZapiszPlikCSV(ObservableDataSource<PressurePoint> dane, string filePath)
        {
            // Proceed only if the filePath isn't null or empty, and has a valid file extension.
            if (dane == null) return;
            if (string.IsNullOrEmpty(filePath)) return;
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
                file.WriteLine("Data; Ciśnienie[bar]");
                StringBuilder sb = new StringBuilder();

                // An empty collection yields a file holding only the header line.
                for (int i = 0; i < dane.Collection.Count; i++)
                {
                    sb.Append(dane.Collection[i].Date.ToString("yyyy-MM-dd HH:mm:ss"));
                    sb.Append(";");
                    // F2 uses the current culture, so 3.456 becomes 3.46 or 3,46 depending on the
                    // decimal separator.
                    sb.AppendLine(dane.Collection[i].Pressure.ToString("F2"));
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
            // Same synthetic F11 KeyDown as the compressor window's screenshot button.
            var routedEvent = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.F11);
            routedEvent.RoutedEvent = KeyDownEvent;
            InputManager.Current.ProcessInput(routedEvent);


        }
    }
}
