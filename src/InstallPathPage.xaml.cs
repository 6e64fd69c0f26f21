/*
 * Lets the user pick an installation folder, checks it through the shared PathValidationService
 * and chooses the next page when Continue is pressed. Prepare sets a default folder and fetches
 * the service. Every text change pushes the box text into the service, and the resulting path
 * state sets the error label and enables or disables Continue. On confirm, the validated path is
 * stored in InstructionLoader, and the product's name, status and custom params pick Login,
 * PageName.EA, Installation or InstallationMode. In silent mode DoWork copies the supplied path
 * and confirms on its own when the button is enabled.
 */
using InstInterface;
using InstHostWpf.Services;
using Microsoft.Win32;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Forms;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Interaction logic for InstallPathPage.xaml
    /// </summary>
    public partial class InstallPathPage : Page, IPage
    {
        PageControl control;
        PageName id;
        /// <summary>
        /// Null until Prepare fetches the shared instance, so PathValidation skips any TextChanged
        /// raised before then.
        /// </summary>
        PathValidationService service;

        /// <summary>
        /// True only in silent mode, the one case in which DoWork does anything.
        /// </summary>
        public bool IsWorkNeeded()
        {
            return SilentInstallerService.IsSilentMode;
        }

        public InstallPathPage()
        {
            InitializeComponent();
            title.Text = "Select installation path";
            messageLabel.Text = "*The path may only contain Latin alphabet symbols";
            ChooseButton.Content = "Select...";
            continueButton.Content = "Continue";
        }

        public InstallPathPage(PageControl control) : this()
        {
            this.control = control;
            this.id = PageName.InstallPath;
            // Stays hidden until PathValidation meets an Incorrect or NotEnoughMemory state.
            this.errorLabel.Visibility = Visibility.Hidden;
        }

        public void DoWork()
        {
            if (SilentInstallerService.IsSilentMode)
            {
                // Runs on the page's dispatcher because it reads and sets the path box and
                // buttons.
                Dispatcher.Invoke(new Action(() =>
                {
                    if (!string.IsNullOrEmpty(SilentInstallerService.InputInstallPath))
                    {
                        // When the text changes, this raises PathLabel_TextChanged, so validation
                        // has already set continueButton.IsEnabled before the check below.
                        PathLabel.Text = SilentInstallerService.InputInstallPath;
                    }

                    // A path that fails validation leaves the button disabled, and silent mode
                    // then stops here without confirming.
                    if (continueButton.IsEnabled)
                    {
                        ConfirmButton_Click(this, new RoutedEventArgs());
                    }
                }));
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Stores service.Path, the last text handed to the validator; InstallationPage later
            // reads ChoosenPath for updates and uninstalls.
            InstructionLoader.GetInstance().ChoosenPath = service.Path;

            IProductInstallInstruction product = InstructionLoader.GetInstance().product;
            String productName = product.ProductDescription.Name;
            ProductInstructionStatusEnum productStatus = InstructionLoader.GetInstance().product.Status;

            // When the product name contains any of the four listed names and the status is
            // Install, routing ends here: PageName.EA if NeedShowEaPage finds files, otherwise
            // Login. The demo params below are never checked for these products.
            if ((productName.Contains("ZenviRex") || productName.Contains("NortaRia")
                || productName.Contains("JalveLia") || productName.Contains("ProjectMaker")) && productStatus == ProductInstructionStatusEnum.Install)
            {
                if (NeedShowEaPage())
                {
                    control.NextPage(PageName.EA, null);
                    return;
                }
                else
                {
                    control.NextPage(PageName.Login, null);
                    return;
                }
            }

            // Custom params match only the exact string "true", so "True" or a missing param falls
            // through. IsFreeDemo is tested first and goes straight to Installation, skipping
            // login.
            if (InstructionLoader.GetInstance().product.GetCustomParam("IsFreeDemo") == "true")
            {
                control.NextPage(PageName.Installation, null);
                return;
            }

            if (product.GetCustomParam("IsDemoWithLicense") == "true")
            {
                control.NextPage(PageName.InstallationMode, null);
                return;
            }

            // A product that matched none of the cases above goes to the login page first.
            control.NextPage(PageName.Login, null);
        }

        /// <summary>
        /// True once any HKCU Software\CyneRex\&lt;x&gt;\&lt;y&gt;\&lt;z&gt; key has an InstallDir
        /// whose Progs\ExternalAssemblies folder holds at least one file, searched recursively.
        /// </summary>
        private bool NeedShowEaPage()
        {
            try
            {
                // Walks three levels of subkeys and checks the InstallDir value of each
                // third-level key.
                var keySoftwareCyneRex = Registry.CurrentUser.OpenSubKey("Software\\CyneRex");
                var keyArray = RegistryActions.GetSubKeys(keySoftwareCyneRex);

                foreach (var key in keyArray)
                {
                    var keyProductArray = RegistryActions.GetSubKeys(key);

                    foreach (var keyProduct in keyProductArray)
                    {
                        var keyVersionArray = RegistryActions.GetSubKeys(keyProduct);

                        foreach (var keyVersion in keyVersionArray)
                        {
                            var externalAssembliesFolder = keyVersion?.GetValue("InstallDir")?.ToString() + "\\Progs\\ExternalAssemblies\\";

                            if (Directory.Exists(externalAssembliesFolder))
                            {
                                // Any file in the folder or any of its subfolders counts, and the
                                // first match ends the whole search.
                                if (Directory.GetFiles(externalAssembliesFolder, "*.*", SearchOption.AllDirectories).Length > 0)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                // Any exception during the walk is logged and counts as no files, so the caller
                // routes to Login.
                Logger.WriteE($"Error preparing selection page ExternalAssemblies. Msg: {e.Message} StackTrace: {e.StackTrace}");
                return false;
            }
        }

        private void ChooseButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("Initializing directory dialogue");
            try
            {
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                dialog.Description = "Select installation directory";
                // Cancelling the dialog leaves the current path and its validation state
                // unchanged.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Assigning the text triggers PathLabel_TextChanged and so revalidates the new
                    // folder.
                    PathLabel.Text = dialog.SelectedPath;                    
                }
            }
            catch (Exception ex)
            {
                // A failure to open the dialog is logged and passed to the controller's
                // ExitWithError.
                Logger.Write("Initialization  error", ex);
                control.ExitWithError();
            }
        }

        private void PathLabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            PathValidation();
        }

        private void PathValidation()
        {
            if (service != null)
            {
                // The service derives CurrentPathState from the path assigned here, so the switch
                // reflects the current box text.
                service.Path = PathLabel.Text;
                switch (service.CurrentPathState)
                {
                    // A folder that does not exist yet enables Continue just as Correct does. Only
                    // Incorrect and NotEnoughMemory disable it, and any other state leaves the
                    // controls as they were.
                    case PathState.FolderNotFound:
                        this.errorLabel.Visibility = Visibility.Hidden;
                        this.continueButton.IsEnabled = true;
                        break;
                    case PathState.Correct:
                        this.errorLabel.Visibility = Visibility.Hidden;
                        this.continueButton.IsEnabled = true;
                        break;
                    case PathState.Incorrect:
                        this.errorLabel.Content = "Invalid path";
                        this.errorLabel.Visibility = Visibility.Visible;
                        this.continueButton.IsEnabled = false;
                        break;
                    case PathState.NotEnoughMemory:
                        this.errorLabel.Content = "Not enough memory on disc";
                        this.errorLabel.Visibility = Visibility.Visible;
                        this.continueButton.IsEnabled = false;
                        break;
                }
            }
        }

        public void Pause() { }

        public void Continue() { }

        public void Prepare(object param = null)
        {
            this.errorLabel.Visibility = Visibility.Hidden;
            // Each visit resets the box to the default folder and replaces any earlier choice.
            PathLabel.Text = @"C:\Program Files\CyneRex";

            service = PathValidationService.GetInstance();
            // Disabled first, so Continue comes back only if the default path passes the check
            // below.
            continueButton.IsEnabled = false;

            // Called explicitly because on the first visit the text above was assigned while
            // service was still null. Also, no TextChanged fires if the text did not change.
            PathValidation();    
        }
    }
}
