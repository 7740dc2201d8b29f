using System.Windows;

namespace DetectorTools
{
    /// <summary>
    /// Interaction logic for App.xaml: the program starts with MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
