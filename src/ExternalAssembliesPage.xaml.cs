/*
 * Lets the user choose an external assemblies folder from an earlier installation to carry into
 * the new one. Prepare fills the list with a "Do not copy" entry, selected first, plus each
 * ExternalAssemblies folder that has a file or subfolder, found under install directories recorded
 * in the current user's registry. Continuing records the chosen folder on the loaded product,
 * unless the first entry is chosen. It then moves to the authorization page for demo-with-license
 * products and to the folder selector otherwise. In silent mode, and when the scan fails as a
 * whole, the page is passed over with no folder recorded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using InstInterface;
using System.IO;
using InstHostWpf.Services;
using Microsoft.Win32;
using SupportLib;

namespace InstHostWpf.Forms
{
    /// <summary>
    ///     ExternalAssembliesPage.xaml: codebehind logic
    /// </summary>
    public partial class ExternalAssembliesPage : Page, IPage
    {
        private PageControl control;
        /// <summary>
        /// Sentinel entry meaning no folder is copied; Button_Click compares the selection against
        /// it as text.
        /// </summary>
        private const string DO_NOT_COPY_ITEM = "Do not copy";

        public ExternalAssembliesPage()
        {
            InitializeComponent();
            title.Text = "Select folder with external assemblies";
            continueButton.Content = "Continue";
            messageLabel.Text = "Select folder which should be copied for using external assemblies in the installed version";
        }

        public ExternalAssembliesPage(PageControl control) : this()
        {
            this.control = control;
        }

        public void Continue()
        {
        }

        public void DoWork()
        {
        }
        public bool IsWorkNeeded()
        {
            return false;
        }

        public void Pause()
        {
        }

        public void Prepare(object param = null)
        {
            try
            {
                Folders.Items.Clear();
                Folders.Items.Add(DO_NOT_COPY_ITEM);
                // Selecting the sentinel first makes "Do not copy" the default, which silent mode
                // accepts at once.
                Folders.SelectedItem = Folders.Items[0];
                if (SilentInstallerService.IsSilentMode)
                {
                    // Silent mode continues straight away with the default, so no old folder is
                    // carried over and the registry is never read.
                    Button_Click(this, new RoutedEventArgs());
                    return;
                }
                // Scans HKCU Software\CyneRex, then each subkey, product key and version key,
                // reading InstallDir from the version key.
                var cynerexKey = Registry.CurrentUser.OpenSubKey("Software\\CyneRex");
                var cynerexSubKeys = RegistryActions.GetSubKeys(cynerexKey);
                foreach (var cynerexSubKey in cynerexSubKeys)
                {
                    var productKeys = RegistryActions.GetSubKeys(cynerexSubKey);
                    foreach (var productKey in productKeys)
                    {
                        var versionsKeys = RegistryActions.GetSubKeys(productKey);
                        foreach (var versionKey in versionsKeys)
                        {
                            try
                            {
                                var installDir = versionKey?.GetValue("InstallDir")?.ToString();
                                // Builds <InstallDir>\Progs\ExternalAssemblies\; for an InstallDir
                                // of C:\App that is C:\App\Progs\ExternalAssemblies\. A missing
                                // value is concatenated as an empty string.
                                var externalAssembliesFolder = string.Concat(installDir, "\\Progs",
                                    "\\ExternalAssemblies\\");
                                if (Directory.Exists(externalAssembliesFolder))
                                {
                                    // Only folders holding at least one file at any depth, or at
                                    // least one subfolder, are offered; empty folders are left
                                    // out.
                                    if (Directory.GetFiles(externalAssembliesFolder,
                                        "*.*", SearchOption.AllDirectories).Length != 0 ||
                                        Directory.GetDirectories(externalAssembliesFolder).Length != 0)
                                    {
                                        Folders.Items.Add(externalAssembliesFolder);
                                    }
                                }
                            }
                            catch (Exception e1)
                            {
                                // A version whose folder can't be read is logged and skipped, so
                                // one bad entry doesn't stop the scan of the others.
                                Logger.Write(string.Format(
                                    "Не удалось получить информацию о содержимом папки внешних сборок " +
                                    "для версии {0}",
                                    versionKey), e1);
                            }
                        }
                    }
                }
                Folders.Focus();
            }
            catch (Exception e)
            {
                // If the scan fails as a whole, the error is logged and the page is skipped, going
                // where Button_Click would go but without recording a folder.
                Logger.WriteE(
                    "Error preparing selection page ExternalAssemblies. Msg: " +
                    e.Message + " StackTrace: " + e.StackTrace);
                var product = InstructionLoader.GetInstance().product;
                if (product.GetCustomParam("IsDemoWithLicense") == "true")
                {
                    control.NextPage(PageName.AuthorizationPage);
                }
                else
                {
                    control.NextPage(PageName.FolderSelector);
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var prod = InstructionLoader.GetInstance().product;
            var folder = Folders.SelectedItem.ToString();
            // Choosing the sentinel leaves OldExternalAssembliesPath untouched.
            if (folder != DO_NOT_COPY_ITEM)
            {
                prod.OldExternalAssembliesPath = folder;
            }
            // The custom param must equal the exact string "true" to route to authorization; any
            // other value goes to the folder selector.
            if (prod.GetCustomParam("IsDemoWithLicense") == "true")
            {
                control.NextPage(PageName.AuthorizationPage);
            }
            else
            {
                control.NextPage(PageName.FolderSelector);
            }
        }

        /// <summary>
        /// Recolors list entries: newly selected ListItemsContainer items turn white with true
        /// passed, deselected ones turn black with false; entries of any other type, such as
        /// strings, are skipped by the null checks.
        /// </summary>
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
