/*
 * Calls two HotelInterfaceTools helpers directly in the test host, without starting a process, and
 * checks how RSSuccess reads a response text and how getPath reads the Default lines of
 * CONFIG.FPW.
 */
using System.IO;
using Xunit;

namespace SpiderRates.Tests
{
    /// <summary>
    /// The rules that a run rests on, in branches that a run against the stand-in doesn't reach.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void RSSuccessFindsSuccessPastAnErrorAndElseGivesTheLastText()
        {
            // A Success element is expected to count even when an Errors block comes before it; an
            // error with text gives that text, an empty Error gives "Error", and null gives an
            // empty string.
            Assert.Equal("Success", HotelInterfaceTools.RSSuccess("<RS><Errors><Error Code=\"1\">Busy</Error></Errors><Success/><Note>later</Note></RS>"));
            Assert.Equal("Invalid hotel code", HotelInterfaceTools.RSSuccess("<RS><Errors><Error Code=\"392\">Invalid hotel code</Error></Errors></RS>"));
            Assert.Equal("Error", HotelInterfaceTools.RSSuccess("<RS><Errors><Error Code=\"392\"/></Errors></RS>"));
            Assert.Equal("", HotelInterfaceTools.RSSuccess(null));
        }

        [Fact]
        public void GetPathTakesTheLastDefaultLineForLogAndDbf()
        {
            string folder = ExeRun.NewFolder() + "/";
            // Two Default lines with another key between them: both expected paths are built on
            // the last one, C:\HoRes8\Hotel, and asking for "ifc" is expected to give null.
            File.WriteAllLines(folder + "CONFIG.FPW", new[] { "Default=C:\\Old", "TMPFILES=C:\\Temp", "Default=C:\\HoRes8\\Hotel" });

            Assert.Equal("C:\\HoRes8\\Hotel\\ifc\\internet\\spider\\", HotelInterfaceTools.getPath(folder, "Log"));
            Assert.Equal("C:\\HoRes8\\Hotel\\dbf\\", HotelInterfaceTools.getPath(folder, "dbf"));
            Assert.Null(HotelInterfaceTools.getPath(folder, "ifc"));
        }
    }
}
