/*
 * Shows the verdict passed in by Page2 and closes the whole application window through the static
 * MainWindow reference.
 */
using System.Windows;
using System.Windows.Controls;

namespace AluCheckTool.Pages
{
    /// <summary>
    /// Page3.xaml 的互動邏輯
    /// </summary>
    public partial class Page3 : Page
    {
        /// <summary>
        /// true shows the risk message with its notes; false shows the all-clear text.
        /// </summary>
        public Page3(bool IsRisky)
        {
            InitializeComponent();
            if(IsRisky)
            {
                P3ResultBlock.Text = "Important: A potential security risk has been found. Please contact BRIVERIA customer service immediately.\n\n";
                P3ResultBlock.Text += "*Note:\n";
                P3ResultBlock.Text += "1. BRIVERIA Security Diagnostic Tool analyzes the MAC address on your device.\n";
                P3ResultBlock.Text += "2. Ignore this message if you have reinstalled your Operating System as this action will have already removed the potential security risk.";
            }
            else
            {
                P3ResultBlock.Text = "Good news: Your PC is not affected by the potential security risk.";
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Depends on MainWindow having set mainwindows in its constructor; the page holds no
            // window reference of its own.
            MainWindow.mainwindows.Close();
        }
    }
}
