using System;
using System.Diagnostics;
using SOLDERALog;

namespace torsatra.Common.WMI
{
    public static class RunCommands
    {
        public static int GetCommandOutput(ProcessStartInfo startInfo, ref string outputStr, ref string inputStr, ref string errorStr, bool standardOutput, bool standardInput, bool standardError, bool autoInputExit)
        {
            return GetCommandOutput(startInfo, ref outputStr, ref inputStr, ref errorStr, standardOutput, standardInput, standardError, 0, autoInputExit);
        }

        /// <summary>
        /// Runs the process and returns its exit code. With input redirected, inputStr is written
        /// to it, then "exit" when autoInputExit is set, and input is closed. Redirected output and
        /// error text are returned in outputStr and errorStr; the error pipe is read in the
        /// background so neither pipe can fill up and block. An exit code other than
        /// expectExitCode is logged as an error.
        /// </summary>
        public static int GetCommandOutput(ProcessStartInfo startInfo, ref string outputStr, ref string inputStr, ref string errorStr, bool standardOutput, bool standardInput, bool standardError, int expectExitCode, bool autoInputExit)
        {
            startInfo.RedirectStandardOutput = standardOutput;
            startInfo.RedirectStandardInput = standardInput;
            startInfo.RedirectStandardError = standardError;
            using (Process process = Process.Start(startInfo))
            {
                var errorTask = standardError ? process.StandardError.ReadToEndAsync() : null;
                if (standardInput)
                {
                    if (!string.IsNullOrEmpty(inputStr))
                    {
                        process.StandardInput.WriteLine(inputStr);
                    }
                    if (autoInputExit)
                    {
                        process.StandardInput.WriteLine("exit");
                    }
                    process.StandardInput.Close();
                }
                if (standardOutput)
                {
                    outputStr = process.StandardOutput.ReadToEnd();
                }
                if (errorTask != null)
                {
                    errorStr = errorTask.Result;
                }
                process.WaitForExit();
                if (process.ExitCode != expectExitCode)
                {
                    SOLDERALogger.DEFAULT.ErrorFormat("[{0} {1}] exited with code {2}: {3}", startInfo.FileName, startInfo.Arguments, process.ExitCode, errorStr);
                }
                return process.ExitCode;
            }
        }
    }
}
