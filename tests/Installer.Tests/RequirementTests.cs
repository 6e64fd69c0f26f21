/*
 * Checks how RequirementService finds missing requirements across several products and when it
 * runs a requirement's setup. Products are written through TestFiles with Requirement elements in
 * their instruction body and handed to the service through Soft. Define then fills Requirements
 * and ContainsMissing and calls Defined.
 */
using InstHostWpf.Services;
using InstInterface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Installer.Tests
{
    public class RequirementTests
    {
        /// <summary>
        /// Builds one Requirement element. The external link ends in the warning text, so a message
        /// and its link can be matched in assertions, and Setup is added only when given.
        /// </summary>
        private static string Requirement(string path, string warning, string setup = null)
        {
            return "<Requirement Path=\"" + path + "\" WarningText=\"" + warning + "\" ExternalLink=\"https://example.com/" + warning + "\"" +
                (setup == null ? "" : " Setup=\"" + setup + "\"") + " />";
        }

        [Fact]
        public void DefineReportsTheMissingRequirementOnceForTwoProducts()
        {
            string present = TestFiles.NewFolder();
            Environment.SetEnvironmentVariable("INSTALLER_TESTS_PRESENT", present);
            string missing = Path.Combine(present, "missing");
            // The first requirement's path is an environment variable reference, expected to
            // expand to the existing folder and so count as available.
            var first = TestFiles.LoadProduct(TestFiles.NewFolder(), Requirement("%INSTALLER_TESTS_PRESENT%", "present") + Requirement(missing, "missing"), "a.txt");
            var second = TestFiles.LoadProduct(TestFiles.NewFolder(), Requirement(missing, "missing"), "a.txt");
            var service = RequirementService.GetInstance();
            service.NoAddSoftware = false;
            service.Soft = new List<IProductInstallInstruction>() { first, second };
            var seen = new List<string>();
            service.Defined = () => seen.AddRange(service.Requirements.Where(requirement => !requirement.IsAvailable)
                .Select(requirement => requirement.WarningText + " " + requirement.ExternalLink));

            service.Define();

            Assert.True(service.ContainsMissing);
            // The missing path appears in both products but counts once, giving two requirements
            // in all, and Defined sees only the one that is missing.
            Assert.Equal(2, service.Requirements.Count);
            Assert.Equal(new[] { "missing https://example.com/missing" }, seen);
        }

        [Fact]
        public void DefineRunsTheSetupOfAMissingRequirementUnlessNoAddSoftware()
        {
            string folder = TestFiles.NewFolder();
            string missing = Path.Combine(folder, "brought");
            bool windows = Path.DirectorySeparatorChar == '\\';
            string setup = windows ? "setup.cmd" : "setup.sh";
            // The setup script creates the missing folder. It sits next to instruction.xml and the
            // requirement names it by file name only.
            File.WriteAllText(Path.Combine(folder, setup), (windows ? "" : "#!/bin/sh\n") + "mkdir \"" + missing + "\"\n");
            if (!windows)
            {
                // On non-Windows systems the script needs its execute bit before the shell can
                // start it.
                Process.Start("chmod", "+x " + Path.Combine(folder, setup)).WaitForExit();
            }
            var service = RequirementService.GetInstance();
            // Cleared so that Define calls no callback set earlier on the service.
            service.Defined = null;
            service.Soft = new List<IProductInstallInstruction>() { TestFiles.LoadProduct(folder, Requirement(missing, "brought", setup), "a.txt") };

            // With NoAddSoftware on, the setup is not run and the requirement stays missing. With
            // it off, Define runs the setup, after which the folder exists.
            service.NoAddSoftware = true;
            service.Define();
            Assert.True(service.ContainsMissing);

            service.NoAddSoftware = false;
            service.Define();
            Assert.False(service.ContainsMissing);
            Assert.True(Directory.Exists(missing));
        }
    }
}
