/*
 * Lets the user pick which license to fetch and whether to activate it for this computer. Prepare
 * lists the accessibilities from AuthorizationService and preselects the cheapest. Button_Click
 * requests licenses for the selection, then moves on to assembly selection or, on failure, to a
 * repeatable error page whose Redo returns here. In silent mode DoWork follows the same path
 * without input, taking the activation choice and an optional sale id from SilentInstallerService.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using InstInterface;
using InstGlobal;
using System.Windows.Threading;
using SupportLib;
using InstHostWpf.Services;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Логика взаимодействия для LicensePage.xaml
    /// </summary>
    public partial class LicensePage : Page, IPage
    {
        private PageControl control;
        public LicensePage()
        {
            InitializeComponent();
            title.Text = "Select the license";
            continueButton.Content = "Continue";
            messageLabel.Text = "Select a license for which you want to activate hardware";

        }

        public LicensePage(PageControl control) : this()
        {
            this.control = control;
        }

        public void Continue()
        {
        }

        public void DoWork()
        {
            // Runs on the UI thread through Dispatcher.Invoke because it reads and changes the
            // list and checkbox.
            Dispatcher.Invoke(new Action(() =>
           {
               activateHardware.IsChecked = SilentInstallerService.ActivateHardware;
               // With a sale id, the license whose Sale.Id matches is selected; without one, the
               // cheapest license chosen in Prepare is kept.
               if (!string.IsNullOrEmpty(SilentInstallerService.SaleID))
               {
                   object foundLicense = null;
                   foreach (var license in Licenses.Items)
                   {
                       var listItem = license as ListItemsContainer;
                       if (listItem?.License.Sale.Id == SilentInstallerService.SaleID)
                       {
                           foundLicense = license;
                           break;
                       }
                   }
                   if (foundLicense != null)
                   {
                       Licenses.SelectedItem = foundLicense;
                   }
                   else
                   {
                       // An unknown sale id ends the silent install with an error instead of
                       // continuing with some other license.
                       SilentInstallerService.ExitWithError(
                           $"Лицензия с SaleId \"{SilentInstallerService.SaleID}\" не найдена.",
                           false);
                       return;
                   }
               }

               Button_Click(this, new RoutedEventArgs());
           }));
        }
        public bool IsWorkNeeded()
        {
            // Work is needed only in silent mode, where DoWork makes the choice for the user.
            return SilentInstallerService.IsSilentMode;
        }
        public void Pause()
        {
        }

        public void Prepare(object param = null)
        {
            Licenses.Items.Clear();
            var items = new List<ListItemsContainer>();
            foreach (var license in
                AuthorizationService.GetInstance().Accessibilities)
            {
                var container = new ListItemsContainer(license);
                items.Add(container);
                Licenses.Items.Add(container);
            }
            // Only the helper list is sorted, ascending by Cost, so the on-screen order stays as
            // AuthorizationService returned it while the cheapest item is selected: for costs 30,
            // 10 and 20, the item costing 10 is selected. With no accessibilities, items[0]
            // throws.
            items.Sort((item1, item2) => item1.License.Cost - item2.License.Cost);
            Licenses.SelectedItem = items[0];
            Licenses.Focus();
            items.Clear();
            activateHardware.Content = "Activate a license for this computer (" + Environment.MachineName + ")";
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaleHardwareAccessibility license = (Licenses.SelectedItem as ListItemsContainer).License;
            // An indeterminate checkbox counts as activating the license.
            license.Sale.NeedActivate = activateHardware.IsChecked ?? true;
            AuthorizationService.GetInstance().GetLicenses(license);
            // ErrorCode after GetLicenses decides the next page; the error page is marked
            // repeatable so its Redo button comes back to this page.
            if (AuthorizationService.GetInstance().ErrorCode == ErrCode.None)
            {
                control.NextPage(PageName.AssemblySelector);
            }
            else
            {
                control.ErrorPage(PageName.LicensePage,
                new ErrorPageInfo { IsRepeatable = true, Message = "The license was not obtained", Title = "Error obtaining license" });

            }
        }
        private void Licenses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            for (var i = 0; i < e.AddedItems.Count; i++)
            {
                var item = e.AddedItems[i] as ListItemsContainer;
                item?.SetColor(Brushes.White, true);
            }

            for (var i = 0; i < e.RemovedItems.Count; i++)
            {
                var item = e.RemovedItems[i] as ListItemsContainer;
                item?.SetColor(Brushes.Black, false);
            }
        }
    }
}
