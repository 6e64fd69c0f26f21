namespace InstHostWpf.Forms
{
    /// <summary>
    /// Names the pages use for one another; several names stand for one page (see PageControl).
    /// </summary>
    public enum PageName
    {
        SoftwareInspectionPage,
        Error,
        // The window compares with ErrorPage while the page's own id is Error: one value.
        ErrorPage = Error,
        InstallPath,
        DirectorySelection,
        License,
        InstallationType,
        EA,
        AssemblySelector,
        Login,
        AuthorizationPage,
        RegistrationPage,
        FolderSelector,
        LicensePage,
        Subscription,
        RegistrationPageDemo,
        InstallationMode,
        Installation,
        UninstallOptions,
        Success
    }
}
