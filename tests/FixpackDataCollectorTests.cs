using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;

namespace SolneRen.Tests
{
    public class FixpackDataCollectorTests : IDisposable
    {
        /// <summary>
        /// The uninstall entry whose DisplayVersion is reported as ALUVer.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{EE171732-BEB4-4576-887D-CB62727F01CA}";
        /// <summary>
        /// The file where reports that could not be sent are kept.
        /// </summary>
        private static readonly string ResultFile = Path.Combine(StandInMachine.DataDir, "ALU_FPResult.xml");
        private readonly StandInMachine machine = new StandInMachine();

        public void Dispose()
        {
            machine.Dispose();
        }

        private static string HiddenItem(string guid)
        {
            // Seventeen pipe-joined fields, with guid at the GUID position (13), e.g.
            // "...field12|{HIDDEN-1}|field14...".
            return "<Items>" + string.Join("|", Enumerable.Range(0, 17).Select(i => i == (int)ItemField.GUID ? guid : "field" + i)) + "</Items>";
        }

        // -fpb runs as on a 32-bit Windows, without ProgramFiles(x86); -fp on a machine whose
        // brand is the updater's BrandName, without the OEM key.
        [Theory]
        [InlineData("-fpd", "0", "FPD", "Y", "Y")]
        [InlineData("-fpb", "1705", "FPB", "N", "Y")]
        [InlineData("-fp", "1603", "FP", "N", "N")]
        public void ReportsTheInstallResult(string mode, string code, string type, string updated, string status)
        {
            // Only the -fpb row runs without ProgramFiles(x86).
            machine.ProgramFilesX86 = mode != "-fpb";
            if (mode == "-fp")
            {
                // SetValue lower-cases key paths, so the OEM key lives under software/oem;
                // deleting it leaves BrandName as the only brand source.
                Directory.Delete(Path.Combine(machine.Registry, "LocalMachine", "software", "oem"), true);
                machine.SetValue(@"SOFTWARE\Alririo\Live Updater", "BrandName", "Alririo");
            }
            machine.SetValue(UninstallKey, "DisplayVersion", "1.02.3600");
            // The report's HIDDEN attribute must join the GUIDs of both items with a comma, in
            // file order.
            File.WriteAllText(Path.Combine(StandInMachine.DataDir, "ALU_Hidden.xml"), "<Hidden>" + HiddenItem("{HIDDEN-1}") + HiddenItem("{HIDDEN-2}") + "</Hidden>");
            XmlDocument fixpack = new XmlDocument();
            // FixpackInfo.xml sits beside the test binaries; its ID and GUID must reappear as the
            // Node's URL and GUID.
            fixpack.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixpackInfo.xml"));
            using (StandInServer server = new StandInServer(machine.Root))
            {
                Assert.Equal(0, machine.Run(server.Port, "de_DE.UTF-8", mode, code));

                XmlDocument report = new XmlDocument();
                report.LoadXml(Encoding.UTF8.GetString(server.Bodies().Single()));
                XmlElement update = (XmlElement)report.SelectSingleNode("/Result/AlririoLiveUpdate");
                Assert.Equal("Alririo", update.GetAttribute("Brand"));
                Assert.Equal(StandInMachine.Model, update.GetAttribute("Model"));
                Assert.Equal(StandInMachine.Serial, update.GetAttribute("SN"));
                Assert.Equal(StandInMachine.OSCode, update.GetAttribute("OSSku"));
                // DE comes from the de_DE locale passed to Run.
                Assert.Equal("DE", update.GetAttribute("Lan"));
                Assert.Equal("SIID-42", update.GetAttribute("SIID"));
                Assert.Equal("1.02.3600", update.GetAttribute("ALUVer"));
                XmlElement node = (XmlElement)update.SelectSingleNode("Node");
                Assert.Equal(fixpack.DocumentElement["ID"].InnerText, node.GetAttribute("URL"));
                Assert.Equal(fixpack.DocumentElement["GUID"].InnerText, node.GetAttribute("GUID"));
                Assert.Equal("{HIDDEN-1},{HIDDEN-2}", node.GetAttribute("HIDDEN"));
                Assert.Equal(type, node.GetAttribute("ResultType"));
                Assert.Equal(updated, node.GetAttribute("UPDATED"));
                Assert.Equal(status, node.GetAttribute("STATUS"));
                Assert.Equal(code, node.InnerText);
                Assert.False(File.Exists(ResultFile));
            }
        }

        [Fact]
        public void KeepsTheUnsentReportsForAnUpdaterFrom1023500()
        {
            int closed = StandInServer.ClosedPort();
            machine.SetValue(UninstallKey, "DisplayVersion", "1.02.3499");
            // With updater version 1.02.3499 a failed send keeps nothing; from 1.02.3500 on, each
            // failed run adds one Node to the same file, in run order.
            Assert.Equal(0, machine.Run(closed, "en_US.UTF-8", "-fpd", "0"));
            Assert.False(File.Exists(ResultFile));

            machine.SetValue(UninstallKey, "DisplayVersion", "1.02.3500");
            Assert.Equal(0, machine.Run(closed, "en_US.UTF-8", "-fpd", "0"));
            Assert.Equal(0, machine.Run(closed, "en_US.UTF-8", "-fp", "1603"));

            XmlDocument kept = new XmlDocument();
            kept.Load(ResultFile);
            Assert.Equal(StandInMachine.Serial, ((XmlElement)kept.SelectSingleNode("/Result/AlririoLiveUpdate")).GetAttribute("SN"));
            Assert.Equal(new[] { "FPD 0", "FP 1603" }, kept.SelectNodes("/Result/AlririoLiveUpdate/Node").Cast<XmlElement>().Select(n => n.GetAttribute("ResultType") + " " + n.InnerText));
        }

        [Fact]
        public void DoesNothingOnAWrongCallOrWithoutABrand()
        {
            machine.SetValue(UninstallKey, "DisplayVersion", "1.02.3500");
            using (StandInServer server = new StandInServer(machine.Root))
            {
                // Exactly two arguments are needed; one or three make the program send and keep
                // nothing.
                Assert.Equal(0, machine.Run(server.Port, "en_US.UTF-8", "-fpd"));
                Assert.Equal(0, machine.Run(server.Port, "en_US.UTF-8", "-fpd", "0", "extra"));

                Directory.Delete(Path.Combine(machine.Registry, "LocalMachine", "software", "oem"), true);
                // A new machine sets no BrandName, so removing the OEM key leaves no brand, and
                // the run must do nothing.
                Assert.Equal(0, machine.Run(server.Port, "en_US.UTF-8", "-fpd", "0"));

                Assert.Empty(server.Requests());
                Assert.False(File.Exists(ResultFile));
            }
        }
    }
}
