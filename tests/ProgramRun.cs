using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace UnSetup.Tests
{
    /// <summary>
    /// Starts the built program under mono as a user does, and reads what the Msiexec stand-in reports.
    /// </summary>
    static class ProgramRun
    {
        public static readonly string Stubs = FindStubs();

        static string FindStubs()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir, "stubs");
        }

        /// <summary>Runs the program with stubs/ first on PATH and MONO_IOMAP=all; returns its exit code and error output.</summary>
        public static int Run(string arguments, IDictionary<string, string> environment, out string errors)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono",
                "\"" + typeof(UnSetup).Assembly.Location + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            info.StandardErrorEncoding = Encoding.UTF8;
            info.EnvironmentVariables["PATH"] = Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (KeyValuePair<string, string> pair in environment)
                info.EnvironmentVariables[pair.Key] = pair.Value;
            using (Process process = Process.Start(info))
            {
                Task<string> error = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(30000))
                {
                    process.Kill();
                    Assert.Fail("the program did not end within 30 s");
                }
                errors = error.Result;
                return process.ExitCode;
            }
        }

        /// <summary>Waits, at most 10 s, for the stand-in's report in the file MSIEXEC_LOG names (the test creates it).</summary>
        public static string[] WaitForReport(string log)
        {
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (new FileInfo(log).Length == 0 && DateTime.Now < deadline)
                Thread.Sleep(50);
            return File.ReadAllLines(log);
        }
    }
}
