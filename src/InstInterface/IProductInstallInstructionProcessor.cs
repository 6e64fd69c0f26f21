namespace InstInterface
{
    /// <summary>
    /// Receives the progress and the end of an install or uninstall run.
    /// </summary>
    public interface IProductInstallInstructionProcessor
    {
        bool IsAbortedByUser { get; }

        void ReportProgress(string operationName, int progressState, bool writeToLog = true);

        void InstallProcessError(string errorTitle, string errorMessage);

        void InstallProcessDone(bool isSuccess);
    }
}
