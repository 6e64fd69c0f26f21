/*
 * Collects the system requirements of the products to install and checks each one. When any
 * requirement needs a restart, it marks that in the registry, enables the shutdown privilege and
 * reboots the machine. A single shared instance holds the product list in Soft, the NoAddSoftware
 * switch passed down to each requirement, and the resulting Requirements list that ContainsMissing
 * inspects. Callers set Soft before calling Define. Once the requirements are checked, the Defined
 * callback fires, and only then, if a restart is needed, does the process request the reboot and
 * exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using InstInterface;
using InstInterface.Requirements;
using Microsoft.Win32;

namespace InstHostWpf.Services
{
    internal class RequirementService
    {
        /// <summary>
        /// Win32 values: the privilege flag and token access rights are used by SetPriv, and the
        /// SHTDN_REASON constants are ORed together into the shutdown reason.
        /// </summary>
        internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
        internal const int TOKEN_QUERY = 0x00000008;
        internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        internal const uint SHTDN_REASON_MAJOR_APPLICATION = 0x00040000;
        internal const uint SHTDN_REASON_MINOR_INSTALLATION = 0x00000002;
        internal const uint SHTDN_REASON_FLAG_PLANNED = 0x80000000;
        /// <summary>
        /// Mirrors a TOKEN_PRIVILEGES structure holding one LUID_AND_ATTRIBUTES entry; Pack = 1
        /// lays out the count, the 64-bit LUID and the attributes back to back in 16 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }
        private static RequirementService instance = null;

        /// <summary>
        /// Invoked after the requirements are defined and before any reboot; a null value means
        /// nobody is notified.
        /// </summary>
        public System.Action Defined;
        public bool NoAddSoftware { get; set; }

        public List<IProductInstallInstruction> Soft { get; set; }
        public List<ProductRequirement> Requirements { get; } = new List<ProductRequirement>();
        /// <summary>
        /// True when any requirement reports IsAvailable as false; an empty list gives false.
        /// </summary>
        public bool ContainsMissing => Requirements.Select(req => req.IsAvailable).Contains(false);

        public bool NeedReboot { get; set; }

        [DllImport("advapi32.dll", EntryPoint = "InitiateSystemShutdownEx")]
        private static extern int InitiateSystemShutdownEx(string lpMachineName, string lpMessage, int
            dwTimeout, bool bForceAppsClosed, bool bRebootAfterShutdown, uint dwReason);
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall,
               ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        RequirementService()
        {
        }

        /// <summary>
        /// Creates the shared instance on first use and returns that same instance on every later
        /// call.
        /// </summary>
        public static RequirementService GetInstance()
        {
            return instance ?? (instance = new RequirementService());
        }

        public void Define()
        {
            DefineRequirements();
        }

        void DefineRequirements()
        {
            // Earlier results are dropped only when there is a product list to rebuild them from.
            if (Soft != null)
            {
                Requirements.Clear();
            }

            var needToBreak = false;
            foreach (var productInstallInstruction in Soft)
            {
                if (needToBreak)
                {
                    break;
                }

                var prodRequirements = productInstallInstruction.GetRequirements();
                foreach (var requirement in prodRequirements)
                {
                    // A requirement already in the list, as judged by the requirement type's
                    // equality, is not checked again when several products share it.
                    if (!Requirements.Contains(requirement))
                    {
                        requirement.NoAddSoftware = NoAddSoftware;
                        requirement.Define();
                        Requirements.Add(requirement);
                        // A requirement flagged BreakProccess stops the scan: the remaining
                        // requirements of this product and all later products are neither checked
                        // nor listed.
                        if (requirement.BreakProccess)
                        {
                            needToBreak = true;
                            break;
                        }
                    }
                }
            }

            // NeedReboot is only ever set to true here, so a true value set before Define stays
            // true.
            foreach (var requirement in Requirements)
            {
                if (requirement.NeedReboot)
                {
                    NeedReboot = true;
                    break;
                }
            }
            DefinedCall();

            if (NeedReboot)
            {
                // The registry marker and the shutdown privilege are put in place before the
                // shutdown request, because rebooting needs that privilege enabled.
                NeedRebootToRegistry();
                SetPriv();
                // Reboot after a 10-second timeout on the local machine, without forcing other
                // applications closed, giving a planned application installation as the reason.
                InitiateSystemShutdownEx(null, null, 10, false, true, SHTDN_REASON_MAJOR_APPLICATION |
                    SHTDN_REASON_MINOR_INSTALLATION | SHTDN_REASON_FLAG_PLANNED);
                // The installation has not run, so the installer ends as failed.
                Environment.Exit(1);
            }
        }

        private void DefinedCall()
        {
            if (Defined != null)
            {
                Defined();
            }
        }

        private void NeedRebootToRegistry()
        {
            try
            {
                var softwareKey = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);
                if (softwareKey != null)
                {
                    // Opens the manufacturer key for writing, creating it when absent, so the
                    // marker can be stored even on a first run.
                    var manufacturerKey = softwareKey.GetSubKeyNames().Contains("CyneRex") ?
                        softwareKey.OpenSubKey("CyneRex", true) : softwareKey.CreateSubKey("CyneRex");
                    // Stores the current time in DateTime.ToBinary form under the manufacturer key as
                    // the reboot marker.
                    manufacturerKey?.SetValue("NeedReboot", DateTime.Now.ToBinary());
                    manufacturerKey?.Close();
                }
            }
            catch (Exception e)
            {
                // A failure to write the marker is only logged; the privilege step and the reboot
                // still go ahead.
                Logger.Write("Registry entry about restart requirement:" + e, e);
            }
        }

        private void SetPriv()
        {
            try
            {
                var tokenHandle = IntPtr.Zero;
                // Asks for adjust and query rights on the current process token; if that fails,
                // the privilege is left as it was and the shutdown request may be refused.
                if (OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, 
                    ref tokenHandle))
                {
                    var privileges = new TokPriv1Luid();
                    privileges.Count = 1;
                    privileges.Attr = SE_PRIVILEGE_ENABLED;
                    privileges.Luid = 0;
                    // Looks up the identifier of SeShutdownPrivilege on the local machine (null
                    // host) into Luid, so the single entry enables just that privilege.
                    LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref privileges.Luid);
                    AdjustTokenPrivileges(tokenHandle, false, ref privileges, 0, IntPtr.Zero,
                        IntPtr.Zero);
                    // The token handle is closed once the adjustment is made; the enabled
                    // privilege stays with the process.
                    CloseHandle(tokenHandle);
                }
            }
            catch (Exception e)
            {
                Logger.Write("Setting privileges to application:" + e, e);
            }

        }
    }
}
