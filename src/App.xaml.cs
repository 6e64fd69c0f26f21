using InstHostWpf.Forms;
using InstHostWpf.Services;
using InstInterface;
using SupportLib;

using System;
using System.Linq;
using System.Windows;

namespace InstHostWpf
{
    /// <summary>
    /// The start: reads the command line, then shows the installation window, or with
    /// /reloadlicense the re-authentication window. The exit code is 0 on success, else 1.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SilentInstallerService.ReadCommandLine(e.Args);
            if (e.Args.Contains("/reloadlicense", StringComparer.OrdinalIgnoreCase))
            {
                ReloadLicense();
                return;
            }

            InstallationWindow window;
            try
            {
                window = new InstallationWindow();
            }
            catch (Exception ex)
            {
                Logger.Write("The installation window can't be built", ex);
                Shutdown(1);
                return;
            }
            window.Closed += (s, args) => Shutdown(window.IsSuccessInstall ? 0 : 1);
            window.Show();
        }

        /// <summary>
        /// Signs the user in again for the instruction's product and asks for its licence.
        /// </summary>
        private void ReloadLicense()
        {
            try
            {
                AuthorizationService authorizationService = AuthorizationService.GetInstance();
                authorizationService.CurrentProduct = InstructionLoader.GetInstance().product;
                var window = new ReloadLicenseWindow(authorizationService.CurrentProductDescription);
                if (window.ShowDialog() == true && authorizationService.GetLicense())
                {
                    Shutdown(0);
                    return;
                }
                Logger.Write("The licence was not reloaded: " + EnumSupport.GetEnumDescription(authorizationService.ErrorCode));
            }
            catch (Exception ex)
            {
                Logger.Write("Error reloading the licence", ex);
            }
            Shutdown(1);
        }
    }
}
