/*
 * Sets up the main window and uses WMI to check whether any Win32_ComputerSystem instance reports
 * the expected manufacturer; if none does, it shows a message and closes the window. It then logs
 * machine details through BIEvent. The static mainwindows field lets pages close the window later.
 */
using System.Management;
using System.Windows;

namespace AluCheckTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow mainwindows=null;

        public MainWindow()
        {
            InitializeComponent();
            this.ResizeMode = ResizeMode.CanMinimize;
            mainwindows = this;

            bool isBriveriaPC = false;
            try
            {
                ManagementClass mgmtClass = new ManagementClass("Win32_ComputerSystem");
                if (mgmtClass.GetInstances().Count != 0)
                {
                    foreach (ManagementObject item in mgmtClass.GetInstances())
                    {
                        // The match ignores case by upper-casing before Contains; a null
                        // Manufacturer throws, and the catch leaves the flag false.
                        if (item["Manufacturer"].ToString().ToUpper().Contains("BRIVERIA")) {
                            isBriveriaPC = true;
                                    }
                    }
                }
            }
            catch
            {
            }

            if (!isBriveriaPC)
            {
                MessageBox.Show("This program is only to be used for BRIVERIA Notebooks", "BRIVERIA Security Diagnostic Tool");
                this.Close();
            }
            // Kept in its own try so a logging failure cannot stop the window from loading.
            try
            {
                BIEvent.Instance.BIInit();
            }
            catch
            {

            }
        }
    }
}
