using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolneRen.Tests
{
    public class AlririoHTTPTests : System.IDisposable
    {
        private readonly StandInMachine machine = StandInMachine.InProcess();

        public void Dispose()
        {
            machine.Dispose();
        }

        [Fact]
        public void GetGDUrlGivesTheGlobalDownloadServerAndMakesTheDataFolder()
        {
            Assert.Equal("http://global-download.updater.example/GDFiles", AlririoHTTP.GetGDUrl());
            Assert.True(Directory.Exists(Path.Combine(StandInMachine.DataDir, "Download")));
        }
    }
}
