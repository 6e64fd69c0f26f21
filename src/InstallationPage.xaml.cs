/*
 * Runs the product's install, update, repair or uninstall on a background thread and shows its
 * progress and outcome. Prepare takes the product from InstructionLoader, picks the path and the
 * mode from its status, and writes the label, shrinking the font until the text fits. DoWork
 * starts a worker that calls product.Install or product.Uninstall and passes this page as the
 * processor. The product then reports back through ReportProgress, InstallProcessError and
 * InstallProcessDone, which lead to the Success page or the controller's error page. Pause and
 * Continue suspend and resume that worker while the window asks whether to close.
 */
using InstInterface;
using InstHostWpf.Services;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Interaction logic for InstallationPage.xaml
    /// </summary>
    public partial class InstallationPage : Page, IPage, IProductInstallInstructionProcessor
    {
        private PageControl control;
        private PageName id;
        /// <summary>
        /// Makes InstallProcessError act only on the first error of a run; Prepare clears it.
        /// </summary>
        private bool abortPending = false;
        private String installPath;
        /// <summary>
        /// Set by Prepare; DoWork, ResetState and SendErrorMessage read it.
        /// </summary>
        private IProductInstallInstruction product;

        public AuthorizationService authorizationService;
        private bool isSuccess = false;
        /// <summary>
        /// Set by InstallProcessError and shown by InstallProcessDone when a run fails without a
        /// user abort.
        /// </summary>
        private string lastErrorMessage;
        /// <summary>
        /// Install wording by default; Prepare switches both this and reverseType to removal
        /// wording for an Uninstall product.
        /// </summary>
        private string errorType;
        private string reverseType;
        private bool uninstallMode = false;

        public String InstallPath
        {
            get { return installPath; }
            set { installPath = value; }
        }

        public String ChosenPath { get; set; }

        /// <summary>
        /// Set by the window when the user confirms closing mid-install; InstallProcessDone then
        /// reports an interruption and offers a retry.
        /// </summary>
        public bool IsAbortedByUser { get; set; }

        /// <summary>
        /// Null until DoWork runs, which is why Pause and Continue use null-conditional calls.
        /// </summary>
        private Thread installThread;

        public bool IsWorkNeeded()
        {
            return true;
        }


        /// <summary>
        /// Starts the install, or the uninstall in the folder chosen on the path page, on a
        /// background thread that reports back through this page.
        /// </summary>
        public void DoWork()
        {
            string path = uninstallMode ? InstructionLoader.GetInstance().ChoosenPath : InstallPath;
            installThread = new Thread(() =>
            {
                if (uninstallMode)
                {
                    product.Uninstall(path, this);
                }
                else
                {
                    product.Install(path, this);
                }
            });
            // Marked as background so the worker does not keep the process alive once the
            // foreground threads end.
            installThread.IsBackground = true;
            installThread.Start();
        }

        public InstallationPage()
        {
            InitializeComponent();
            messageLabel.Text = "Please wait. Everything will be ready in a couple of minutes!";
            errorType = "Installation error";
            reverseType = "Reverting installation";
        }

        public InstallationPage(PageControl control) : this()
        {
            this.control = control;
            id = PageName.Installation;
        }

        public void ReportProgress(String operationName, int progressState, bool writeToLog = true)
        {
            // Called from the worker, so only progressState is used. It is posted to the UI thread
            // without waiting and written to the bar as it is, clamped by the bar to its own
            // Minimum and Maximum.
            Dispatcher.BeginInvoke(new Action(() => { ProgressBar.Value = progressState; }));
        }

        public void InstallProcessError(String errorTitle, string errorMessage)
        {
            if (abortPending)
                return;
            // Set before anything else, so errors reported while this one is being handled are
            // dropped.
            abortPending = true;
            try
            {
                //revert the changes
                string completeMessage = errorTitle + (String.IsNullOrEmpty(errorMessage) ? "" : ": \n" + errorMessage);
                // Example: title "Copy failed" with message "disk full" gives "Copy failed: ", a
                // newline, then "disk full". An empty or null message leaves the title alone. The
                // text is kept for InstallProcessDone.
                lastErrorMessage = completeMessage;
                Logger.Write("Reverting installation");

                // BeginInvoke queues the error page on the UI thread without waiting, so the
                // worker goes on and can still call InstallProcessDone.
                Dispatcher.BeginInvoke(new Action(() => {
                    SendErrorMessage(reverseType, completeMessage, false);
                }));
            }
            catch (Exception e)
            {
                SendErrorMessage("Revert error", e.Message, false, e);
            }
        }

        public void InstallProcessDone(bool isSuccess)
        {
            this.isSuccess = isSuccess;
            if (isSuccess)
            {
                // Success goes straight to the Success page with no reset.
                control.NextPage(PageName.Success, null);
            }
            else
            {
                // A user abort gives a repeatable error. Any other failure is not repeatable and
                // reuses the message saved by InstallProcessError.
                if (!IsAbortedByUser)
                {
                    SendErrorMessage("Installation error", lastErrorMessage, false, null);                    
                }
                else
                {
                    SendErrorMessage("Installation error", "Interrupted by user", true, null);
                }
                // Runs after the error page is requested; it clears licenses and restores the
                // progress bar.
                ResetState();                
            }
        }

        void SendErrorMessage(string loggerMessage, String errorMessage, bool isRepeatable, Exception exception = null)
        {
            Logger.Write(loggerMessage, exception);
            // The title joins errorType and the product name, for example "Installation error"
            // followed by the name, so product must already be set by Prepare.
            control.ErrorPage(this.id, new ErrorPageInfo { Title = String.Format("{0} {1}", errorType, product.ProductDescription.Name), Message = errorMessage, IsRepeatable = isRepeatable });
        }

        public void ResetState()
        {
            IsAbortedByUser = false;
            // Clears the product's licenses so a following run starts without them.
            product.Licenses.Clear();
            ProductDescription productDescription = product.ProductDescription;

            // Invoke blocks until the UI thread has reset the bar colour, the value and the label.
            Dispatcher.Invoke(new Action(() =>
           {
               this.ProgressBar.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 70, 140, 210));
               this.ProgressBar.Value = 0;
               productInfoLabel.Text = String.Format("Installing {0}: {1}, v. {2}", productDescription.Name, productDescription.Locale, productDescription.Version);
           }));
        }

        public void Pause()
        {
            // Suspends the worker while the window's close confirmation is open; Continue resumes
            // it.
            installThread?.Suspend();
        }
        public void Continue()
        {
            installThread?.Resume();
        }

        public void Prepare(object param = null)
        {
            // A new run can report errors again and is not flagged as a user abort.
            abortPending = false;
            IsAbortedByUser = false;

            try
            {
                authorizationService = AuthorizationService.GetInstance();
                product = InstructionLoader.GetInstance().product;
                authorizationService.CurrentProduct = product;
                ProductDescription productDescription = product.ProductDescription;
                productInfoLabel.Text = String.Format("Installing {0}: {1}, v. {2}", productDescription.Name, productDescription.Locale, productDescription.Version);
                // The status picks the path source. Install takes the validated path and Update
                // the path stored in InstructionLoader. Uninstall leaves InstallPath alone because
                // DoWork reads ChoosenPath. Repair replaces InstallPath only when a silent path
                // was supplied.
                if (product.Status == ProductInstructionStatusEnum.Install)
                {
                    InstallPath = PathValidationService.GetInstance().Path;
                    uninstallMode = false;
                }
                else if (product.Status == ProductInstructionStatusEnum.Update)
                {
                    InstallPath = InstructionLoader.GetInstance().ChoosenPath;
                    uninstallMode = false;
                }
                else if (product.Status == ProductInstructionStatusEnum.Uninstall)
                {
                    productInfoLabel.Text = String.Format("Deleting {0}: {1}, v. {2}", productDescription.Name, productDescription.Locale, productDescription.Version);
                    errorType = "Removing error";
                    reverseType = "Reverting deletion";
                    uninstallMode = true;
                }
                else if (product.Status == ProductInstructionStatusEnum.Repair)
                {
                    if (!string.IsNullOrEmpty(SilentInstallerService.InputInstallPath))
                    {
                        InstallPath = InstructionLoader.GetInstance().ChoosenPath;
                    }
                }
                // Shrinks the font by one unit at a time until the text fits the label's Width.
                // When Width is unset (NaN), the comparison is false and nothing shrinks.
                while (IsTextTrimmed())
                {
                    productInfoLabel.FontSize--;
                }
            }
            catch (Exception e)
            {
                // Any failure while reading the product or setting up the page is logged and
                // passed to the controller's ExitWithError.
                Logger.Write(e.Message, e);
                control.ExitWithError();
            }
        }

        private bool IsTextTrimmed()
        {
            // Measures the text with the label's own font, culture, flow direction and size, so
            // the width matches the untrimmed text the label would draw.
            Typeface typeface = new Typeface(productInfoLabel.FontFamily, productInfoLabel.FontStyle, productInfoLabel.FontWeight, productInfoLabel.FontStretch);
            FormattedText formattedText = new FormattedText(productInfoLabel.Text, Thread.CurrentThread.CurrentCulture, productInfoLabel.FlowDirection, typeface, productInfoLabel.FontSize, productInfoLabel.Foreground);
            return (formattedText.Width > productInfoLabel.Width);
        }


    }
}
