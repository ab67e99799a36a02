namespace Configuration
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml: the tool starts by opening MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
