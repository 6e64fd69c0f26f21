using InstInterface;
using System;
using System.IO;
using System.Linq;

namespace InstHostWpf.Services
{
    /// <summary>
    /// Process-wide check of the install folder: setting Path sets CurrentPathState.
    /// </summary>
    public class PathValidationService
    {
        private static PathValidationService instance;

        private readonly IProductInstallInstruction product;
        private string path;

        public PathState CurrentPathState { get; private set; }

        public string Path
        {
            get { return path; }
            set
            {
                path = value;
                CurrentPathState = Validate(value);
            }
        }

        internal PathValidationService(IProductInstallInstruction product)
        {
            this.product = product;
        }

        public static PathValidationService GetInstance()
        {
            return instance ?? (instance = new PathValidationService(InstructionLoader.GetInstance().product));
        }

        /// <summary>
        /// Incorrect for a path that is not absolute, holds characters a path can't hold or letters
        /// outside the Latin alphabet; NotEnoughMemory when the payload does not fit on the drive;
        /// else FolderNotFound or Correct by whether the folder exists.
        /// </summary>
        private PathState Validate(string value)
        {
            if (!IsAbsolute(value) || value.Any(c => char.IsLetter(c) && !(c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z')))
            {
                return PathState.Incorrect;
            }
            DriveInfo drive;
            try
            {
                drive = new DriveInfo(System.IO.Path.GetPathRoot(value));
            }
            catch (ArgumentException e)
            {
                Logger.Write("No drive for the path " + value, e);
                return PathState.Incorrect;
            }
            if (!drive.IsReady)
            {
                return PathState.Incorrect;
            }
            if (drive.AvailableFreeSpace < product.PayloadSize)
            {
                return PathState.NotEnoughMemory;
            }
            return Directory.Exists(value) ? PathState.Correct : PathState.FolderNotFound;
        }

        private static bool IsAbsolute(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }
            string root = System.IO.Path.GetPathRoot(value);
            string[] folders = value.Substring(root.Length).Split(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            if (folders.Any(folder => folder.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0))
            {
                return false;
            }
            // "C:folder" and "\folder" are rooted but not absolute: their full path has another root.
            return root.Length > 0 && string.Equals(root, System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(value)), StringComparison.OrdinalIgnoreCase);
        }
    }
}
