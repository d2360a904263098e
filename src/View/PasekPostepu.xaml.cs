using System.Windows;
using System.Windows.Controls;

namespace BrameRio.View
{
    /// <summary>
    /// Logika interakcji dla klasy PasekPostepu.xaml
    /// </summary>
    public partial class PasekPostepu : Window
    {
        /// <summary>
        /// Only an indeterminate bar, so there is no progress value to set.
        /// </summary>
        public PasekPostepu()
        {
            InitializeComponent();
        }
    }
}
