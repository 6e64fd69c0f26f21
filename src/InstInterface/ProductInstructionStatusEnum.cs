namespace InstInterface
{
    public enum ProductInstructionStatusEnum
    {
        Install,
        Update,
        Uninstall,
        // The same status as Uninstall under the name SoftwareInspectionPage routes by.
        Uninsatllation = Uninstall,
        Repair,
        InstallationType,
        ManageLicenseInApplication,
        Norutine
    }
}
