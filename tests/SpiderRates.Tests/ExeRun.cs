using System;
using System.Diagnostics;
using System.IO;
using SpiderRates;

namespace SpiderRates.Tests
{
    /// <summary>
    /// Runs a copy of SpiderRates.exe with mono in a temp folder of its own: every path that ends
    /// in CloseApplication ends the process that runs it, so it can't run in the test host.
    /// </summary>
    static class ExeRun
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "SpiderRates-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static int Start(string folder)
        {
            File.Copy(typeof(HotelInterfaceTools).Assembly.Location, Path.Combine(folder, "SpiderRates.exe"));
            ProcessStartInfo info = new ProcessStartInfo("mono", "SpiderRates.exe") { WorkingDirectory = folder, UseShellExecute = false };
            using (Process process = Process.Start(info))
            {
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("SpiderRates.exe did not exit");
                }
                return process.ExitCode;
            }
        }
    }
}
