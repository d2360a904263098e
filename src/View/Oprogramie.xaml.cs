/*
 * Window code-behind whose only logic opens a clicked hyperlink's address in a new process,
 * ignoring any launch failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;

namespace BrameRio.View
{
    /// <summary>
    /// Logika interakcji dla klasy Oprogramie.xaml
    /// </summary>
    public partial class Oprogramie : Window
    {
        public Oprogramie()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            }
            catch (Exception)
            {
                // do nothing
            }

            // Set even when the launch failed, so the event stops routing either way.
            e.Handled = true;
        }
    }
}
