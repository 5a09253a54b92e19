using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpiderRates.Tests
{
    public class StartTests
    {
        [Fact]
        public void WithoutIniEndsWithCode1AndWritesNothing()
        {
            string folder = ExeRun.NewFolder();

            Assert.Equal(1, ExeRun.Start(folder));
            Assert.Equal(new[] { Path.Combine(folder, "SpiderRates.exe") }, Directory.GetFileSystemEntries(folder));
        }
    }
}
