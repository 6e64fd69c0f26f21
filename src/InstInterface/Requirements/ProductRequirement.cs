using System;
using System.Diagnostics;
using System.IO;

namespace InstInterface.Requirements
{
    /// <summary>
    /// A file or folder that must exist before the product is installed, and the setup program
    /// that can bring it.
    /// </summary>
    public class ProductRequirement
    {
        /// <summary>
        /// The file or folder checked, environment variables expanded.
        /// </summary>
        public string CheckedPath { get; }
        public string WarningText { get; }
        public string ExternalLink { get; }
        /// <summary>
        /// Full path of the setup program, or null when there is none.
        /// </summary>
        public string SetupPath { get; }
        public bool SetupNeedsReboot { get; }

        public bool IsAvailable { get; private set; }
        public bool NoAddSoftware { get; set; }
        public bool NeedReboot { get; private set; }
        public bool BreakProccess { get; private set; }

        public ProductRequirement(string checkedPath, string warningText, string externalLink, string setupPath, bool setupNeedsReboot)
        {
            CheckedPath = Environment.ExpandEnvironmentVariables(checkedPath);
            WarningText = warningText;
            ExternalLink = externalLink;
            SetupPath = setupPath;
            SetupNeedsReboot = setupNeedsReboot;
        }

        /// <summary>
        /// Checks the path; when it is missing, runs the setup unless NoAddSoftware is set and
        /// checks again.
        /// </summary>
        public void Define()
        {
            IsAvailable = Exists();
            NeedReboot = false;
            if (!IsAvailable && !NoAddSoftware && SetupPath != null)
            {
                try
                {
                    Logger.Write("Running the setup " + SetupPath);
                    using (Process setup = Process.Start(SetupPath))
                    {
                        setup.WaitForExit();
                    }
                    NeedReboot = SetupNeedsReboot;
                    IsAvailable = Exists();
                }
                catch (Exception e)
                {
                    Logger.Write("Error running the setup " + SetupPath, e);
                }
            }
            BreakProccess = NeedReboot;
        }

        private bool Exists()
        {
            return File.Exists(CheckedPath) || Directory.Exists(CheckedPath);
        }

        public override bool Equals(object obj)
        {
            return obj is ProductRequirement other && string.Equals(CheckedPath, other.CheckedPath, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(CheckedPath);
        }
    }
}
