using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace AluCheckTool.Pages
{
    /// <summary>
    /// Page2.xaml 的互動邏輯
    /// </summary>
    public partial class Page2 : Page
    {
        public Page2()
        {
            InitializeComponent();
        }

        private async void CheckButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            bool IsRisky = false;
            P2CheckButton.IsEnabled = false;
            P2CheckButton.Content = "Analyzing";
            P2TextBlock.Text = "Analyzing your PC for the potential security risk.";
            List<string> MAC = Utility.GetMacAddress();
            foreach (string mac in MAC)
            {
                string id = "0123456789";

                var ret = await BIEvent.Instance.DoBILogEventAsync(mac, id);
                System.Threading.Thread.Sleep(100);

                if (ret == BusinessIntelligenceCollection.Collection.BIErrorCode.CheckFailed)
                {
                    IsRisky = true;
                }
            }

            Thread.Sleep(2000);
            Page3 receptpage = new Page3(IsRisky);
            NavigationService.Navigate(receptpage);

        }
    }
}
