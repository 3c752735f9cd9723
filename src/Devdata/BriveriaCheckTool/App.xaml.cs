using System.Windows;

namespace AluCheckTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Empty handler: exiting the application runs no extra steps here.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
        }
    }
}
