using InstInterface;
using Instructions;
using System;
using System.IO;

namespace InstHostWpf.Services
{
    /// <summary>
    /// Process-wide holder of the instruction read from instruction.xml beside Installer.exe.
    /// </summary>
    public class InstructionLoader
    {
        private static InstructionLoader instance;

        public IProductInstallInstruction product;

        /// <summary>
        /// The folder chosen on the install path page.
        /// </summary>
        public string ChoosenPath { get; set; }

        internal InstructionLoader(string fileName)
        {
            product = new ProductInstallInstruction(fileName);
        }

        /// <summary>
        /// Reads the instruction on the first call; throws, and keeps no instance, when it can't be
        /// read.
        /// </summary>
        public static InstructionLoader GetInstance()
        {
            return instance ?? (instance = new InstructionLoader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "instruction.xml")));
        }
    }
}
