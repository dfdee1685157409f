using System;
using System.IO;
using System.Xml.Linq;

namespace SolneRen.Tests
{
    // A stand-in machine in a scratch folder: Mono's registry (MONO_REGISTRY_PATH), the WMI
    // repository (WMI_REPOSITORY), and the updater's INI in the brand's data folder.
    class StandInMachine : IDisposable
    {
        public const string Model = "TM5-101";
        public const string Serial = "SN0123456789ABCDEF";
        public const string OSSku = "48";

        public static readonly string BrandRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Alririo");
        public static readonly string DataDir = Path.Combine(BrandRoot, "Alririo Updater");

        public readonly string Root;
        public readonly string Registry;
        public readonly string WmiRepository;

        public StandInMachine()
        {
            Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin-" + Guid.NewGuid().ToString("N"));
            Registry = Path.Combine(Root, "registry");
            WmiRepository = Path.Combine(Root, "wmi.xml");
            Directory.CreateDirectory(Root);
            new XElement("Repository",
                new XElement("Win32_ComputerSystem", new XAttribute("Model", Model), new XAttribute("Manufacturer", "Alririo")),
                new XElement("Win32_BIOS", new XAttribute("SerialNumber", Serial), new XAttribute("SMBIOSBIOSVersion", "V1.05")),
                new XElement("Win32_OperatingSystem", new XAttribute("Caption", "Microsoft Windows 10 Pro"), new XAttribute("OperatingSystemSKU", OSSku)),
                new XElement("Win32_LogicalDisk", new XAttribute("DeviceID", "C:"), new XAttribute("FreeSpace", "1073741824"))).Save(WmiRepository);
            SetValue(@"SOFTWARE\OEM\Metadata", "Brand", "Alririo");
            SetValue(@"SOFTWARE\Alririo\ALU SIID", "SIID", "SIID-42");
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(Path.Combine(DataDir, "_UpdaterService_CFG.ini"), ";ALU Service configuration file\r\n");
        }

        // This test process reads the registry and WMI of one stand-in machine, set up once.
        public static StandInMachine InProcess()
        {
            if (inProcess == null)
            {
                inProcess = new StandInMachine();
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", inProcess.Registry);
                Environment.SetEnvironmentVariable("WMI_REPOSITORY", inProcess.WmiRepository);
            }
            else
            {
                Directory.CreateDirectory(DataDir);
                File.WriteAllText(Path.Combine(DataDir, "_UpdaterService_CFG.ini"), ";ALU Service configuration file\r\n");
            }
            return inProcess;
        }
        private static StandInMachine inProcess;

        public void SetValue(string key, string name, string value)
        {
            string dir = Path.Combine(Registry, "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'));
            string file = Path.Combine(dir, "values.xml");
            Directory.CreateDirectory(dir);
            XElement values = File.Exists(file) ? XElement.Load(file) : new XElement("values");
            values.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", "string"), value));
            values.Save(file);
        }

        public void Dispose()
        {
            if (Directory.Exists(BrandRoot))
                Directory.Delete(BrandRoot, true);
            if (this != inProcess)
                Directory.Delete(Root, true);
        }
    }
}
