/*
 * Runs the check. For each MAC address from Utility.GetMacAddress it sends one event through
 * BIEvent and collects the reply codes. Any CheckFailed marks the machine risky; any other code
 * except Success marks it unchecked. Risky takes priority over unchecked: only an unchecked result
 * with no risk keeps the user on this page to retry, and every other outcome opens Page3 with the
 * verdict.
 */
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

        /// <summary>
        /// The button stays disabled for the whole run and is enabled again only on the retry path.
        /// </summary>
        private async void CheckButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            bool IsRisky = false;
            bool IsUnchecked = false;
            P2CheckButton.IsEnabled = false;
            P2CheckButton.Content = "Analyzing";
            P2TextBlock.Text = "Analyzing your PC for the potential security risk.";
            List<string> MAC = Utility.GetMacAddress();
            foreach (string mac in MAC)
            {
                // Every MAC address is sent with the same fixed label.
                string id = "0123456789";

                var ret = await BIEvent.Instance.DoBILogEventAsync(mac, id);
                System.Threading.Thread.Sleep(100);

                if (ret == BusinessIntelligenceCollection.Collection.BIErrorCode.CheckFailed)
                {
                    IsRisky = true;
                }
                else if (ret != BusinessIntelligenceCollection.Collection.BIErrorCode.Success)
                {
                    IsUnchecked = true;
                }
            }

            Thread.Sleep(2000);
            // With no MAC addresses at all, both flags stay false and the page moves to Page3,
            // reporting no risk.
            if (IsUnchecked && !IsRisky)
            {
                P2TextBlock.Text = "The analysis could not be completed. Please check your Internet connection and try again.";
                P2CheckButton.Content = "Check";
                P2CheckButton.IsEnabled = true;
                return;
            }
            Page3 resultPage = new Page3(IsRisky);
            NavigationService.Navigate(resultPage);

        }
    }
}
