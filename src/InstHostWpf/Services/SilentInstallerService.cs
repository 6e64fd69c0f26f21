using InstInterface;
using System;
using System.Windows;

namespace InstHostWpf.Services
{
    /// <summary>
    /// The values of a run without a user, read from the command line by the App (switches in
    /// README.md).
    /// </summary>
    public static class SilentInstallerService
    {
        public static bool IsSilentMode { get; private set; }
        public static bool IsHiddenWindow { get; private set; }
        public static string InputInstallPath { get; private set; }
        public static string InputLogin { get; private set; }
        public static string InputPassword { get; private set; }
        public static string SaleID { get; private set; }
        public static bool ActivateHardware { get; private set; } = true;

        /// <summary>
        /// Sets every value from the switches; a switch that is not given leaves its default.
        /// </summary>
        public static void ReadCommandLine(string[] args)
        {
            IsSilentMode = false;
            IsHiddenWindow = false;
            InputInstallPath = null;
            InputLogin = null;
            InputPassword = null;
            SaleID = null;
            ActivateHardware = true;
            foreach (string arg in args)
            {
                int separator = arg.IndexOf('=');
                string name = (separator < 0 ? arg : arg.Substring(0, separator)).ToLowerInvariant();
                string value = separator < 0 ? null : arg.Substring(separator + 1);
                switch (name)
                {
                    case "/silent":
                        IsSilentMode = true;
                        break;
                    case "/hidden":
                        IsHiddenWindow = true;
                        break;
                    case "/path":
                        InputInstallPath = value;
                        break;
                    case "/login":
                        InputLogin = value;
                        break;
                    case "/password":
                        InputPassword = value;
                        break;
                    case "/saleid":
                        SaleID = value;
                        break;
                    case "/noactivate":
                        ActivateHardware = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Ends the run with exit code 1, without the exit prompt; the message is logged, and shown
        /// too when showMessage is set.
        /// </summary>
        public static void ExitWithError(string message, bool showMessage)
        {
            Logger.WriteE(message);
            if (showMessage)
            {
                MessageBox.Show(message, "Installer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            Environment.Exit(1);
        }
    }
}
