/*
 * Edits the serial connection settings. The constructor lists the serial ports present on the
 * machine and preselects the saved port, baud rate button, Modbus ID and refresh period from the
 * application settings. The window is its own DataContext, so IDModbus and Odswiezanie hold the
 * edited values until the OK handler writes everything back and saves the settings.
 */
using BrameRio.Helpers;
using BrameRio.Properties;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace BrameRio.View
{
    /// <summary>
    /// Interaction logic for KonfPolaczWindow.xaml
    /// </summary>
    public partial class KonfPolaczWindow
    {
        Properties.Settings Konfiguracja = Properties.Settings.Default;
        string[] nazwyPortów;
        /// <summary>
        /// Out-of-range values throw ArgumentException and leave the held ID unchanged.
        /// </summary>
        public int IDModbus
        {
            get { return _idModbus; }
            set
            {
                if (value >= 1 && value <= 255)
                {
                    _idModbus = value;
                }
                else
                    throw new ArgumentException("Poprawny zakres to 1...255");
            }
        }


        /// <summary>
        /// Filled straight from the settings in the constructor, bypassing the range checks in the
        /// setters.
        /// </summary>
        int _idModbus, _odswiezanie; //tymczasowe przechowywanie IDModbus i Odswiezanie
        public int Odswiezanie
        {
            get { return _odswiezanie; }
            set
            {
                if (value >= 1 && value <= 600)
                {
                    _odswiezanie = value;
                }
                else
                    throw new ArgumentException("Poprawny zakres to 1...600");
            }
        }

        public KonfPolaczWindow()
        {
            InitializeComponent();
            DataContext = this;
            nazwyPortów = SerialPort.GetPortNames();
            portyListbox.ItemsSource = nazwyPortów;

            var rbtn = new RadioButton[] { rbt2400, rbt4800, rbt9600, rbt19200 };
            foreach (RadioButton r in rbtn)
            {
                // Matches by text, so a saved rate of 9600 checks the button whose content is
                // "9600". If no content matches, no button is checked.
                if ((string)r.Content == Konfiguracja.Baudrate.ToString())
                {
                    r.IsChecked = true;
                    break;
                }
            }

            _idModbus = Konfiguracja.IDmodbus;
            // Settings hold milliseconds and the division is integer, so 2500 becomes 2 seconds.
            _odswiezanie = Konfiguracja.Odswiezanie / 1000;
         


            var portLista = new List<string>(nazwyPortów);
            if (portLista.Contains(Konfiguracja.PortSzeregowy))
            {
                portyListbox.SelectedValue = Konfiguracja.PortSzeregowy;
            }
            else
            {
                // If the saved port is absent and exactly one port exists, that port is
                // preselected; otherwise nothing is selected.
                if (portLista.Count == 1)
                    portyListbox.SelectedValue = portLista[0];
            }

        }

        private void konfpolaczokBtn_Click(object sender, RoutedEventArgs e)
        {

            var rbtn = new RadioButton[] { rbt2400, rbt4800, rbt9600, rbt19200 };
            var predkosci = new int[] { 2400, 4800, 9600, 19200 };
            // If no button is checked, the saved baud rate stays as it was.
            for (int i = 0; i < rbtn.Length; ++i)
            {
                if (rbtn[i].IsChecked == true)
                    Konfiguracja.Baudrate = predkosci[i];
            }


            Konfiguracja.IDmodbus = IDModbus; 
            // Seconds go back to milliseconds, so 5 is stored as 5000.
            Konfiguracja.Odswiezanie = Odswiezanie * 1000;
            // Without a selection, the previously saved port is kept.
            if (portyListbox.SelectedItem != null)
                Konfiguracja.PortSzeregowy = portyListbox.SelectedItem.ToString();
            Konfiguracja.Save();
            this.Close();
        }

    }

}
