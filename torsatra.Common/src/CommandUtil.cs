/*
 * Offers several ways to run commands: through a cmd.exe fed over standard input, by starting an
 * executable directly, through WMI's Win32_Process.Create without waiting, and on a remote host
 * through a tool given by path. Most ExecuteCmd overloads only fill in a hidden, windowless
 * ProcessStartInfo. They leave running and capturing to RunCommands.GetCommandOutput and pass
 * captured text back through ref strings. The cmd.exe variants catch and log every exception and
 * report success as a bool, while the direct-start variants return an exit code.
 */
using torsatra.Common.WMI;
using SOLDERALog;
using System;
using System.Diagnostics;
using System.Management;
using System.Security.Permissions;

namespace torsatra.Common.Util
{
    public static class CommandUtil
    {
        public static bool IsWPF = true;

        /// <summary>
        /// Starts cmd.exe with all three streams redirected and types commandLine and then exit
        /// into it, so the shell runs that one line and quits. success is true only when cmd.exe
        /// exits with 0. Any exception is logged and gives false, and errorMsg and outputMsg stay
        /// as they were if it happens before they are set.
        /// </summary>
        public static bool ExecuteCmdCommand(string commandLine, ref string errorMsg, ref string outputMsg)
        {
            var success = false;
            var process = new Process();

            var command = "";
            try
            {
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                command = commandLine;
                // Sending exit after the command lets the stream reads below reach end of file.
                // Without it, cmd.exe would keep waiting for input.
                process.StandardInput.WriteLine(command);
                process.StandardInput.WriteLine("exit");

                // Standard output is drained in the background while standard error is read,
                // so neither pipe can fill up and block the child.
                var outputTask = process.StandardOutput.ReadToEndAsync();
                // Error text is only logged. It does not make the result false, which depends only
                // on the exit code.
                errorMsg = process.StandardError.ReadToEnd();
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    SOLDERALogger.DEFAULT.ErrorFormat("Error occurred when executing command line [{0}]: [{1}]", command, errorMsg);
                }

                // Result blocks until standard output has been read to the end.
                outputMsg = outputTask.Result;
                if (!string.IsNullOrEmpty(outputMsg)) {
                    SOLDERALogger.DEFAULT.DebugFormat("Command output message: [{0}]", outputMsg);
                }
                process.WaitForExit();

                if (process.ExitCode == 0)
                {
                    success = true;
                }
                process.StandardError.Close();
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Error(string.Format("Error occurred when executing command line: [{0}]", commandLine), ex);
            }
            finally
            {
                // Runs on success and on failure, so the process handle is released even when the
                // start or a read threw.
                process.Close();
                process.Dispose();
            }
            return success;
        }

        /// <summary>
        /// Same as the overload above except that standard output is redirected and drained
        /// without being returned.
        /// </summary>
        public static bool ExecuteCmdCommand(string commandLine, ref string errormsg)
        {
            var success = false;
            var process = new Process();
            var command = "";
            try
            {
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                command = commandLine;
                process.StandardInput.WriteLine(command);
                process.StandardInput.WriteLine("exit");

                var outputTask = process.StandardOutput.ReadToEndAsync();
                errormsg = process.StandardError.ReadToEnd();
                // Waiting here makes sure the output read has finished before WaitForExit, even
                // though its text is dropped.
                outputTask.Wait();
                if (!string.IsNullOrEmpty(errormsg))
                {
                    SOLDERALogger.DEFAULT.ErrorFormat("Error occurred when executing command line [{0}]: [{1}]", command, errormsg);
                }

                process.WaitForExit();

                // As in the other overload, only exit code 0 counts as success, and error text
                // alone does not decide it.
                if (process.ExitCode == 0)
                {
                    success = true;
                }
                process.StandardError.Close();
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Error(string.Format("Error occurred when executing command line: [{0}]", commandLine), ex);
            }
            finally
            {
                process.Close();
                process.Dispose();
            }
            return success;
        }

        /// <summary>
        /// Asks WMI on the local machine to create the process through Win32_Process.Create and
        /// does not wait for it, so neither its output nor its exit code comes back. Failures to
        /// connect or invoke are logged and swallowed.
        /// </summary>
        public static void ExecuteWMICMDNoWait(string commandLine)
        {
            //Make the connection
            try
            {
                using (WMIConnection conn = new WMIConnection("localhost", null, null, true))
                {
                    conn.CreateWMIPath(@"\root\cimv2");
                    ManagementScope newScope = conn.CreateWMIScope();

                    ObjectGetOptions newOptions = new ObjectGetOptions();
                    ManagementPath newWin32_ProcessPath = new ManagementPath("Win32_Process");
                    ManagementPath newWin32_ProcessStartupPath = new ManagementPath("Win32_ProcessStartup");
                    ManagementClass newClass = new ManagementClass(newScope, newWin32_ProcessPath, newOptions);
                    ManagementClass newClassStartup = new ManagementClass(newScope, newWin32_ProcessStartupPath, newOptions);

                    ManagementObject newStartup = newClassStartup.CreateInstance();
                    newStartup["ShowWindow"] = 1;
                    ManagementBaseObject newInParams = newClass.GetMethodParameters("Create");
                    newInParams["CommandLine"] = commandLine;
                    newInParams["ProcessStartupInformation"] = newStartup;
                    // The returned object is only written to the debug log, and this method
                    // reports nothing back to its caller.
                    ManagementBaseObject result = newClass.InvokeMethod("Create", newInParams, null);
                    SOLDERALogger.DEFAULT.DebugFormat("Run cmd=[{0}],return {1}", commandLine, result);
                }
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Error("Exec WMI Command failed:", ex);
            }



        }


        /// <summary>
        /// Convenience form that discards the error text and returns only whether cmd.exe exited
        /// with 0.
        /// </summary>
        public static bool ExecuteCmdCommand(string commandLine)
        {
            string errorMsg = "";
            return ExecuteCmdCommand(commandLine, ref errorMsg);
        }

        /// <summary>
        /// Starts fileName directly with param, without a shell or redirected streams, and blocks
        /// until it exits. If starting or waiting throws, the result stays -1 and the exception
        /// message goes to the console, not the log. Close in finally releases the handle either
        /// way.
        /// </summary>
        public static int ExecuteCmdCommand(string fileName, string param)
        {
            int ExitCode = -1;//cannot start the process
            ProcessStartInfo ProcessInfo;
            Process Process;
            ProcessInfo = new ProcessStartInfo();
            ProcessInfo.Arguments = param;
            ProcessInfo.CreateNoWindow = true;
            ProcessInfo.FileName = fileName;
            ProcessInfo.RedirectStandardError = false;
            ProcessInfo.RedirectStandardOutput = false;
            ProcessInfo.UseShellExecute = false;
            Process = null;
            try
            {
                Process = Process.Start(ProcessInfo);
                Process.WaitForExit();
                ExitCode = Process.ExitCode;
                SOLDERALogger.DEFAULT.Info("exit code:" + ExitCode);
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }
            finally
            {
                if (Process != null)
                {
                    Process.Close();
                }
            }
            return ExitCode;
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
        public static int ExecuteCmd(string fileName, string paras)
        {
            // Runs with no stream redirected, by delegating with every capture flag false.
            return ExecuteCmd(fileName, paras, false, false, false);
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
        public static int ExecuteCmd(string fileName, string paras, bool standardOutput, bool standardInput, bool StandardError)
        {
            string outputStr = "";
            string inputStr = "";
            string errorStr = "";
            // Throwaway locals receive the captured text, so callers of this overload get only the
            // exit code.
            return ExecuteCmd(fileName, paras, ref outputStr, ref inputStr, ref errorStr, standardOutput, standardInput, StandardError);
        }

        /// <summary>
        /// The Process created here is never started and only holds the start info. Running,
        /// capturing and the exit code come from RunCommands.GetCommandOutput. The trailing false
        /// is the same argument that the autoInputExit overload lets callers choose.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
        public static int ExecuteCmd(string fileName, string paras, ref string outputStr, ref string inputStr, ref string errorStr, bool standardOutput, bool standardInput, bool StandardError)
        {
            using (Process process = new Process())
            {
                var startInfo = new ProcessStartInfo();
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.Arguments = paras;
                startInfo.FileName = fileName;
                startInfo.RedirectStandardOutput = standardOutput;
                startInfo.RedirectStandardInput = standardInput;
                startInfo.RedirectStandardError = StandardError;
                startInfo.ErrorDialog = false;
                process.StartInfo = startInfo;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo = startInfo;

                return RunCommands.GetCommandOutput(startInfo, ref outputStr, ref inputStr, ref errorStr, standardOutput, standardInput, StandardError, false);
            }
        }

        /// <summary>
        /// Differs from the other delegating overloads by forwarding expectExitCode and passing
        /// true as the last argument to RunCommands.GetCommandOutput.
        /// </summary>
        public static int ExecuteCmd(string fileName, string paras, ref string outputStr, ref string inputStr, ref string errorStr, bool standardOutput, bool standardInput, bool StandardError, int expectExitCode)
        {
            using (Process process = new Process())
            {
                var startInfo = new ProcessStartInfo();
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.Arguments = paras;
                startInfo.FileName = fileName;
                startInfo.RedirectStandardOutput = standardOutput;
                startInfo.RedirectStandardInput = standardInput;
                startInfo.RedirectStandardError = StandardError;
                startInfo.ErrorDialog = false;
                process.StartInfo = startInfo;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo = startInfo;

                return RunCommands.GetCommandOutput(startInfo, ref outputStr, ref inputStr, ref errorStr, standardOutput, standardInput, StandardError, expectExitCode, true);
            }
        }

        /// <summary>
        /// Same setup as the other delegating overloads, with autoInputExit passed through in place
        /// of the fixed false.
        /// </summary>
        public static int ExecuteCmd(string fileName, string paras, ref string outputStr, ref string inputStr, ref string errorStr, bool standardOutput, bool standardInput, bool StandardError, bool autoInputExit)
        {
            using (Process process = new Process())
            {
                var startInfo = new ProcessStartInfo();
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.Arguments = paras;
                startInfo.FileName = fileName;
                startInfo.RedirectStandardOutput = standardOutput;
                startInfo.RedirectStandardInput = standardInput;
                startInfo.RedirectStandardError = StandardError;
                startInfo.ErrorDialog = false;
                process.StartInfo = startInfo;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo = startInfo;

                return RunCommands.GetCommandOutput(startInfo, ref outputStr, ref inputStr, ref errorStr, standardOutput, standardInput, StandardError, autoInputExit);
            }
        }



        /// <summary>
        /// Runs fileName itself instead of going through RunCommands. inputStr is overwritten with
        /// the launched command line, and each captured stream that is non-empty is logged.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true, Flags = SecurityPermissionFlag.Execution)]
        public static int ExecuteCmd(string fileName, string paras, ref string outputStr, ref string inputStr, ref string errorStr, bool standardOutput, bool standardInput, bool StandardError, string username, string password)
        {
            int ExitCode;
            using (Process process = new Process())
            {
                var startInfo = new ProcessStartInfo();
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.Arguments = paras;
                startInfo.FileName = fileName;
                startInfo.RedirectStandardOutput = standardOutput;
                startInfo.RedirectStandardInput = standardInput;
                startInfo.RedirectStandardError = StandardError;
                process.StartInfo = startInfo;
                process.Start();
                inputStr = fileName + " " + paras;
                // errorTask exists only when error is redirected and is read only under the same
                // flag. Starting the error read before the blocking output read keeps a full error
                // pipe from stalling the child.
                var errorTask = StandardError ? process.StandardError.ReadToEndAsync() : null;
                if (standardOutput)
                {
                    // Standard error is drained in the background while output is read.
                    outputStr = process.StandardOutput.ReadToEnd();
                    if (outputStr.Length > 0)
                    {
                        SOLDERALogger.DEFAULT.Info(outputStr);
                    }

                }
                if (StandardError)
                {
                    // Result waits for the background error read, which happens here only after
                    // output has reached end of file.
                    errorStr = errorTask.Result;
                    if (errorStr.Length > 0)
                    {
                        SOLDERALogger.DEFAULT.Log(errorStr);
                    }

                }

                // The exit code is read after waiting, and the using block disposes the process
                // before the code is returned.
                process.WaitForExit();
                ExitCode = process.ExitCode;
            }
            return ExitCode;
        }

        /// <summary>
        /// Passes throwaway ref strings to the overload above, so only the exit code reaches the
        /// caller.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
        public static int ExecuteCmd(string fileName, string paras, bool standardOutput, bool standardInput, bool StandardError, string username, string password)
        {
            string outputStr = "";
            string inputStr = "";
            string errorStr = "";
            return ExecuteCmd(fileName, paras, ref outputStr, ref inputStr, ref errorStr, standardOutput, standardInput, StandardError, username, password);
        }

        /// <summary>
        /// Builds the arguments /accepteula, \\host, a quoted -u user and a quoted -p password,
        /// followed by commandLine as is. The logged copy has the password replaced by asterisks.
        /// The result is ExecuteCmdCommand(fileName, param)'s exit code, so -1 means the tool could
        /// not be started.
        /// </summary>
        public static int ExecuteRemoteCommand(string commandLine, string psExecPath, string host, string username, string password)
        {
            string param = string.Format(" /accepteula \\\\{0} -u \"{1}\" -p \"{2}\" {3}", host, username, password, commandLine);
            string logParam = string.Format(" /accepteula \\\\{0} -u \"{1}\" -p \"{2}\" {3}", host, username, "******", commandLine);
            SOLDERALogger.DEFAULT.Info("[" + host + "] " + psExecPath + " " + logParam);
            return ExecuteCmdCommand(psExecPath, param);
        }
    }
}
