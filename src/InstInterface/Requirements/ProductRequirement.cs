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
        private readonly string checkedPath;
        /// <summary>
        /// Full path of the setup program, or null when there is none.
        /// </summary>
        private readonly string setupPath;
        private readonly bool setupNeedsReboot;

        public string WarningText { get; }
        public string ExternalLink { get; }

        public bool IsAvailable { get; private set; }
        public bool NoAddSoftware { get; set; }
        public bool NeedReboot { get; private set; }
        public bool BreakProccess { get; private set; }

        public ProductRequirement(string checkedPath, string warningText, string externalLink, string setupPath, bool setupNeedsReboot)
        {
            this.checkedPath = Environment.ExpandEnvironmentVariables(checkedPath);
            WarningText = warningText;
            ExternalLink = externalLink;
            this.setupPath = setupPath;
            this.setupNeedsReboot = setupNeedsReboot;
        }

        /// <summary>
        /// Checks the path; when it is missing, runs the setup unless NoAddSoftware is set and
        /// checks again.
        /// </summary>
        public void Define()
        {
            IsAvailable = Exists();
            NeedReboot = false;
            if (!IsAvailable && !NoAddSoftware && setupPath != null)
            {
                try
                {
                    Logger.Write("Running the setup " + setupPath);
                    using (Process setup = Process.Start(setupPath))
                    {
                        setup.WaitForExit();
                    }
                    NeedReboot = setupNeedsReboot;
                    IsAvailable = Exists();
                }
                catch (Exception e)
                {
                    Logger.Write("Error running the setup " + setupPath, e);
                }
            }
            BreakProccess = NeedReboot;
        }

        private bool Exists()
        {
            return File.Exists(checkedPath) || Directory.Exists(checkedPath);
        }

        public override bool Equals(object obj)
        {
            return obj is ProductRequirement other && string.Equals(checkedPath, other.checkedPath, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(checkedPath);
        }
    }
}
