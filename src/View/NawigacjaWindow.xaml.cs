/*
 * Dialog window that closes when Escape or Enter is pressed, with no other behaviour in its code.
 */
using System.Windows;
using System.Windows.Input;

namespace BrameRio.View
{
    public partial class NawigacjaWindow : Window
    {
        public NawigacjaWindow()
        {
            InitializeComponent();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Return)
                Close();
        }
    }
}
