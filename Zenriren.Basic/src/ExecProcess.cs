using System;
using System.Diagnostics;

namespace Zenriren.Basic
{
    /// <summary>
    /// Runs an external program, waits for it and returns what it wrote; useCmd runs it through
    /// "cmd /c". An elevated call asks Windows for administrator rights.
    /// </summary>
    public class ExecProcess
    {
        public string FileName { get; set; }
        public string Arguments { get; set; }
        public bool Elevated { get; set; }
        public bool useCmd { get; set; }
        public int ExitCode { get; set; }

        public ExecProcess(string fileName, string arguments, bool elevated)
        {
            FileName = fileName;
            Arguments = arguments;
            Elevated = elevated;
        }

        /// <summary>
        /// Returns standard output and standard error; an elevated start on Windows runs through
        /// the shell, which gives no output.
        /// </summary>
        public string StartAndWaitForExit()
        {
            ProcessStartInfo psi = useCmd
                ? new ProcessStartInfo("cmd", "/c " + FileName + " " + Arguments)
                : new ProcessStartInfo(FileName, Arguments);
            psi.CreateNoWindow = true;
            psi.UseShellExecute = Elevated && Environment.OSVersion.Platform == PlatformID.Win32NT;
            if (psi.UseShellExecute)
            {
                psi.Verb = "runas";
            }
            else
            {
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
            }

            using (Process p = Process.Start(psi))
            {
                string output = "";
                if (!psi.UseShellExecute)
                {
                    var err = p.StandardError.ReadToEndAsync();
                    output = p.StandardOutput.ReadToEnd() + err.Result;
                }
                p.WaitForExit();
                ExitCode = p.ExitCode;
                return output;
            }
        }
    }
}
