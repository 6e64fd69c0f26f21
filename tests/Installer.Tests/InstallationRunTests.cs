/*
 * Runs install and uninstall on products that TestFiles writes into temporary folders, then checks
 * the resulting files, registry key and reports. RecordingProcessor collects every progress value
 * and error, plus the final done flag, so each test can check how a run went as well as how it
 * ended. Done is nullable, so Assert.False on it passes only if InstallProcessDone(false) was
 * actually called.
 */
using InstHostWpf.Services;
using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

namespace Installer.Tests
{
    public class InstallationRunTests
    {
        [Fact]
        public void InstallCopiesThePayloadAndOldAssembliesAndRegistersTheFolder()
        {
            string folder = TestFiles.NewFolder();
            var product = TestFiles.LoadProduct(folder, "", "a.txt", Path.Combine("lib", "b.txt"));
            string oldAssemblies = Path.Combine(folder, "Old");
            Directory.CreateDirectory(oldAssemblies);
            File.WriteAllText(Path.Combine(oldAssemblies, "ext.dll"), "ext");
            // Assemblies in this folder are expected under Progs\ExternalAssemblies in the target
            // after the run.
            product.OldExternalAssembliesPath = oldAssemblies;
            string target = Path.Combine(folder, "Target");
            var processor = new RecordingProcessor();

            product.Install(target, processor);

            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.True(File.Exists(Path.Combine(target, "lib", "b.txt")));
            Assert.True(File.Exists(Path.Combine(target, "Progs", "ExternalAssemblies", "ext.dll")));
            // This run of two payload files plus old assemblies is expected to report progress
            // three times: 33, 66 and 100.
            Assert.Equal(new[] { 33, 66, 100 }, processor.Progress);
            // The install folder is recorded under HKCU
            // Software\Manufacturer\Locale\ProductName\Version, here InstallerTests, en, the
            // folder's name and 1.0.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\InstallerTests\\en\\" + Path.GetFileName(folder) + "\\1.0"))
            {
                Assert.Equal(target, key.GetValue("InstallDir"));
            }
            Assert.Empty(processor.Errors);
            Assert.True(processor.Done);
        }

        [Fact]
        public void InstallThatFailsAfterCopyingRemovesWhatItCopiedBeforeReportingTheError()
        {
            string folder = TestFiles.NewFolder();
            var product = TestFiles.LoadProduct(folder, "", "a.txt", Path.Combine("lib", "b.txt"));
            string target = Path.Combine(folder, "Target");
            Directory.CreateDirectory(target);
            // A plain file named lib blocks the lib folder that b.txt needs, so the run fails
            // after a.txt has been copied.
            File.WriteAllText(Path.Combine(target, "lib"), "a file where the run needs a folder");
            var processor = new RecordingProcessor() { CopiedFile = Path.Combine(target, "a.txt") };

            product.Install(target, processor);

            // Only one progress report (50, after the first of two files) comes before the
            // failure. When the error is reported a.txt is already gone, so cleanup runs before
            // InstallProcessError.
            Assert.Equal(new[] { 50 }, processor.Progress);
            Assert.Single(processor.Errors);
            Assert.False(processor.CopiedFileStoodAtError);
            Assert.False(File.Exists(processor.CopiedFile));
            Assert.False(processor.Done);
        }

        [Fact]
        public void AbortMidRunRemovesWhatWasCopiedWithoutAnError()
        {
            string folder = TestFiles.NewFolder();
            var product = TestFiles.LoadProduct(folder, "", "a.txt", "b.txt");
            string target = Path.Combine(folder, "Target");
            // IsAbortedByUser turns true at the first progress report, which stops the run after
            // the first of two files.
            var processor = new RecordingProcessor() { AbortOnProgress = true };

            product.Install(target, processor);

            Assert.Equal(new[] { 50 }, processor.Progress);
            // The target folder the run created is removed entirely, and an abort reports no
            // error.
            Assert.False(Directory.Exists(target));
            Assert.Empty(processor.Errors);
            Assert.False(processor.Done);
        }

        [Fact]
        public void UninstallWithBothFlagsRemovesTheFolderTheAppDataAndTheKey()
        {
            string folder = TestFiles.NewFolder();
            var product = TestFiles.LoadProduct(folder, "", "a.txt");
            string target = Path.Combine(folder, "Target");
            product.Install(target, new RecordingProcessor());
            // A file the install did not copy, to show that the whole folder goes and not only the
            // payload.
            File.WriteAllText(Path.Combine(target, "app.log"), "log");
            // The AppData folder is ApplicationData\Manufacturer\ProductName, which
            // UninstallIsDeleteFromAppData is expected to remove.
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "InstallerTests", Path.GetFileName(folder));
            Directory.CreateDirectory(appData);
            product.UninstallIsDeleteFromAppData = true;
            product.UninstallIsDeleteFromProgramFiles = true;
            var processor = new RecordingProcessor();

            product.Uninstall(target, processor);

            Assert.False(Directory.Exists(target));
            Assert.False(Directory.Exists(appData));
            Assert.Null(Registry.CurrentUser.OpenSubKey("Software\\InstallerTests\\en\\" + Path.GetFileName(folder) + "\\1.0"));
            Assert.True(processor.Done);
        }

        [Fact]
        public void GetInstanceThrowsWithoutAnInstructionFile()
        {
            // No instruction file is where GetInstance looks during the test run, so it throws
            // FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => InstructionLoader.GetInstance());
        }
    }
}
