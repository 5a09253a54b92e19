using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpiderRates.Tests
{
    /// <summary>
    /// Whole runs of SpiderRates.exe, as the hotel software starts it, against the rate-plan
    /// service stand-in and its hotels.xml.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void WithoutIniEndsWithCode1AndWritesNothing()
        {
            string folder = ExeRun.NewFolder();

            Assert.Equal(1, ExeRun.Start(folder));
            // With no IfcSettings.ini the copied exe must be the only entry left, so no log folder
            // or output file may appear.
            Assert.Equal(new[] { Path.Combine(folder, "SpiderRates.exe") }, Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void WithoutConfigFpwEndsBeforeTheRequest()
        {
            string folder = ExeRun.NewFolder();
            // A bare TcpListener takes the service's place and never answers; Pending then shows
            // whether SpiderRates tried to connect at all, with CONFIG.FPW left out by passing
            // false.
            TcpListener service = new TcpListener(IPAddress.Loopback, 0);
            service.Start();
            ExeRun.WriteSettings(folder, "http://127.0.0.1:" + ((IPEndPoint)service.LocalEndpoint).Port + "/", false, "hotelCode=H1001", "password=seeblick-2026");

            Assert.Equal(1, ExeRun.Start(folder));
            Assert.False(service.Pending());
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "itfc")));
            service.Stop();
        }

        [Fact]
        public void SuccessWritesRateCodesCsvDbfAndOkFile()
        {
            string folder = ExeRun.NewFolder();
            using (RatePlanService service = new RatePlanService())
            {
                // The hotel code and password match an entry the test expects in hotels.xml, and
                // with oleDb and rates set the run is expected to write both the csv and the dbf.
                ExeRun.WriteSettings(folder, service.Url, true, "hotelCode=H1001", "hotelName=Hotel Seeblick", "password=seeblick-2026", "oleDb=T", "rates=T");
                Assert.Equal(1, ExeRun.Start(folder));
            }
            string log = ExeRun.LogFolder(folder);

            XElement answer = XElement.Load(Path.Combine(folder, "itfc", "RatePlanAsRS.xml"));
            // The three rate plan codes must keep the order BAR, HP, NR14 in the saved answer and
            // in RateCodeInfo.xml.
            Assert.Equal(new[] { "BAR", "HP", "NR14" }, answer.Descendants().Where(e => e.Name.LocalName == "RatePlan").Select(e => (string)e.Attribute("RatePlanCode")));
            XElement rateCodes = XElement.Load(Path.Combine(folder, "itfc", "RateCodeInfo.xml"));
            Assert.Equal(new[] { "BAR", "HP", "NR14" }, rateCodes.Elements("Table").Select(t => (string)t.Element("ra_ratcode")));
            // Each row holds code, description and EUR, and the last two columns stay empty.
            Assert.Equal(
                "ra_ratcode,ra_priced,ra_curency,ra_ratier,ra_ratierd" + Environment.NewLine +
                "BAR,Best Available Rate,EUR,," + Environment.NewLine +
                "HP,Halbpension,EUR,," + Environment.NewLine +
                "NR14,Nicht stornierbar 14 Tage,EUR,," + Environment.NewLine,
                File.ReadAllText(Path.Combine(log, "rates_S.csv")));
            Assert.True(File.Exists(Path.Combine(log, "RateCodeOK.dat")));

            byte[] dbf = File.ReadAllBytes(Path.Combine(log, "rates_S.dbf"));
            // Count, header length and record length sit at dBase header offsets 4, 8 and 10;
            // record i starts at headerLength + i * recordLength.
            int count = BitConverter.ToInt32(dbf, 4), headerLength = BitConverter.ToInt16(dbf, 8), recordLength = BitConverter.ToInt16(dbf, 10);
            string[] records = Enumerable.Range(0, count).Select(i => Encoding.ASCII.GetString(dbf, headerLength + i * recordLength, recordLength)).ToArray();
            // Each record is the blank deletion flag, the code padded to 35, the description
            // padded to 30, then EUR and blanks, so 1 + 35 + 30 + 4 + 65 = 135 characters.
            Assert.Equal(new[] {
                " " + "BAR".PadRight(35) + "Best Available Rate".PadRight(30) + "EUR " + new string(' ', 65),
                " " + "HP".PadRight(35) + "Halbpension".PadRight(30) + "EUR " + new string(' ', 65),
                " " + "NR14".PadRight(35) + "Nicht stornierbar 14 Tage".PadRight(30) + "EUR " + new string(' ', 65) }, records);
        }

        [Fact]
        public void WrongPasswordSavesTheErrorAndDeletesOkFile()
        {
            string folder = ExeRun.NewFolder();
            using (RatePlanService service = new RatePlanService())
            {
                ExeRun.WriteSettings(folder, service.Url, true, "hotelCode=H1001", "password=wrong");
                // An OK file from an earlier run is planted, so the test shows that a failed
                // answer removes it.
                File.WriteAllText(Path.Combine(ExeRun.LogFolder(folder), "RateCodeOK.dat"), "from an earlier run");
                Assert.Equal(1, ExeRun.Start(folder));
            }

            Assert.False(File.Exists(Path.Combine(ExeRun.LogFolder(folder), "RateCodeOK.dat")));
            XElement answer = XElement.Load(Path.Combine(folder, "itfc", "RatePlanAsRS.xml"));
            Assert.Equal("Authorization error", answer.Descendants().Single(e => e.Name.LocalName == "Error").Value);
            Assert.False(File.Exists(Path.Combine(ExeRun.LogFolder(folder), "rates_S.csv")));
        }
    }
}
