/*
 * Hosts the page flow: it creates InstructionLoader and a PageControl bound to this window and its
 * Dispatcher, and it asks the window to close if either step throws. The closing handler asks for
 * confirmation unless the Success or error page is showing, and it pauses the current page while
 * the dialog is open. Confirming during an install or update keeps the window open and marks the
 * installation page as aborted; declining cancels the close. In silent mode with a hidden window,
 * the window hides and minimizes itself.
 */
using InstHostWpf.Services;
using InstInterface;
using Instructions;

using System;
using System.Windows;
using System.Windows.Controls;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Interaction logic for InstallationWindow.xaml
    /// </summary>
    public partial class InstallationWindow : Window
    {        
        PageControl control;
        InstructionLoader instructionLoader;

        public AuthorizationService authorizationService;

        public bool IsSuccessInstall { get; set; }

        public InstallationWindow()
        {
            InitializeComponent();

            try
            {
                Logger.Write("Initializing instruction loader");
                instructionLoader = InstructionLoader.GetInstance();
            }
            catch (Exception e)
            {
                Logger.Write("Error initializing instructions loader", e);
                // The failure is logged and the window asked to close; construction still goes on
                // to the controller step.
                Close();
            }

            try
            {
                Logger.Write("The page controller initialization");
                control = new PageControl(this,Dispatcher);
            }
            catch (Exception e)
            {
                Logger.Write("Error in the page controller initialization: ", e);                
                Close();
            }
        }

        private void InstallationWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The Success and error pages close without confirmation.
            if (control.CurrentPageName != PageName.Success && control.CurrentPageName != PageName.ErrorPage)
            {
                bool isUninstallMode = false;
                if (InstructionLoader.GetInstance().product.Status == ProductInstructionStatusEnum.Uninstall)
                {
                    isUninstallMode = true;
                }
                ExitConfirm exitConfirm = new ExitConfirm(isUninstallMode)
                {
                    Owner = this
                };
                // For InstallationPage this suspends its worker thread, and the Continue call
                // below resumes it on every path.
                control.CurrentPage.Pause();
                if (exitConfirm.ShowDialog() == true)
                {
                    InstallationPage inst = control.CurrentPage as InstallationPage;
                    // A confirmed close during an install or update keeps the window open and
                    // flags the page, so the product's failure report is shown as a user
                    // interruption. On other pages, or when uninstalling, the close goes ahead.
                    if(inst != null && InstructionLoader.GetInstance().product.Status!=ProductInstructionStatusEnum.Uninstall)
                    {
                        Logger.Write("Transitioning installation to revert mode");
                        inst.IsAbortedByUser = true;
                        e.Cancel = true;
                    }
                }
                else
                {
                    // Declining the dialog keeps the window open.
                    e.Cancel = true;
                }
                control.CurrentPage.Continue();
            }
        }

        private void OnStateChanged(object sender, EventArgs args)
        {
            // In silent mode with a hidden window, any state change hides the window.
            if (SilentInstallerService.IsSilentMode && SilentInstallerService.IsHiddenWindow)
            {
                Hide();
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Becoming visible in silent mode with a hidden window minimizes the window and
            // removes it from the taskbar.
            if (SilentInstallerService.IsSilentMode && SilentInstallerService.IsHiddenWindow)
            {
                WindowState = WindowState.Minimized;
                ShowInTaskbar = false;   
            }
        }        
    }
}
