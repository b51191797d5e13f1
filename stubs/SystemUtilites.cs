// Stand-in for SystemUtilites of the web server's ObnoRel.Framework.Windows library, which no
// registry serves. It answers from the environment variables that Windows sets.
using System;

namespace ObnoRel.Framework.Windows
{
    public static class SystemUtilites
    {
        /// <summary>
        /// The Common Files folder of 32-bit programs.
        /// </summary>
        public static string CommonProgramFilesPath
        {
            get
            {
                return Environment.GetEnvironmentVariable("CommonProgramFiles(x86)")
                    ?? Environment.GetEnvironmentVariable("CommonProgramFiles")
                    ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            }
        }

        /// <summary>
        /// A 32-bit process on a 64-bit OS sees PROCESSOR_ARCHITEW6432 beside an x86
        /// PROCESSOR_ARCHITECTURE.
        /// </summary>
        public static bool Is64BitOperatingSystem
        {
            get
            {
                string arch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                if (arch == null)
                {
                    return Environment.Is64BitOperatingSystem;
                }
                return !String.Equals(arch, "x86", StringComparison.OrdinalIgnoreCase)
                    || Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432") != null;
            }
        }
    }
}
