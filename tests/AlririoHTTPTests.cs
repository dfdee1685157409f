using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolneRen.Tests
{
    public class AlririoHTTPTests : IDisposable
    {
        /// <summary>
        /// A minimal list that serves both as the content on the server and as the text the calls
        /// are expected to return.
        /// </summary>
        private const string List = "<?xml version=\"1.0\" encoding=\"utf-8\"?><ServerInfo><Item Type=\"Driver\" Version=\"1.0\" /></ServerInfo>";
        /// <summary>
        /// InProcess gives every test the same machine and only resets its data folder.
        /// </summary>
        private readonly StandInMachine machine = StandInMachine.InProcess();
        private readonly StandInServer server;

        public AlririoHTTPTests()
        {
            // A new folder per test, because the shared machine's Root is not deleted between
            // tests.
            server = new StandInServer(Path.Combine(machine.Root, Guid.NewGuid().ToString("N")));
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
            // Tests start in the folder that holds ALU_Config.xml; the GetXmlData test moves away
            // from it to show that the registry path is used instead.
            Environment.CurrentDirectory = machine.ConfigDir;
            // LC_ALL and LC_MESSAGES override LANG under POSIX, so they are cleared to make the
            // German locale decide; the expected list path carries DE.
            Environment.SetEnvironmentVariable("LC_ALL", null);
            Environment.SetEnvironmentVariable("LC_MESSAGES", null);
            Environment.SetEnvironmentVariable("LANG", "de_DE.UTF-8");
        }

        public void Dispose()
        {
            server.Dispose();
            machine.Dispose();
        }

        /// <summary>
        /// Writes the data at the server path that matches the URL path and returns the local file
        /// path, which the gzip test reopens to fill.
        /// </summary>
        private string Serve(string path, byte[] data)
        {
            path = Path.Combine(server.Content, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Two upper-case hex digits per byte, e.g. {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        [Fact]
        public void GetGDUrlGivesTheGlobalDownloadServerAndMakesTheDataFolder()
        {
            Assert.Equal("http://global-download.updater.example/GDFiles", AlririoHTTP.GetGDUrl());
            Assert.True(Directory.Exists(Path.Combine(StandInMachine.DataDir, "Download")));
        }

        [Fact]
        public void GetXmlDataFetchesThisMachinesListWithSignedHeaders()
        {
            string name = string.Format("ServerInfo/DE/{0}/{0}_{1}_DE.xml", StandInMachine.Model, StandInMachine.OSCode);
            Serve(name, Encoding.UTF8.GetBytes(List));

            // The OS code comes from the install folder's ALU_Config.xml, wherever the caller runs.
            machine.SetValue(@"SOFTWARE\Alririo\Live Updater", "InstalledPath", machine.ConfigDir);
            Environment.CurrentDirectory = machine.Root;
            string err;
            Assert.Equal(List, AlririoHTTP.GetXmlData(out err));
            Assert.Equal("", err);

            // The recorded headers, one per line: the request line, then SN, then Alririo.
            string[] request = server.Requests().Single().Split('\n');
            Assert.Equal("GET http://ws.updates.example/" + name, request[0]);
            Assert.Equal("SN: " + StandInMachine.Serial, request[1]);
            string alririo = request[2].Substring("Alririo: ".Length);
            // The header starts with "1" and the SHA-1 hex of an empty body, which is 40
            // characters.
            string hash = Hex(SHA1.Create().ComputeHash(new byte[0]));
            Assert.StartsWith("1" + hash, alririo);
            // The 7-character seed changes from request to request, so it is read back from the
            // header rather than predicted.
            string seed = alririo.Substring(1 + hash.Length, 7);
            // The last 10 characters must be the start of the SHA-1 hex over "1", the hash, the
            // seed, the serial and "1", giving a header of 1+40+7+10 = 58 characters.
            string check = Hex(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes("1" + hash + seed + StandInMachine.Serial + "1"))).Substring(0, 10);
            Assert.Equal("1" + hash + seed + check, alririo);
        }

        [Fact]
        public void GetXmlDataByModelSkuLangFetchesTheListGiven()
        {
            // An empty list on the server gives an empty result and an empty error, so emptiness
            // alone is not reported as a failure.
            Serve("ServerInfo/FR/M0/M0_OS7_FR.xml", new byte[0]);
            Serve("ServerInfo/FR/M1/M1_OS7_FR.xml", Encoding.UTF8.GetBytes(List));
            string err;
            Assert.Equal("", AlririoHTTP.GetXmlDataByModelSkuLang("M0", "OS7", "FR", out err));
            Assert.Equal("", err);
            Assert.Equal(List, AlririoHTTP.GetXmlDataByModelSkuLang("M1", "OS7", "FR", out err));
            Assert.Equal("", err);
        }

        [Fact]
        public void GetXmlDataByModelSkuLangGivesTheLocalCopyOnALURC1()
        {
            Serve("ServerInfo/EN/M4/M4_OS7_EN.xml", new byte[0]);
            // An .alurc file holding "1" next to M4's list makes the call return
            // ServerInfo_Local.xml from the data folder; M1 has no such file and still gets the
            // server's list.
            Serve("ServerInfo/EN/M4/M4_OS7_EN.xml.alurc", Encoding.ASCII.GetBytes("1"));
            Serve("ServerInfo/EN/M1/M1_OS7_EN.xml", Encoding.UTF8.GetBytes(List));
            File.WriteAllText(Path.Combine(StandInMachine.DataDir, "ServerInfo_Local.xml"), "<ServerInfo>local</ServerInfo>");
            string err;
            Assert.Equal("<ServerInfo>local</ServerInfo>", AlririoHTTP.GetXmlDataByModelSkuLang("M4", "OS7", "EN", out err));
            Assert.Equal(List, AlririoHTTP.GetXmlDataByModelSkuLang("M1", "OS7", "EN", out err));
        }

        [Fact]
        public void GetXmlDataByModelSkuLangDecodesAGzippedListAndDropsItsBOM()
        {
            using (FileStream file = File.Create(Serve("ServerInfo/EN/M2/M2_OS7_EN.xml.gz", new byte[0])))
            using (GZipStream gzip = new GZipStream(file, CompressionMode.Compress))
            {
                // The UTF-8 preamble (a byte order mark) is put in front of the list, and the
                // result must equal List without it; only the .gz name is served.
                byte[] data = new UTF8Encoding(true).GetPreamble().Concat(Encoding.UTF8.GetBytes(List)).ToArray();
                gzip.Write(data, 0, data.Length);
            }
            string err;
            Assert.Equal(List, AlririoHTTP.GetXmlDataByModelSkuLang("M2", "OS7", "EN", out err));
            Assert.Equal("", err);
        }

        [Fact]
        public void GetXmlDataByModelSkuLangReports503WhenTheListIsMissingOrTheServerUnreachable()
        {
            string err;
            // Nothing is served for M3, so the server's 404 must appear in an error that starts
            // with "503 ".
            Assert.Equal("", AlririoHTTP.GetXmlDataByModelSkuLang("M3", "OS7", "EN", out err));
            Assert.StartsWith("503 ", err);
            Assert.Contains("404", err);

            // A port with no listener gives the same 503 prefix with a connection failure status.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + StandInServer.ClosedPort());
            Assert.Equal("", AlririoHTTP.GetXmlDataByModelSkuLang("M3", "OS7", "EN", out err));
            Assert.StartsWith("503 ", err);
            Assert.EndsWith("Status = ConnectFailure", err);
        }

        [Fact]
        public void PostDataDeliversTheBytes()
        {
            byte[] data = Encoding.UTF8.GetBytes("<Result>posted</Result>");
            string err;
            // On success, PostData returns 0 and sets err to "0", and the server receives the
            // bytes unchanged with an SN header.
            Assert.Equal(0, AlririoHTTP.PostData("http://ws.telemetry.example/", data, out err));
            Assert.Equal("0", err);
            Assert.Equal(data, server.Bodies().Single());
            Assert.StartsWith("POST http://ws.telemetry.example/\nSN: " + StandInMachine.Serial + "\n", server.Requests().Single());

            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + StandInServer.ClosedPort());
            // An unreachable proxy gives -1 and the web status in err.
            Assert.Equal(-1, AlririoHTTP.PostData("http://ws.telemetry.example/", data, out err));
            Assert.EndsWith("Status = ConnectFailure", err);
        }
    }
}
