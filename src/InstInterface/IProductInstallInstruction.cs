using InstInterface.Requirements;
using System.Collections.Generic;

namespace InstInterface
{
    /// <summary>
    /// What is installed: the product, its parameters, its requirements, and the runs.
    /// </summary>
    public interface IProductInstallInstruction
    {
        ProductInstructionStatusEnum Status { get; }

        ProductDescription ProductDescription { get; }

        string OldExternalAssembliesPath { get; set; }

        List<SaleHardwareAccessibility> Licenses { get; }

        bool UninstallIsDeleteFromAppData { get; set; }

        bool UninstallIsDeleteFromProgramFiles { get; set; }

        /// <summary>
        /// Bytes the payload takes on the disk.
        /// </summary>
        long PayloadSize { get; }

        /// <summary>
        /// The value of a custom parameter, or null when the instruction has none of that name.
        /// </summary>
        string GetCustomParam(string name);

        List<ProductRequirement> GetRequirements();

        void Install(string path, IProductInstallInstructionProcessor processor);

        void Uninstall(string path, IProductInstallInstructionProcessor processor);
    }
}
