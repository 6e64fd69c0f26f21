/*
 * Checks how PathValidationService rates a chosen install path and how SilentInstallerService
 * reads command-line switches into its static values. The path tests build a product through
 * TestFiles, set Path, and read CurrentPathState after each assignment.
 */
using InstHostWpf.Services;
using System.IO;
using Xunit;

namespace Installer.Tests
{
    public class PathAndSilentModeTests
    {
        [Fact]
        public void PathStateFollowsThePath()
        {
            string folder = TestFiles.NewFolder();
            var service = new PathValidationService(TestFiles.LoadProduct(folder, "", "a.txt"));

            // An existing absolute folder is Correct. A missing folder under it is FolderNotFound
            // rather than Incorrect.
            service.Path = folder;
            Assert.Equal(PathState.Correct, service.CurrentPathState);
            service.Path = Path.Combine(folder, "New");
            Assert.Equal(PathState.FolderNotFound, service.CurrentPathState);
            service.Path = Path.Combine("relative", "folder");
            Assert.Equal(PathState.Incorrect, service.CurrentPathState);
            // A folder name with non-Latin letters is Incorrect, even though its parent folder
            // exists.
            service.Path = Path.Combine(folder, "Папка");
            Assert.Equal(PathState.Incorrect, service.CurrentPathState);
        }

        [Fact]
        public void PathStateIsNotEnoughMemoryWhenThePayloadDoesNotFit()
        {
            string folder = TestFiles.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "Payload"));
            using (FileStream sparse = File.Create(Path.Combine(folder, "Payload", "large.bin")))
            {
                // The payload file is made one GiB (1073741824 bytes) larger than the free space
                // on the folder's drive, so it cannot fit. For example, 20 GiB free gives a 21 GiB
                // file.
                sparse.SetLength(new DriveInfo(Path.GetPathRoot(folder)).AvailableFreeSpace + (1L << 30));
            }
            var service = new PathValidationService(TestFiles.LoadProduct(folder, "", "a.txt"));

            service.Path = folder;

            Assert.Equal(PathState.NotEnoughMemory, service.CurrentPathState);
        }

        [Fact]
        public void CommandLineSwitchesFillTheSilentValues()
        {
            // Each value switch takes the form /name=value, and /noactivate turns ActivateHardware
            // off.
            SilentInstallerService.ReadCommandLine(new[] { "/silent", "/hidden", "/path=C:\\Apps", "/login=user@example.com", "/password=secret", "/saleid=42", "/noactivate" });

            Assert.True(SilentInstallerService.IsSilentMode);
            Assert.True(SilentInstallerService.IsHiddenWindow);
            Assert.Equal("C:\\Apps", SilentInstallerService.InputInstallPath);
            Assert.Equal("user@example.com", SilentInstallerService.InputLogin);
            Assert.Equal("secret", SilentInstallerService.InputPassword);
            Assert.Equal("42", SilentInstallerService.SaleID);
            Assert.False(SilentInstallerService.ActivateHardware);

            // The values are static, so reading an empty command line shows they are reset rather
            // than kept: silent mode goes off and hardware activation back on.
            SilentInstallerService.ReadCommandLine(new string[0]);

            Assert.False(SilentInstallerService.IsSilentMode);
            Assert.True(SilentInstallerService.ActivateHardware);
        }
    }
}
