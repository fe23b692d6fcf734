namespace soldera.Extractor.Util
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Windows.Forms;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// this is console util class.
    /// </summary>
    internal static class ConsoleUtil
    {
        /// <summary>
        /// Constant of ATTACH_PARENT_PROCESS
        /// </summary>
        private const uint ATTACH_PARENT_PROCESS = uint.MaxValue;

        /// <summary>
        /// Constant of STD_OUTPUT_HANDLE
        /// </summary>
        private const uint STD_OUTPUT_HANDLE = uint.MaxValue - 10;

        /// <summary>
        /// Constant of STD_ERROR_HANDLE
        /// </summary>
        private const uint STD_ERROR_HANDLE = uint.MaxValue - 11;

        /// <summary>
        /// Constant of DUPLICATE_SAME_ACCESS
        /// </summary>
        private const uint DUPLICATE_SAME_ACCESS = 0x2;

        /// <summary>
        /// Standard output and error handles and their duplicates
        /// </summary>
        private static SafeFileHandle hStdOut, hStdErr, hStdOutDup, hStdErrDup;

        /// <summary>
        /// File information of the standard handles
        /// </summary>
        private static BY_HANDLE_FILE_INFORMATION bhfi;

        /// <summary>
        /// Allocates a console
        /// </summary>
        /// <returns>Whether the function succeeds.</returns>
        [DllImport("kernel32.dll")]
        private static extern bool AllocConsole();

        /// <summary>
        /// To attach a console
        /// </summary>
        /// <param name="dwProcessId">passed uint long </param>
        /// <returns>status.</returns>
        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(uint dwProcessId);

        /// <summary>
        /// Free console .
        /// </summary>
        /// <returns>Whether the function succeeds.</returns>
        [DllImport("kernel32.dll")]
        private static extern bool FreeConsole();

        /// <summary>
        /// Retrieves file information for the specified file.
        /// </summary>
        /// <param name="hFile">A handle to the file that contains the information to be retrieved</param>
        /// <param name="lpFileInformation">A pointer to a BY_HANDLE_FILE_INFORMATION structure that receives the file information.</param>
        /// <returns>If the function succeeds, the return value is nonzero and file information data is contained in the buffer pointed to by the lpFileInformation parameter.</returns>
        [DllImport("kernel32.dll")]
        private static extern bool GetFileInformationByHandle(SafeFileHandle hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation);

        /// <summary>
        /// Retrieves a handle to the specified standard device (standard input, standard output, or standard error).
        /// </summary>
        /// <param name="nStdHandle">The standard device for which to return the handle</param>
        /// <returns>If the function succeeds, the return value is a handle to the specified device, or a redirected handle set by a previous call to SetStdHandle.</returns>
        [DllImport("kernel32.dll")]
        private static extern SafeFileHandle GetStdHandle(uint nStdHandle);

        /// <summary>
        /// Sets the handle for the specified standard device (standard input, standard output, or standard error)
        /// </summary>
        /// <param name="nStdHandle">The standard device for which to set the handle</param>
        /// <param name="hHandle">The handle for the standard device</param>
        /// <returns>Whether the function succeeds.</returns>
        [DllImport("kernel32.dll")]
        private static extern bool SetStdHandle(uint nStdHandle, SafeFileHandle hHandle);

        /// <summary>
        /// Duplicates an object handle.
        /// </summary>
        /// <param name="hSourceProcessHandle">A handle to the process with the handle to be duplicated.</param>
        /// <param name="hSourceHandle">The handle to be duplicated.</param>
        /// <param name="hTargetProcessHandle">A handle to the process that is to receive the duplicated handle.</param>
        /// <param name="lpTargetHandle">A pointer to a variable that receives the duplicate handle.</param>
        /// <param name="dwDesiredAccess">The access requested for the new handle.</param>
        /// <param name="bInheritHandle">Indicates whether the handle is inheritable.</param>
        /// <param name="dwOptions">Optional actions.</param>
        /// <returns>Whether the function succeeds.</returns>
        [DllImport("kernel32.dll")]
        private static extern bool DuplicateHandle(IntPtr hSourceProcessHandle, SafeFileHandle hSourceHandle, IntPtr hTargetProcessHandle, out SafeFileHandle lpTargetHandle, uint dwDesiredAccess, bool bInheritHandle, uint dwOptions);

        /// <summary>
        /// Initials console handles
        /// </summary>
        public static void InitConsoleHandles()
        {
            // Get handles to default standard output and error
            hStdOut = GetStdHandle(STD_OUTPUT_HANDLE);
            // On a GUI-subsystem process these handles are the redirection targets, for example a
            // file or pipe, or invalid when there is no redirection.
            hStdErr = GetStdHandle(STD_ERROR_HANDLE);

            // Get current process handle
            var hThisProcess = Process.GetCurrentProcess().Handle;

            // Duplicate standard output and error handle (necessary to restore handles)
            DuplicateHandle(hThisProcess, hStdOut, hThisProcess, out hStdOutDup, 0, true, DUPLICATE_SAME_ACCESS);
            // The duplicates keep the redirected targets alive after AttachConsole replaces the
            // standard handles. The return values are not checked, so a failed duplicate leaves
            // the out handle invalid.
            DuplicateHandle(hThisProcess, hStdErr, hThisProcess, out hStdErrDup, 0, true, DUPLICATE_SAME_ACCESS);

            // Attaches the calling process to the console of the specified process
            AttachConsole(ATTACH_PARENT_PROCESS);

            // Associate default output with redirected handle
            if (GetFileInformationByHandle(GetStdHandle(STD_OUTPUT_HANDLE), out bhfi))
            {
                // Set new redirected standard output handle
                SetStdHandle(STD_OUTPUT_HANDLE, hStdOutDup);
            }
            else
            {
                // Set new standard output handle
                SetStdHandle(STD_OUTPUT_HANDLE, hStdOut);
            }

            // Associate default error with redirected handle
            if (GetFileInformationByHandle(GetStdHandle(STD_ERROR_HANDLE), out bhfi))
            {
                // Set new redirected standard error handle
                SetStdHandle(STD_ERROR_HANDLE, hStdErrDup);
            }
            else
            {
                // Set standard error handle
                SetStdHandle(STD_ERROR_HANDLE, hStdErr);
            }

            // Write an empty line
            Console.WriteLine(string.Empty);
        }

        /// <summary>
        /// Releases console handles
        /// </summary>
        public static void ReleaseConsoleHandles()
        {
            // Send keystroke for resuming calling prompt
            SendKeys.SendWait("{ENTER}");

            // Destroy the console
            FreeConsole();
        }

        /// <summary>
        /// Writing lines into console
        /// </summary>
        /// <param name="word">word is the string need write to console</param>
        public static void WriteLine(string word)
        {
            // This writes to whatever handle InitConsoleHandles installed, which is the parent
            // console or the redirected target. Without that call, a GUI process has no console
            // for this output.
            Console.WriteLine(word);
        }

        /// <summary>
        /// Declared struct of BY_HANDLE_FILE_INFORMATION
        /// </summary>
        private struct BY_HANDLE_FILE_INFORMATION
        {
            /// <summary>
            /// The file attributes
            /// </summary>
            public uint FileAttributes;

            /// <summary>
            /// A FILETIME structure that specifies when a file or directory is created
            /// </summary>
            public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;

            /// <summary>
            /// A FILETIME structure.
            /// For a file, the structure specifies when the file was last read from, written to, or for executable files, when the file was last run.
            /// For a directory, the structure specifies when the directory is created. If the underlying file system does not support last access time
            /// </summary>
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;

            /// <summary>
            /// A FILETIME structure.
            /// For a file, the structure specifies when the file was last written to.
            /// For a directory, the structure specifies when the directory was last written to.
            /// </summary>
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;

            /// <summary>
            /// The serial number of the drive that contains the file.
            /// </summary>
            public uint VolumeSerialNumber;

            /// <summary>
            /// The high-order part of the file size
            /// </summary>
            public uint FileSizeHigh;

            /// <summary>
            /// The low-order part of the file size
            /// </summary>
            public uint FileSizeLow;

            /// <summary>
            /// The number of links to this file
            /// </summary>
            public uint NumberOfLinks;

            /// <summary>
            /// The high-order part of a unique identifier that is associated with a file
            /// </summary>
            public uint FileIndexHigh;

            /// <summary>
            /// The low-order part of a unique identifier that is associated with a file
            /// </summary>
            public uint FileIndexLow;
        }
    }
}
