using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SolneRen.Tests
{
    // A stand-in machine in a scratch folder: Mono's registry (MONO_REGISTRY_PATH), the WMI
    // repository (WMI_REPOSITORY), a Program Files folder whose ALU_Config.xml maps the running OS
    // to OSCode, and the updater's INI in the brand's data folder.
    class StandInMachine : IDisposable
    {
        public const string Model = "TM5-101";
        public const string Serial = "SN0123456789ABCDEF";
        public const string OSSku = "48";
        /// <summary>
        /// "TESTOS64" in a 64-bit process and "TESTOS32" in a 32-bit one, since IntPtr.Size is 8 or
        /// 4.
        /// </summary>
        public static readonly string OSCode = "TESTOS" + (IntPtr.Size * 8);

        public static readonly string BrandRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Alririo");
        public static readonly string DataDir = Path.Combine(BrandRoot, "Alririo Updater");

        public readonly string Root;
        public readonly string Registry;
        public readonly string WmiRepository;
        public readonly string ProgramFiles;
        public readonly string ConfigDir;
        // False runs the program as on a 32-bit Windows, which sets no ProgramFiles(x86).
        public bool ProgramFilesX86 = true;

        public StandInMachine()
        {
            // A unique folder beside the test binaries; the "N" format gives 32 hex digits with no
            // dashes.
            Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin-" + Guid.NewGuid().ToString("N"));
            Registry = Path.Combine(Root, "registry");
            WmiRepository = Path.Combine(Root, "wmi.xml");
            ProgramFiles = Path.Combine(Root, "Program Files");
            ConfigDir = Path.Combine(ProgramFiles, "Alririo", "Alririo Updater");
            Directory.CreateDirectory(ConfigDir);
            string version = Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor;
            // Both entries share MajorMinor and Type and differ only in SKU, so OSCode is reached
            // only by matching SKU 48, the OperatingSystemSKU in the WMI repository; the SKU 101
            // entry gives OTHER.
            new XElement("ALU_Config",
                new XElement("OSMapping_VistaHigher",
                    new XElement("OS", new XAttribute("MajorMinor", version), new XAttribute("Type", IntPtr.Size * 8), new XAttribute("SKU", "101"), "OTHER"),
                    new XElement("OS", new XAttribute("MajorMinor", version), new XAttribute("Type", IntPtr.Size * 8), new XAttribute("SKU", OSSku), OSCode))).Save(Path.Combine(ConfigDir, "ALU_Config.xml"));
            new XElement("Repository",
                new XElement("Win32_ComputerSystem", new XAttribute("Model", Model), new XAttribute("Manufacturer", "Alririo")),
                new XElement("Win32_BIOS", new XAttribute("SerialNumber", Serial), new XAttribute("SMBIOSBIOSVersion", "V1.05")),
                new XElement("Win32_OperatingSystem", new XAttribute("Caption", "Microsoft Windows 10 Pro"), new XAttribute("OperatingSystemSKU", OSSku)),
                new XElement("Win32_LogicalDisk", new XAttribute("DeviceID", "C:"), new XAttribute("FreeSpace", "1073741824"))).Save(WmiRepository);
            // The OEM brand; the tests delete this key to check BrandName instead.
            SetValue(@"SOFTWARE\OEM\Metadata", "Brand", "Alririo");
            SetValue(@"SOFTWARE\Alririo\ALU SIID", "SIID", "SIID-42");
            NewDataDir();
        }

        // The brand's data folder as the installed updater service leaves it: its INI alone.
        private static void NewDataDir()
        {
            // The whole brand folder is removed, so files left by an earlier test, such as
            // ALU_FPResult.xml, do not carry over.
            if (Directory.Exists(BrandRoot))
                Directory.Delete(BrandRoot, true);
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(Path.Combine(DataDir, "_UpdaterService_CFG.ini"), ";ALU Service configuration file\r\n");
        }

        // This test process reads the registry and WMI of one stand-in machine, set up once.
        public static StandInMachine InProcess()
        {
            // The variables are set only on the first call, so later calls cannot switch machines;
            // they only reset the data folder.
            if (inProcess == null)
            {
                inProcess = new StandInMachine();
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", inProcess.Registry);
                Environment.SetEnvironmentVariable("WMI_REPOSITORY", inProcess.WmiRepository);
            }
            else
                NewDataDir();
            return inProcess;
        }
        private static StandInMachine inProcess;

        public void SetValue(string key, string name, string value)
        {
            // SOFTWARE\OEM\Metadata maps to
            // registry/LocalMachine/software/oem/metadata/values.xml.
            string dir = Path.Combine(Registry, "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'));
            string file = Path.Combine(dir, "values.xml");
            Directory.CreateDirectory(dir);
            XElement values = File.Exists(file) ? XElement.Load(file) : new XElement("values");
            // A value that already has the same name is replaced, so repeated calls keep one entry
            // per name.
            values.Elements().Where(v => (string)v.Attribute("name") == name).Remove();
            values.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", "string"), value));
            values.Save(file);
        }

        // Runs the built FixpackDataCollector.exe under mono on this machine, in the language of
        // the POSIX locale lang, with the proxy at the loopback port given.
        public int Run(int proxyPort, string lang, params string[] args)
        {
            // The arguments are joined with spaces and no quoting, so each argument must be free
            // of spaces.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixpackDataCollector.exe") + "\" " + string.Join(" ", args));
            start.UseShellExecute = false;
            // With LC_ALL and LC_MESSAGES removed, LANG alone sets the child's locale.
            start.Environment.Remove("LC_ALL");
            start.Environment.Remove("LC_MESSAGES");
            start.Environment["LANG"] = lang;
            // Lets Mono resolve Windows-style paths regardless of case and separator.
            start.Environment["MONO_IOMAP"] = "all";
            start.Environment["MONO_REGISTRY_PATH"] = Registry;
            start.Environment["WMI_REPOSITORY"] = WmiRepository;
            // Leaving this variable out is how a 32-bit Windows is imitated.
            if (ProgramFilesX86)
                start.Environment["ProgramFiles(x86)"] = ProgramFiles;
            start.Environment["ProgramFiles"] = ProgramFiles;
            start.Environment["http_proxy"] = "http://127.0.0.1:" + proxyPort;
            using (Process process = Process.Start(start))
            {
                // Waits with no timeout, so a child that hangs also hangs the test.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(BrandRoot))
                Directory.Delete(BrandRoot, true);
            // The in-process machine's Root is kept because the process's registry and WMI
            // variables still point at it.
            if (this != inProcess)
                Directory.Delete(Root, true);
        }
    }
}
