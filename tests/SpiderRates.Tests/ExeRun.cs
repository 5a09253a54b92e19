using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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

        /// <summary>
        /// Lays out a hotel folder in folder: hotel/CONFIG.FPW (unless left out) whose Default line
        /// gives the LOG folder hotel\ifc\internet\spider\, and itfc/ for itfcPath; then writes
        /// IfcSettings.ini with those paths, the service's address and the given lines.
        /// </summary>
        public static void WriteSettings(string folder, string url, bool configFpw, params string[] lines)
        {
            Directory.CreateDirectory(LogFolder(folder));
            Directory.CreateDirectory(Path.Combine(folder, "itfc"));
            if (configFpw)
                File.WriteAllText(Path.Combine(folder, "hotel", "CONFIG.FPW"), "Default=" + Path.Combine(folder, "hotel") + "\r\n");
            File.WriteAllLines(Path.Combine(folder, "IfcSettings.ini"), new[] {
                "localPath=" + Path.Combine(folder, "hotel") + "/",
                "itfcPath=" + Path.Combine(folder, "itfc") + "/",
                "ratePlanUrl=" + url }.Concat(lines));
        }

        public static string LogFolder(string folder)
        {
            return Path.Combine(folder, "hotel", "ifc", "internet", "spider");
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

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// The rate-plan service stand-in (stubs/RatePlanServer) with the shipped hotels.xml, on a free
    /// port of 127.0.0.1.
    /// </summary>
    sealed class RatePlanService : IDisposable
    {
        readonly Process process;

        public RatePlanService()
        {
            Url = "http://127.0.0.1:" + ExeRun.FreePort() + "/";
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            ProcessStartInfo info = new ProcessStartInfo("mono", "RatePlanServer.exe " + Url + " hotels.xml") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true };
            process = Process.Start(info);
            process.StandardOutput.ReadLine();
        }

        public string Url { get; }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }
}
