/*
 * Loads an instruction XML into a product description, a status, custom parameters, requirements
 * and a list of payload files, all fixed at construction. Install maps each payload file, and each
 * file under OldExternalAssembliesPath, to a relative path under the target and copies them with
 * progress. It then writes InstallDir under the version key, and it notes every folder and file it
 * creates so Revert can undo them. Uninstall deletes the target folder or just the payload's
 * files, optionally the AppData folder, then the version key. Both runs end with
 * InstallProcessDone, after InstallProcessError when they fail.
 */
using InstInterface;
using InstInterface.Requirements;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Instructions
{
    /// <summary>
    /// The product an instruction file describes (format in README.md), and its install and
    /// uninstall runs.
    /// </summary>
    public class ProductInstallInstruction : IProductInstallInstruction
    {
        /// <summary>
        /// Full path of the payload folder; RelativePath strips it from each file to find that
        /// file's place under the target.
        /// </summary>
        private readonly string payloadFolder;
        /// <summary>
        /// Every file under the payload folder, subfolders included, is listed once at load; later
        /// changes to the folder are not seen.
        /// </summary>
        private readonly string[] payloadFiles;
        /// <summary>
        /// Built with ToDictionary, so two CustomParam elements with the same Name throw during
        /// construction.
        /// </summary>
        private readonly Dictionary<string, string> customParams;
        private readonly List<ProductRequirement> requirements;

        public ProductInstructionStatusEnum Status { get; }
        public ProductDescription ProductDescription { get; }
        public string OldExternalAssembliesPath { get; set; }
        public List<SaleHardwareAccessibility> Licenses { get; } = new List<SaleHardwareAccessibility>();
        public bool UninstallIsDeleteFromAppData { get; set; }
        public bool UninstallIsDeleteFromProgramFiles { get; set; }
        /// <summary>
        /// Sum of the payload files' lengths, which PathValidationService compares with the drive's
        /// free space.
        /// </summary>
        public long PayloadSize { get; }

        /// <summary>
        /// Reads the instruction file; the payload folder and the setup programs are relative to
        /// the file's folder. Throws when the file is missing or bad.
        /// </summary>
        public ProductInstallInstruction(string fileName)
        {
            XElement root = XDocument.Load(fileName).Root;
            // GetFullPath resolves a relative fileName against the current directory, so this
            // folder is always absolute.
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            XElement product = root.Element("Product");
            ProductDescription = new ProductDescription()
            {
                Manufacturer = (string)product.Attribute("Manufacturer"),
                Name = (string)product.Attribute("Name"),
                Locale = (string)product.Attribute("Locale"),
                Version = (string)product.Attribute("Version")
            };
            // Enum.Parse is case-sensitive here and accepts the alias Uninsatllation as Uninstall;
            // a missing Status attribute throws.
            Status = (ProductInstructionStatusEnum)Enum.Parse(typeof(ProductInstructionStatusEnum), (string)root.Attribute("Status"));
            // Path.Combine keeps an already rooted Payload value unchanged.
            payloadFolder = Path.Combine(folder, (string)root.Attribute("Payload"));
            payloadFiles = Directory.GetFiles(payloadFolder, "*", SearchOption.AllDirectories);
            // Example: payload files of 1,000 and 2,500 bytes give a PayloadSize of 3,500.
            PayloadSize = payloadFiles.Sum(file => new FileInfo(file).Length);
            // Name becomes the key, so parameter names match case-sensitively.
            customParams = root.Elements("CustomParam").ToDictionary(param => (string)param.Attribute("Name"), param => (string)param.Attribute("Value"));
            // SetupNeedsReboot is false when the attribute is absent; the cast throws on a value
            // that is not an XML boolean.
            requirements = root.Elements("Requirement").Select(requirement => new ProductRequirement(
                (string)requirement.Attribute("Path"),
                (string)requirement.Attribute("WarningText"),
                (string)requirement.Attribute("ExternalLink"),
                requirement.Attribute("Setup") == null ? null : Path.Combine(folder, (string)requirement.Attribute("Setup")),
                (bool?)requirement.Attribute("SetupNeedsReboot") ?? false)).ToList();
        }

        /// <summary>
        /// HKCU key of this version, holding InstallDir.
        /// </summary>
        private string VersionKey => string.Format("Software\\{0}\\{1}\\{2}\\{3}", ProductDescription.Manufacturer, ProductDescription.Locale, ProductDescription.Name, ProductDescription.Version);

        public string GetCustomParam(string name)
        {
            string value;
            // Gives null both for an unknown name and for a parameter stored without a Value.
            return customParams.TryGetValue(name, out value) ? value : null;
        }

        public List<ProductRequirement> GetRequirements()
        {
            // Hands out the stored list itself, so a caller's changes, and the results of Define
            // on each requirement, are seen by every later caller.
            return requirements;
        }

        /// <summary>
        /// Copies the payload and the old external assemblies into the path and registers the
        /// install; on a failure or an abort, removes what this run copied.
        /// </summary>
        public void Install(string path, IProductInstallInstructionProcessor processor)
        {
            // Folders and files in the order this run created them, so Revert can delete the
            // newest first.
            var created = new List<string>();
            try
            {
                // Source and destination pairs. Example: payload C:\S\P, file C:\S\P\bin\a.dll and
                // path D:\App give D:\App\bin\a.dll.
                var copies = payloadFiles.Select(file => Tuple.Create(file, Path.Combine(path, RelativePath(payloadFolder, file)))).ToList();
                if (!string.IsNullOrEmpty(OldExternalAssembliesPath))
                {
                    // Old external assemblies go under Progs\ExternalAssemblies in the target and
                    // keep their own subfolders.
                    string assemblies = Path.Combine(path, "Progs", "ExternalAssemblies");
                    copies.AddRange(Directory.GetFiles(OldExternalAssembliesPath, "*", SearchOption.AllDirectories)
                        .Select(file => Tuple.Create(file, Path.Combine(assemblies, RelativePath(OldExternalAssembliesPath, file)))));
                }
                // Progress counts files, not bytes: 4 copies report 25, 50, 75 and 100.
                for (int i = 0; i < copies.Count; i++)
                {
                    // The abort flag is read before each copy, so a copy that has already started
                    // finishes first.
                    if (processor.IsAbortedByUser)
                    {
                        Logger.Write("Installation aborted by the user");
                        Revert(created);
                        processor.InstallProcessDone(false);
                        return;
                    }
                    CreateFolder(Path.GetDirectoryName(copies[i].Item2), created);
                    // The destination is noted before the copy, so if File.Copy throws partway,
                    // Revert still deletes whatever it left there.
                    created.Add(copies[i].Item2);
                    // Overwrite is true, so a file already at the destination is replaced.
                    File.Copy(copies[i].Item1, copies[i].Item2, true);
                    processor.ReportProgress("Copying " + copies[i].Item2, (i + 1) * 100 / copies.Count);
                }
                // InstallDir is written only after every copy has succeeded; CreateSubKey opens
                // the key if it already exists.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(VersionKey))
                {
                    key.SetValue("InstallDir", path);
                }
            }
            catch (Exception e)
            {
                // Any exception, the registry write included, removes the created items before the
                // processor is told.
                Logger.Write("Installation error", e);
                Revert(created);
                processor.InstallProcessError("Error installing " + ProductDescription.Name, e.Message);
                processor.InstallProcessDone(false);
                return;
            }
            processor.InstallProcessDone(true);
        }

        /// <summary>
        /// Removes the payload's files (the whole folder when UninstallIsDeleteFromProgramFiles),
        /// the AppData folder when UninstallIsDeleteFromAppData, and the version key.
        /// </summary>
        public void Uninstall(string path, IProductInstallInstructionProcessor processor)
        {
            try
            {
                // Deleting the whole folder also removes files that the payload did not bring.
                if (UninstallIsDeleteFromProgramFiles)
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                }
                else
                {
                    // Only files are removed on this branch; the folders that held them stay.
                    for (int i = 0; i < payloadFiles.Length; i++)
                    {
                        // File.Delete ignores a file that is already gone, but a missing folder on
                        // the path throws DirectoryNotFoundException and ends the run.
                        File.Delete(Path.Combine(path, RelativePath(payloadFolder, payloadFiles[i])));
                        // Progress names the payload's source path, not the deleted one.
                        processor.ReportProgress("Deleting " + payloadFiles[i], (i + 1) * 100 / payloadFiles.Length);
                    }
                }
                if (UninstallIsDeleteFromAppData)
                {
                    // The path is ApplicationData\Manufacturer\Name, with no Locale or Version, so
                    // every version and locale shares it.
                    string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductDescription.Manufacturer, ProductDescription.Name);
                    if (Directory.Exists(appData))
                    {
                        Directory.Delete(appData, true);
                    }
                }
                // A key that is already gone is no error; only the version's own key is removed,
                // and its parent keys stay.
                Registry.CurrentUser.DeleteSubKeyTree(VersionKey, false);
            }
            catch (Exception e)
            {
                // Nothing is rolled back here; whatever was already deleted stays deleted.
                Logger.Write("Removing error", e);
                processor.InstallProcessError("Error removing " + ProductDescription.Name, e.Message);
                processor.InstallProcessDone(false);
                return;
            }
            processor.InstallProcessDone(true);
        }

        private static string RelativePath(string folder, string file)
        {
            // Drops the folder and one separator, trimming a trailing separator first. Example:
            // folder C:\P\ and file C:\P\a\b.txt give a\b.txt.
            return file.Substring(folder.TrimEnd('\\', '/').Length + 1);
        }

        /// <summary>
        /// Creates the folder and its missing parents, noting each in created.
        /// </summary>
        private static void CreateFolder(string folder, List<string> created)
        {
            // Recursion stops at a folder that exists, or above the root, where GetDirectoryName
            // gives null.
            if (folder == null || Directory.Exists(folder))
            {
                return;
            }
            // Parents are created and noted first, so created lists outer folders before inner
            // ones.
            CreateFolder(Path.GetDirectoryName(folder), created);
            Directory.CreateDirectory(folder);
            created.Add(folder);
        }

        /// <summary>
        /// Deletes what this run created, newest first.
        /// </summary>
        private static void Revert(List<string> created)
        {
            try
            {
                // Walking backwards deletes files before the folders that hold them, and inner
                // folders before outer ones.
                for (int i = created.Count - 1; i >= 0; i--)
                {
                    if (File.Exists(created[i]))
                    {
                        File.Delete(created[i]);
                    }
                    else if (Directory.Exists(created[i]))
                    {
                        // A recursive delete also removes anything else left inside a folder this
                        // run created.
                        Directory.Delete(created[i], true);
                    }
                }
            }
            catch (Exception e)
            {
                // The first failure stops the loop, so the remaining items stay in place and the
                // failure is only logged.
                Logger.Write("Error reverting the installation", e);
            }
        }
    }
}
