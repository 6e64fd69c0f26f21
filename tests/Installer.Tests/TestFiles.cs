using InstHostWpf.Services;
using InstInterface;
using System;
using System.Collections.Generic;
using System.IO;

namespace Installer.Tests
{
    /// <summary>
    /// Folders and instruction files the tests write, loaded as the installer loads its own.
    /// </summary>
    static class TestFiles
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "InstallerTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes the payload files and an instruction.xml holding body into the folder, then loads
        /// it through InstructionLoader. The product's name is the folder's name.
        /// </summary>
        public static IProductInstallInstruction LoadProduct(string folder, string body, params string[] payloadFiles)
        {
            foreach (string file in payloadFiles)
            {
                string payloadFile = Path.Combine(folder, "Payload", file);
                Directory.CreateDirectory(Path.GetDirectoryName(payloadFile));
                File.WriteAllText(payloadFile, file);
            }
            string instruction = Path.Combine(folder, "instruction.xml");
            File.WriteAllText(instruction, "<Instruction Status=\"Install\" Payload=\"Payload\">" +
                "<Product Manufacturer=\"InstallerTests\" Name=\"" + Path.GetFileName(folder) + "\" Locale=\"en\" Version=\"1.0\" />" +
                body + "</Instruction>");
            return new InstructionLoader(instruction).product;
        }
    }

    /// <summary>
    /// Records what a run reports.
    /// </summary>
    class RecordingProcessor : IProductInstallInstructionProcessor
    {
        public bool IsAbortedByUser { get; set; }
        public bool AbortOnProgress { get; set; }
        public List<int> Progress { get; } = new List<int>();
        public List<string> Errors { get; } = new List<string>();
        public bool? Done { get; private set; }

        /// <summary>
        /// A file the run copies, and whether it still stood when the error was reported.
        /// </summary>
        public string CopiedFile { get; set; }
        public bool CopiedFileStoodAtError { get; private set; }

        public void ReportProgress(string operationName, int progressState, bool writeToLog = true)
        {
            Progress.Add(progressState);
            IsAbortedByUser = AbortOnProgress;
        }

        public void InstallProcessError(string errorTitle, string errorMessage)
        {
            Errors.Add(errorTitle + ": " + errorMessage);
            CopiedFileStoodAtError = CopiedFile != null && File.Exists(CopiedFile);
        }

        public void InstallProcessDone(bool isSuccess)
        {
            Done = isSuccess;
        }
    }
}
