using System.Windows;

namespace BrameRio
{
    /// <summary>
    /// Aplikacja: otwiera MainWindow, które przed sobą sprawdza licencję
    /// </summary>
    public partial class App : Application
    {
    }
}
