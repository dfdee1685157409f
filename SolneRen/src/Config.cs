/*
 * Collects machine, language, path and update-status settings for an updater and offers lookups
 * against the local machine's devices and installed products. One of the LoadConfig overloads must
 * run first. It reads model, serial, BIOS and OS data through WMI, derives the installed and
 * shared data folders, and sets the thread culture. It then fills the server table, builds the
 * catalogue URL and loads exclude classes, class mappings, device IDs, uninstall entries and the
 * saved status. The lookup methods only read the lists that loading filled, so calling them before
 * loading finds nothing. Status lives in the current user's registry as a current and previous
 * pair, and the check interval lives in an INI file under the shared data folder.
 */
using System;
using System.Management;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using System.Collections;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SolneRen
{
    /// <summary>
    /// Keeps all state in instance fields that the loaders fill and the lookup methods read; only
    /// the brand registry key and the value name checked with it are static.
    /// </summary>
    class Config
    {
        #region DLL
        /// <summary>
        /// 取得使用者目前語系
        /// </summary>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern ushort GetUserDefaultUILanguage();

        /// <summary>
        /// Imports the shell helper by ordinal rather than by name; BuildXpOSStr passes it edition
        /// constants and gets true when the running system matches.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
        public static extern bool IsOS(uint dwOS);

        /// <summary>
        /// Writes one key under a section of an INI file; SetAutoUpdate uses it for the check
        /// interval and the next launch time.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Reads an INI key into a caller-sized buffer, copying the given default when the file or
        /// key is absent; the loaders pass Error as the default so a missing interval can be told
        /// apart from a real value.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        #endregion

        #region Const define
        /// <summary>
        /// Length of the empty record that FindLastInHistory returns when no history entry matches.
        /// </summary>
        public const int TotalFields = 17;

        private const string KEY_VERSION = "Mfg";
        /// <summary>
        /// Value read from a device instance's first subkey in CheckInfVersion; it must equal the
        /// registry class mapped from the caller's class type.
        /// </summary>
        private const string KEY_CLASS = "Class";
        /// <summary>
        /// Value names under the current user's updater key that hold the status pair written by
        /// SetStatus and read by GetCurrentStatus.
        /// </summary>
        private const string KEY_CURRENTSTATUS = "CurrentStatus";
        private const string KEY_PRESTATUS = "PreStatus";

        /// <summary>
        /// Holds a class GUID and an instance index separated by a backslash, which CheckInfVersion
        /// follows into the driver class root.
        /// </summary>
        private const string KEY_DRIVER = "Driver";
        /// <summary>
        /// Registry value under the machine updater key that sets the installed directory; without
        /// it the loaders fall back to the brand folder under the current directory.
        /// </summary>
        private const string KEY_BASEPATH = "InstalledPath";

        /// <summary>
        /// Enumeration root: its subkeys are enumerator names and their subkeys are device IDs,
        /// which GetLocalHWID joins into strings such as USB\VID_1&amp;PID_2.
        /// </summary>
        private const string LOCALDRIVERS = "SYSTEM\\CurrentControlSet\\Enum";
        /// <summary>
        /// Driver class root; CheckInfVersion opens the GUID and then the index under it to read
        /// DriverVersion.
        /// </summary>
        private const string SYSTEM_CCS_CONTROL_CLS = "SYSTEM\\CurrentControlSet\\Control\\Class";
        /// <summary>
        /// Native and 32-bit-view uninstall roots scanned by the uninstall loaders; the second may
        /// be missing, which GetLocalUninstall64 and GetLocalUninstallGuid tolerate.
        /// </summary>
        public const string UNINSTALL = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        public const string UNINSTALL64 = "SOFTWARE\\WOW6432NODE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        /// <summary>
        /// Machine-wide Run key; AddALUinRun and DeleteALUinRun manage the ALU value here, and the
        /// loaders check that value when the status is 3.
        /// </summary>
        private const string REBOOTRUN = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        /// <summary>
        /// File and folder names that the loaders join to the shared data folder; INI_FILE holds
        /// the check interval and the next launch time.
        /// </summary>
        private const string JOB_DIR = "JobLog";
        private const string HISTORY_FILE = "ALU_History.xml";
        public const string SERVER_FILE = "ServerInfo.xml";
        public const string SERVER_FILE_LOCAL = "ServerInfo_Local.xml";
        private const string INI_FILE = "_UpdaterService_CFG.ini";
        private const string ALUDATA_FILE = "ALU_Config.xml";
        private const string INFO_DIR = "Info";
        private const string HIDDEN_FILE = "ALU_Hidden.xml";
        #endregion

        #region Config variable
        /// <summary>
        /// Opened once when the type is first used; when the key exists and carries the UAT value,
        /// GetALUServers swaps every server host for an alternate set.
        /// </summary>
        private static RegistryKey AHKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Alririo\SolneRen");
        private static string UAT_VALUE = "UAT";

        /// <summary>
        /// Not changed by LoadConfig(BrandName); the brand argument there only switches the folder
        /// name and registry path fields.
        /// </summary>
        public BrandName brand = BrandName.ALRIRIO;
        /// <summary>
        /// Set to true only by the parameterless LoadConfig when LocalVersion is 1; the brand
        /// overload always sets it to false.
        /// </summary>
        public bool bLocalXmlVersion = false;
        public bool bUseSavedServerInfo = false;

        public string szAlririoMsg = string.Empty;

        /// <summary>
        /// Separators for composed record strings; the hidden and history lists built here join
        /// their fields with a vertical bar and end with one.
        /// </summary>
        public string SSYMBOL_SPLIT = "|";
        public char SSYMBOL_SPLIT_XML = '§';
        public char CSYMBOL_SPLIT = '|';

        public string TEMPDIR = "ExcuteNow";
        /// <summary>
        /// Folder name used under common application data, local application data and the current
        /// directory; LoadConfig(BrandName) replaces it per brand before any path is built.
        /// </summary>
        private string ACERALU = "Alririo\\Alririo Updater";
        /// <summary>
        /// Path used in both the machine and current user hives; every brand sets the same value,
        /// so status and installed path are shared across brands.
        /// </summary>
        private string REG_ALU = "SOFTWARE\\Alririo\\Live Updater";
        private string APPDATA_PATH = string.Empty;

        public string STATUS_STR = "ALU_Status_";

        /// <summary>
        /// Empty until a loader runs, so SetAutoUpdate has no file to work on before loading.
        /// </summary>
        private string sINIPath = string.Empty;
        public string sJobDir = string.Empty;
        public string sHistoryFile = string.Empty;
        public string sServerInfo = string.Empty;
        public string sCurrentFile = string.Empty;
        public string sDownloadTmpPath = string.Empty;
        public string sStatusDir = string.Empty;
        public string sHiddenFile = string.Empty;

        public string szBaseDir = string.Empty;
        public string szUnzipTmpDir = string.Empty;

        public string sInstalledDir = string.Empty;
        /// <summary>
        /// Path of the data file that holds the OS mapping, exclude classes and class mapping;
        /// GetOSCode, GetExcludeClass and GetClassMapping each read it again from disk.
        /// </summary>
        private string sDataFile = string.Empty;
        public string sLog_Exception = string.Empty;
        /// <summary>
        /// Filled from WMI by the loaders; when a query returns several instances, the values of
        /// the last one remain.
        /// </summary>
        public string sSystemModel = string.Empty;
        public string sSerialNo = string.Empty;
        private string sOS = string.Empty;
        private string sOSSku = string.Empty;
        public string szManufacturer = string.Empty;
        /// <summary>
        /// Free bytes on drive C as text, from the WMI FreeSpace property; GetFreeDiskSpace
        /// refreshes it.
        /// </summary>
        public string szDiskFreeSpace = string.Empty;
        /// <summary>
        /// Uppercase exclude entries from the data file; IsExcludeClass matches entries with an
        /// asterisk by containment and all others exactly.
        /// </summary>
        public ArrayList alExClasses = new ArrayList();
        public string szAlgorithVersion = "1";
        public string szReSEQ = string.Empty;

        /// <summary>
        /// Catalogue base URL, bare host for ping, and download base URL; GetALUServers sets them
        /// only when server ids 0 and 99 are first added.
        /// </summary>
        public string sAlririoHttpServer = "";
        public string sAlririoHttpServer_ping = "";
        public string sAlririoDownloadServer = "";
        /// <summary>
        /// Check interval in days as text; sOriAutoUpdate keeps the raw INI value so SetAutoUpdate
        /// writes only when the two differ. Example: a missing key reads Error, the brand loader
        /// turns sAutoUpdate into 1, and the mismatch makes the next SetAutoUpdate write 1.
        /// </summary>
        public string sAutoUpdate = "0";
        public string sOriAutoUpdate = "0";

        /// <summary>
        /// Full culture name and the uppercase code used in catalogue paths, both set by
        /// _GetSupportedLangID.
        /// </summary>
        public string sCulture_F = string.Empty;
        public string sCulture_T = string.Empty;
        /// <summary>
        /// Catalogue XML URL, composed only after the culture, the server base and the OS code are
        /// known.
        /// </summary>
        public string sDriverXML = string.Empty;
        public string sCurrentJob = string.Empty;
        private string sWebServerFile = string.Empty;

        public bool bSelfUpdate = false;
        public string sALUVersion = string.Empty;
        public string sBIOSVersion = string.Empty;
        public string sCurrentUser = string.Empty;

        // for local driver info
        private ArrayList alLocalHWID = new ArrayList();
        /// <summary>
        /// Enumerator names found under the enumeration root, without ROOT; IsLocalHwId uses them
        /// as prefixes for wildcard IDs.
        /// </summary>
        public ArrayList alLocalHWCLASS = new ArrayList();
        /// <summary>
        /// Formatted DisplayVersion mapped to an ArrayList of uppercase NAME|PUBLISHER strings
        /// gathered from both uninstall views.
        /// </summary>
        public SortedList slUninstall = new SortedList();
        /// <summary>
        /// Uppercase uninstall subkey name mapped to its formatted DisplayVersion; the native view
        /// wins when both views hold the same name.
        /// </summary>
        public SortedList slUninstallGuid = new SortedList();

        // for exist history file
        private ArrayList alHistory = new ArrayList();

        // for current status
        private ArrayList alCurrentHWID = new ArrayList();
        /// <summary>
        /// Uppercase class name from the data file mapped to the uppercase registry class value a
        /// device must report; CheckInfVersion reads it.
        /// </summary>
        private SortedList slClassMapping = new SortedList();

        /// <summary>
        /// Uppercase TYPE|VERSION|DOWNLOAD|SIZE| strings read from the hidden file by
        /// GetHidden_forChk.
        /// </summary>
        public ArrayList alHidden = new ArrayList();
        /// <summary>
        /// Server id mapped to host; an entry is added only when its id is absent, so calling
        /// GetALUServers again changes nothing.
        /// </summary>
        public SortedList slALUServers = new SortedList();

        //for check direction
        public string _CurrentStatus = "0";
        /// <summary>
        /// Mirrors the registry PreStatus value; SetStatus moves the old current status here before
        /// storing the new one.
        /// </summary>
        public string _PreStatus = "0";
        public string[] saSelfUpdate = null;
        public ArrayList alAddHistory = new ArrayList();
        /// <summary>
        /// True when a loader found the ALU Run value while the status was 3.
        /// </summary>
        public bool bIsRunExist = false;

        //for Reinstallation
        public string sDriverStr = "Driver";

        //for silent
        ArrayList alUpdateHWID = new ArrayList();
        #endregion

        #region UI data
        public ArrayList g_lst_HiddenItems = new ArrayList();

        /// <summary>
        /// HistoryRec items that FindLastInHistory searches; nothing in this class fills the list.
        /// </summary>
        public ArrayList g_al_HistoryRecords = new ArrayList();
        public int Sum_Success = 0;
        public int Sum_Fail = 0;
        public int Sum_Remain = 0;
        public int Sum_DownloadOnly = 0;
        public int Sum_Hidden = 0;
        public int Sum_S1_Sum = 0;
        public bool bReinstall = false;
        #endregion

        #region Constructor & Deconstructor
        /// <summary>
        /// Does nothing, so LoadConfig must run before any path, list or status field is usable.
        /// </summary>
        public Config()
        {

        }

        /// <summary>
        /// Maps the user's UI language to a culture pair and sets both cultures of the calling
        /// thread, so resources and formatting used later on that thread follow it. Any failure is
        /// swallowed and leaves the earlier values in place.
        /// </summary>
        private void _GetSupportedLangID()
        {
            try
            {
                ushort langid = GetUserDefaultUILanguage();
                // Keeps the low byte as the primary language. Example: 0x0409 gives 0x09 and
                // selects English, while 0x0804 gives 0x04 and goes to the Chinese branch.
                ushort prim_lang_id = (ushort)(langid & 0xff);

                if (prim_lang_id == 0x0009)
                {
                    this.sCulture_F = "en-US";
                    this.sCulture_T = "EN";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                }
                else if (prim_lang_id == 0x0012)
                {
                    this.sCulture_F = "ko-KR";
                    this.sCulture_T = "KO";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ko-KR");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ko-KR");
                }
                else if (prim_lang_id == 0x0002)
                {
                    this.sCulture_F = "bg-BG";
                    this.sCulture_T = "BG";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("bg-BG");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("bg-BG");

                }
                else if (prim_lang_id == 0x0004)
                {
                    // The full id splits Chinese: 0x0804 and the bare 0x0004 choose simplified,
                    // and any other Chinese id, such as 0x0404, chooses traditional.
                    if ((langid == 0x0804) || (langid == 0x0004))
                    {
                        this.sCulture_F = "zh-CN";
                        this.sCulture_T = "ZH-CHS";
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("zh-CHS");
                        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("zh-CN");
                    }
                    else
                    {
                        this.sCulture_F = "zh-TW";
                        this.sCulture_T = "ZH-CHT";
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("zh-CHT");
                        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("zh-TW");
                    }
                }
                else if (prim_lang_id == 0x0005)
                {
                    this.sCulture_F = "cs-CZ";
                    this.sCulture_T = "CS";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("cs-CZ");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("cs-CZ");
                }
                else if (prim_lang_id == 0x0006)
                {
                    this.sCulture_F = "da-DK";
                    this.sCulture_T = "DA";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("da-DK");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("da-DK");
                }
                else if (prim_lang_id == 0x0007)
                {
                    this.sCulture_F = "de-DE";
                    this.sCulture_T = "DE";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                }
                else if (prim_lang_id == 0x0008)
                {
                    this.sCulture_F = "el-GR";
                    this.sCulture_T = "EL";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("el-GR");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("el-GR");
                }
                else if (prim_lang_id == 0x000A)
                {
                    // Spanish of every region maps to the es-CO culture.
                    this.sCulture_F = "es-CO";
                    this.sCulture_T = "ES";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-CO");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-CO");
                }
                else if (prim_lang_id == 0x000B)
                {
                    this.sCulture_F = "fi-FI";
                    this.sCulture_T = "FI";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("fi-FI");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");
                }
                else if (prim_lang_id == 0x000C)
                {
                    this.sCulture_F = "fr-FR";
                    this.sCulture_T = "FR";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("fr-FR");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
                }
                else if (prim_lang_id == 0x000E)
                {
                    this.sCulture_F = "hu-HU";
                    this.sCulture_T = "HU";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("hu-HU");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("hu-HU");
                }
                else if (prim_lang_id == 0x0010)
                {
                    this.sCulture_F = "it-IT";
                    this.sCulture_T = "IT";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("it-IT");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("it-IT");
                }
                else if (prim_lang_id == 0x0011)
                {
                    this.sCulture_F = "ja-JP";
                    this.sCulture_T = "JA";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ja-JP");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ja-JP");
                }
                else if (prim_lang_id == 0x0013)
                {
                    this.sCulture_F = "nl-NL";
                    this.sCulture_T = "NL";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("nl-NL");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("nl-NL");
                }
                else if (prim_lang_id == 0x0014)
                {
                    // Norwegian uses the neutral no culture for UI resources and nb-NO for
                    // formatting.
                    this.sCulture_F = "nb-NO";
                    this.sCulture_T = "NO";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("no");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("nb-NO");
                }
                else if (prim_lang_id == 0x0015)
                {
                    this.sCulture_F = "pl-PL";
                    this.sCulture_T = "PL";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pl-PL");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pl-PL");
                }
                else if (prim_lang_id == 0x0016)
                {
                    this.sCulture_F = "pt-PT";
                    this.sCulture_T = "PT";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-PT");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pt-PT");
                }
                else if (prim_lang_id == 0x0018)
                {
                    this.sCulture_F = "ro-RO";
                    this.sCulture_T = "RO";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ro-RO");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ro-RO");
                }
                else if (prim_lang_id == 0x0019)
                {
                    this.sCulture_F = "ru-RU";
                    this.sCulture_T = "RU";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ru-RU");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
                }
                else if (prim_lang_id == 0x001A)
                {
                    this.sCulture_F = "hr-HR";
                    this.sCulture_T = "HR";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("hr-HR");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("hr-HR");
                }
                else if (prim_lang_id == 0x001B)
                {
                    this.sCulture_F = "sk-SK";
                    this.sCulture_T = "SK";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("sk-SK");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("sk-SK");
                }
                else if (prim_lang_id == 0x001D)
                {
                    this.sCulture_F = "sv-SE";
                    this.sCulture_T = "SV";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("sv-SE");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("sv-SE");
                }
                else if (prim_lang_id == 0x001F)
                {
                    this.sCulture_F = "tr-TR";
                    this.sCulture_T = "TR";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("tr-TR");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("tr-TR");
                }
                else if (prim_lang_id == 0x0024)
                {
                    this.sCulture_F = "sl-SI";
                    this.sCulture_T = "SL";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("sl-SI");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("sl-SI");
                }
                else if (prim_lang_id == 0x0025)
                {
                    this.sCulture_F = "et-EE";
                    this.sCulture_T = "ET";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("et-EE");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("et-EE");
                }
                else if (prim_lang_id == 0x0026)
                {
                    this.sCulture_F = "lv-LV";
                    this.sCulture_T = "LV";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("lv-LV");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("lv-LV");
                }
                else if (prim_lang_id == 0x0027)
                {
                    this.sCulture_F = "lt-LT";
                    this.sCulture_T = "LT";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("lt-LT");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("lt-LT");
                }
                else
                {
                    // Any language without its own branch falls back to English, the same as the
                    // 0x09 case.
                    this.sCulture_F = "en-US";
                    this.sCulture_T = "EN";
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                }
            }
            catch (Exception ex)
            { }
        }

        ~Config()
        {

        }

        /// <summary>
        /// Loads the full configuration for a brand. The brand only changes the folder name; WMI
        /// data, paths, culture, servers, catalogue URL and the registry lists follow in a fixed
        /// order because later steps read fields that earlier ones set. Unlike the parameterless
        /// overload, it tolerates failed BIOS and OS queries, changes the ACL of a new INI file and
        /// reads the OS SKU.
        /// </summary>
        public void LoadConfig(BrandName _brand)
        {
            // Picks the brand folder before any path is derived; ALRIRIO keeps the field defaults.
            if (_brand == BrandName.GATEWAY)
            {
                this.ACERALU = "Gateway\\Gateway Updater";
                this.REG_ALU = "SOFTWARE\\Alririo\\Live Updater";
            }
            else if (_brand == BrandName.CALMELIXBELL)
            {
                this.ACERALU = "Calmelix Bell\\Calmelix Bell Updater";
                this.REG_ALU = "SOFTWARE\\Alririo\\Live Updater";
            }
            else if (_brand == BrandName.PELRAVO)
            {
                ACERALU = "pelraVo\\pelraVo Updater";
                REG_ALU = "SOFTWARE\\Alririo\\Live Updater";
            }

            // Get system information
            string nameSpace = "\\\\" + System.Environment.MachineName + @"\root\cimv2";
            // Queries the local CIMV2 namespace by machine name; with several instances, the model
            // and manufacturer of the last one remain.
            ManagementClass mc1 = new ManagementClass(nameSpace + ":Win32_ComputerSystem");
            ManagementObjectCollection moc1 = mc1.GetInstances();

            foreach (ManagementObject mo1 in moc1)
            {
                sSystemModel = mo1.Properties["Model"].Value.ToString();
                szManufacturer = mo1.Properties["Manufacturer"].Value.ToString();
            }

            ManagementClass mc2 = new ManagementClass(nameSpace + ":Win32_BIOS");
            ManagementObjectCollection moc2 = mc2.GetInstances();
            string biosver = string.Empty;
            // A failed BIOS query leaves an empty serial and a fixed version string.
            try
            {
                foreach (ManagementObject mo2 in moc2)
                {
                    biosver = mo2.Properties["SMBIOSBIOSVersion"].Value.ToString();
                    sSerialNo = mo2.Properties["SerialNumber"].Value.ToString();
                }
            }
            catch
            {
                sSerialNo = string.Empty;
                biosver = "v1.0.0";
            }
            sSerialNo = sSerialNo.Trim();
            // An empty or blank serial is replaced by a fixed constant, so later code always gets
            // a non-empty serial.
            if (sSerialNo == string.Empty)
            {
                sSerialNo = "AlririoLiveUpdateFakeSNHAHA";
            }
            // Drops the first character of the BIOS version when it has at least two. Example:
            // V1.05 becomes 1.05, and a one-character version is kept unchanged.
            if (biosver.Length > 1)
            {
                biosver = biosver.Substring(1);
            }

            ManagementClass mc3 = new ManagementClass(nameSpace + ":Win32_OperatingSystem");
            ManagementObjectCollection moc3 = mc3.GetInstances();
            try
            {
                foreach (ManagementObject mo3 in moc3)
                {
                    // sOS holds the caption only until GetOSCode overwrites it; the SKU is kept as
                    // text to match the SKU attribute in the data file.
                    sOS = mo3.Properties["Caption"].Value.ToString().Trim();
                    sOSSku = mo3.Properties["OperatingSystemSKU"].Value.ToString().Trim();
                }
            }
            catch
            {
                // On failure the SKU is empty, so GetOSCode can then match only an entry whose SKU
                // attribute is empty.
                sOSSku = "";
            }
            ManagementObject d = new ManagementObject(@"win32_logicaldisk.deviceid=""c:""");
            d.Get();
            this.szDiskFreeSpace = d["FreeSpace"].ToString();
            try
            {
                // Prefers the InstalledPath value under the machine updater key; if the key or the
                // value is absent, it falls back to the brand folder under the current directory.
                object objInstalledDir = Registry.LocalMachine.OpenSubKey(this.REG_ALU)?.GetValue(KEY_BASEPATH);
                if (objInstalledDir != null)
                    this.sInstalledDir = objInstalledDir.ToString();
                else
                    this.sInstalledDir = Path.Combine(Environment.CurrentDirectory, ACERALU);

                bLocalXmlVersion = false;
                this.sDataFile = Path.Combine(sInstalledDir, ALUDATA_FILE);
                // The exception log folder is per user, under local application data.
                this.sLog_Exception = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ACERALU);
            }
            catch (Exception ex)
            { 
            }

            // ALU dir
            string sCommAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ACERALU);
            // Every shared path hangs off the brand folder under common application data, so all
            // users of the machine see the same files.
            this.szBaseDir = sCommAppData;
            this.szUnzipTmpDir = Path.Combine(sCommAppData, "UnzipTemp");
            this.sDownloadTmpPath = Path.Combine(sCommAppData, "Download");
            this.sJobDir = Path.Combine(sCommAppData, JOB_DIR);
            this.sHistoryFile = Path.Combine(sCommAppData, HISTORY_FILE);
            this.sServerInfo = Path.Combine(sCommAppData, SERVER_FILE_LOCAL);
            this.sStatusDir = Path.Combine(sCommAppData, INFO_DIR);
            this.sHiddenFile = Path.Combine(sCommAppData, HIDDEN_FILE);
            this.sINIPath = Path.Combine(sCommAppData, INI_FILE);

            // When the shared folder is missing, the status is reset to 0 first; SetStatus writes
            // only to the current user's registry and does not need the folder.
            if (Directory.Exists(sCommAppData) == false)
            {
                this.SetStatus("0");
                Directory.CreateDirectory(sCommAppData);
            }

            if (Directory.Exists(this.sDownloadTmpPath) == false)
            {
                Directory.CreateDirectory(this.sDownloadTmpPath);
            }

            // A new INI file gets a single ASCII comment line. On Vista or later, every identity
            // already on its ACL is then granted full control, so each of them can later rewrite
            // the interval.
            if (File.Exists(this.sINIPath) == false)
            {
                using (StreamWriter writer = new StreamWriter(this.sINIPath, false, Encoding.ASCII))
                {
                    writer.WriteLine(";ALU Service configuration file");
                    writer.Close();
                }

                FileSecurity fileSecurity = File.GetAccessControl(this.sINIPath);
                if (VistaSecurity.IsVistaOrHigher() == false)
                {
                }
                else
                {
                    // Reads both explicit and inherited rules and adds a full-control allow rule
                    // for each identity it finds.
                    AuthorizationRuleCollection acl = fileSecurity.GetAccessRules(true, true, typeof(NTAccount));

                    foreach (FileSystemAccessRule ace in acl)
                    {
                        fileSecurity.AddAccessRule(new FileSystemAccessRule(ace.IdentityReference.Value.ToString(), FileSystemRights.FullControl, AccessControlType.Allow));
                    }
                    File.SetAccessControl(this.sINIPath, fileSecurity);
                }
            }

            // The catalogue URL below uses sCulture_T and sAlririoHttpServer, so the culture and
            // the server table must be set up before it.
            _GetSupportedLangID();
            GetALUServers();

            // Joins the server base to culture/model with Path.Combine, then names the file
            // model_OScode_culture.xml. Example: model M1, OS code A1 and culture EN give a URL
            // ending in EN/M1/M1_A1_EN.xml; GetOSCode gives XXX when no mapping matches.
            string szDriverXML_On_Exe = Path.Combine(this.sAlririoHttpServer, string.Format("{0}/{1}", this.sCulture_T, this.sSystemModel.Trim()));
            this.sDriverXML = string.Format(@"{0}/{1}_{2}_{3}.xml", szDriverXML_On_Exe, this.sSystemModel.Trim(), this.GetOSCode(), this.sCulture_T);

            this.sBIOSVersion = biosver;
            this.sCurrentUser = WindowsIdentity.GetCurrent().Name;

            // GetExcludeClass also resets the class mapping, so it must stay before
            // GetClassMapping below or the mapping would be emptied.
            GetExcludeClass();
            try
            {
                StringBuilder temp = new StringBuilder(255);
                // A missing file, section or key yields Error; this overload then uses 1 day,
                // while sOriAutoUpdate keeps Error.
                GetPrivateProfileString("TIMER", "CheckPeriodInDays", "Error", temp, 255, this.sINIPath);
                this.sAutoUpdate = temp.ToString();
                this.sOriAutoUpdate = temp.ToString();
                if (sAutoUpdate.ToUpper( Common.stCultureInfo_enUS) == "ERROR")
                    this.sAutoUpdate = "1";
            }
            catch (Exception ex)
            { }

            // The steps depend on their order: GetLocalUninstall clears the version map and
            // GetLocalUninstall64 appends to it. One exception stops the remaining steps and is
            // swallowed.
            try
            {
                GetClassMapping();
                GetLocalHWID();
                GetLocalUninstall();
                GetLocalUninstall64();
                GetLocalUninstallGuid();
                GetCurrentStatus();
            }
            catch (Exception ex)
            { }

            try
            {
                // Status 3 with the ALU Run value present resets the status to 0 and records that
                // the Run value exists; the Run value itself is left in place.
                if (this._CurrentStatus == "3")
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(REBOOTRUN);
                    if (rk.GetValue("ALU") != null)
                    {
                        bIsRunExist = true;
                        SetStatus("0");
                    }
                    else
                        bIsRunExist = false;
                    rk.Close();
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Refreshes szDiskFreeSpace alone, without reloading anything else.
        /// </summary>
        public void GetFreeDiskSpace()
        {
            ManagementObject d = new ManagementObject(@"win32_logicaldisk.deviceid=""c:""");
            d.Get();
            szDiskFreeSpace = d["FreeSpace"].ToString();
        }

        /// <summary>
        /// Loads the configuration without a brand switch, using the folder name and registry path
        /// the fields already hold. Unlike the brand overload, the BIOS and OS queries are not
        /// wrapped, the SKU is not read, the LocalVersion flag is honoured, a new INI file is
        /// created empty without ACL changes, and a missing interval defaults to 7 days.
        /// </summary>
        public void LoadConfig()
        {
            // Get system information
            string nameSpace = "\\\\" + System.Environment.MachineName + @"\root\cimv2";
            ManagementClass mc1 = new ManagementClass(nameSpace + ":Win32_ComputerSystem");
            ManagementObjectCollection moc1 = mc1.GetInstances();

            foreach (ManagementObject mo1 in moc1)
            {
                this.sSystemModel = mo1.Properties["Model"].Value.ToString();
                this.szManufacturer = mo1.Properties["Manufacturer"].Value.ToString();

            }
            ManagementClass mc2 = new ManagementClass(nameSpace + ":Win32_BIOS");
            ManagementObjectCollection moc2 = mc2.GetInstances();
            string biosver = string.Empty;
            foreach (ManagementObject mo2 in moc2)
            {
                this.sSerialNo = mo2.Properties["SerialNumber"].Value.ToString();
                biosver = mo2.Properties["SMBIOSBIOSVersion"].Value.ToString();
            }

            // Drops the first character of the BIOS version, so the version must have at least one
            // character.
            biosver = biosver.Substring(1);

            ManagementClass mc3 = new ManagementClass(nameSpace + ":Win32_OperatingSystem");
            ManagementObjectCollection moc3 = mc3.GetInstances();
            // Only the caption is read; sOSSku keeps its earlier value, which GetOSCode compares
            // with the data file's SKU attributes.
            foreach (ManagementObject mo3 in moc3)
                this.sOS = mo3.Properties["Caption"].Value.ToString().Trim();

            try
            {
                object objInstalledDir = Registry.LocalMachine.OpenSubKey(REG_ALU)?.GetValue(KEY_BASEPATH);
                if (objInstalledDir != null)
                    this.sInstalledDir = objInstalledDir.ToString();
                else
                    this.sInstalledDir = Path.Combine(Environment.CurrentDirectory, ACERALU);

                // LocalVersion equal to 1 turns the local XML flag on; any other value leaves the
                // flag as it was rather than clearing it.
                object objLocalVersion = Registry.LocalMachine.OpenSubKey(REG_ALU)?.GetValue("LocalVersion");
                if (objLocalVersion != null && objLocalVersion.ToString() == "1")
                    bLocalXmlVersion = true;
                this.sDataFile = Path.Combine(sInstalledDir, ALUDATA_FILE);
                this.sLog_Exception = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ACERALU);
            }
            catch (Exception ex)
            { }

            // ALU dir
            string sCommAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ACERALU);
            this.szBaseDir = sCommAppData;
            this.szUnzipTmpDir = Path.Combine(sCommAppData, "UnzipTemp");
            this.sDownloadTmpPath = Path.Combine(sCommAppData, "Download");
            this.sJobDir = Path.Combine(sCommAppData, JOB_DIR);
            this.sHistoryFile = Path.Combine(sCommAppData, HISTORY_FILE);
            this.sServerInfo = Path.Combine(sCommAppData, SERVER_FILE_LOCAL);
            this.sStatusDir = Path.Combine(sCommAppData, INFO_DIR);
            this.sHiddenFile = Path.Combine(sCommAppData, HIDDEN_FILE);
            this.sINIPath = Path.Combine(sCommAppData, INI_FILE);

            if (Directory.Exists(sCommAppData) == false)
            {
                this.SetStatus("0");
                Directory.CreateDirectory(sCommAppData);
            }

            if (Directory.Exists(this.sDownloadTmpPath) == false)
            {
                Directory.CreateDirectory(this.sDownloadTmpPath);
            }
            // A new INI file is created empty and its handle closed at once; no ACL change is made
            // here.
            if (File.Exists(this.sINIPath) == false)
            {
                File.Create(this.sINIPath).Close();
            }

            _GetSupportedLangID();
            GetALUServers();

            string szDriverXML_On_Exe = Path.Combine(this.sAlririoHttpServer, string.Format("{0}/{1}", this.sCulture_T, this.sSystemModel.Trim()));
            this.sDriverXML = string.Format(@"{0}/{1}_{2}_{3}.xml", szDriverXML_On_Exe, this.sSystemModel.Trim(), this.GetOSCode(), this.sCulture_T);

            this.sBIOSVersion = biosver;
            this.sCurrentUser = WindowsIdentity.GetCurrent().Name;

            GetExcludeClass();
            try
            {
                StringBuilder temp = new StringBuilder(255);
                // A missing interval defaults to 7 days here, against 1 day in the brand overload.
                GetPrivateProfileString("TIMER", "CheckPeriodInDays", "Error", temp, 255, this.sINIPath);
                this.sAutoUpdate = temp.ToString();
                this.sOriAutoUpdate = temp.ToString();
                if (sAutoUpdate.ToUpper( Common.stCultureInfo_enUS) == "ERROR")
                    this.sAutoUpdate = "7";
            }
            catch (Exception ex)
            { }

            // Same ordered loading as the brand overload: the native uninstall map is cleared
            // before the 32-bit view is appended, and the first exception skips the rest.
            try
            {
                GetClassMapping();
                GetLocalHWID();
                GetLocalUninstall();
                GetLocalUninstall64();
                GetLocalUninstallGuid();
                GetCurrentStatus();
            }
            catch (Exception ex)
            { }

            try
            {
                if (this._CurrentStatus == "3")
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(REBOOTRUN);
                    if (rk.GetValue("ALU") != null)
                    {
                        bIsRunExist = true;
                        SetStatus("0");
                    }
                    else
                        bIsRunExist = false;
                    rk.Close();
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Rebuilds the device ID list from the enumeration tree. Every top-level key except ROOT
        /// is an enumerator; its name is recorded, and each device subkey becomes an uppercase
        /// enumerator\device string, kept once. Example: enumerator USB with subkey VID_1&amp;PID_2
        /// adds USB\VID_1&amp;PID_2.
        /// </summary>
        private void GetLocalHWID()
        {
            alLocalHWID.Clear();
            alLocalHWCLASS.Clear();

            RegistryKey LOCALDRIVERSKey = Registry.LocalMachine.OpenSubKey(LOCALDRIVERS);
            string str = string.Empty;

            foreach (string strSub in LOCALDRIVERSKey.GetSubKeyNames())
            {
                if (strSub.ToUpper(Common.stCultureInfo_enUS) != "ROOT")
                {
                    // Enumerator names are added as read, without uppercasing or duplicate checks.
                    alLocalHWCLASS.Add(strSub);
                    RegistryKey rkClass = LOCALDRIVERSKey.OpenSubKey(strSub);

                    foreach (string strClass in rkClass.GetSubKeyNames())
                    {
                        str = Path.Combine(strSub, strClass).ToUpper(Common.stCultureInfo_enUS);
                        if (!alLocalHWID.Contains(str))
                        {
                            alLocalHWID.Add(str);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first local device ID that contains the given ID, ignoring case, and replaces
        /// the argument with that full local ID. An ID starting with an asterisk is tried under
        /// every enumerator prefix instead. Example: *VID_1&amp;PID_2 becomes USB\VID_1&amp;PID_2
        /// and matches USB\VID_1&amp;PID_2&amp;MI_00. A null ID or any other failure returns false.
        /// </summary>
        public bool IsLocalHwId(ref string _HwId)
        {
            try
            {
                // The decoded form is written back into the argument first, so the caller sees it
                // changed even when no match is found.
                _HwId = _HwId.Replace("&amp;", "&");

                if (_HwId.StartsWith("*"))
                {
                    foreach (string klass in alLocalHWCLASS)
                    {
                        string szUpdHwId = klass + @"\" + _HwId.Substring(1);

                        foreach (string LocalHwID in alLocalHWID)
                        {
                            // Uses containment rather than equality, so a short ID matches any
                            // longer local ID that includes it, and the first such ID in list
                            // order wins.
                            if (LocalHwID.ToUpper(Common.stCultureInfo_enUS).Contains(szUpdHwId.ToUpper(Common.stCultureInfo_enUS)))
                            {
                                _HwId = LocalHwID;
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    foreach (string LocalHwID in alLocalHWID)
                    {
                        if (LocalHwID.ToUpper(Common.stCultureInfo_enUS).Contains(_HwId.ToUpper(Common.stCultureInfo_enUS)))
                        {
                            _HwId = LocalHwID;
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Replaces the match list with every local device ID that contains any non-blank entry of
        /// the array, after decoding escaped ampersands. It returns true when at least one ID
        /// matched. CheckInfVersion reads this list, so this method must run before it. The array's
        /// contents are only read, even though it is passed by reference; a null entry makes the
        /// method return false.
        /// </summary>
        public bool CheckHWID( ref string[] saHWID)
        {
            string szUpdHwId = string.Empty;
            try
            {
                alCurrentHWID = new ArrayList();

                foreach (string str in saHWID)
                {
                    if (str.Trim() != string.Empty)
                    {
                        szUpdHwId = str.Replace("&amp;", "&");

                        foreach (string LocalHwID in alLocalHWID)
                        {
                            if (LocalHwID.ToUpper(Common.stCultureInfo_enUS).Contains(szUpdHwId.ToUpper(Common.stCultureInfo_enUS)))
                            {
                                if (!alCurrentHWID.Contains(LocalHwID))
                                {
                                    alCurrentHWID.Add(LocalHwID);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            if (alCurrentHWID.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when any exclude entry applies. An entry with an asterisk applies when its
        /// text contains the node class; any other entry must equal NODE\INF exactly. Example:
        /// DISPLAY\* excludes node class DISPLAY whatever the INF class, while MEDIA\ABC excludes
        /// only node MEDIA with INF class ABC. An empty list returns false.
        /// </summary>
        public bool IsExcludeClass( string _szNodeClass, string _szInfClass)
        {
            bool bExistClassExclude = false;
            foreach (string szExClasses in alExClasses)
            {
                if (szExClasses.Contains("*"))
                {
                    if (szExClasses.ToUpper(Common.stCultureInfo_enUS).Contains(_szNodeClass.ToUpper(Common.stCultureInfo_enUS)))
                    {
                        bExistClassExclude = true;
                        break;
                    }
                    else
                        bExistClassExclude = false;
                }
                else if (szExClasses.ToUpper(Common.stCultureInfo_enUS) == _szNodeClass.ToUpper(Common.stCultureInfo_enUS) + @"\" + _szInfClass.ToUpper(Common.stCultureInfo_enUS))
                {
                    bExistClassExclude = true;
                    break;
                }
                else
                    bExistClassExclude = false;
            }

            return bExistClassExclude;
        }

        /// <summary>
        /// Tells whether any matched device already runs a driver of the given version. For each ID
        /// from CheckHWID, its class must equal the class mapped from sClassType. Its Driver value
        /// is then followed to DriverVersion, formatted with Common.FormatVersion and compared with
        /// sVersion as text. A device without a Class value sets bForceDownload and is skipped; the
        /// flag stays set even if a later device returns true.
        /// </summary>
        public bool CheckInfVersion(string sClassType, string sVersion, out bool bForceDownload)
        {
            bForceDownload = false;
            string szClassType = string.Empty;
            string[] arData = null;

            foreach (string szInstanceID in this.alCurrentHWID)
            {
                RegistryKey rk1 = Registry.LocalMachine.OpenSubKey(LOCALDRIVERS);
                RegistryKey InstanceKey = rk1.OpenSubKey(szInstanceID);

                szClassType = string.Empty;
                arData = InstanceKey.GetSubKeyNames();
                // Only the first instance subkey of each device is examined; a device with no
                // instance subkeys is passed over.
                if (arData.Length > 0)
                {
                    if (InstanceKey.OpenSubKey(arData[0]).GetValue(KEY_CLASS) == null)
                    {
                        bForceDownload = true;
                        continue;
                    }

                    // An unmapped class type skips the device, so an empty mapping makes the
                    // method return false.
                    if (this.slClassMapping.ContainsKey(sClassType.ToUpper(Common.stCultureInfo_enUS)))
                        szClassType = this.slClassMapping[sClassType.ToUpper(Common.stCultureInfo_enUS)] as string;
                    else
                        continue;

                    if (InstanceKey.OpenSubKey(arData[0]).GetValue(KEY_CLASS).ToString().ToUpper(Common.stCultureInfo_enUS) != szClassType)
                        continue;

                    if (InstanceKey.OpenSubKey(arData[0]).GetValue(KEY_DRIVER) != null)
                    {
                        string[] sa = InstanceKey.OpenSubKey(arData[0]).GetValue(KEY_DRIVER).ToString().Split(new char[] { '\\' });
                        // Driver must split into exactly two parts. Example: a GUID followed by
                        // \0001 gives the class subkey and the index subkey 0001; any other shape
                        // is skipped.
                        if (sa.Length == 2)
                        {
                            RegistryKey rkClassKey = Registry.LocalMachine.OpenSubKey(SYSTEM_CCS_CONTROL_CLS).OpenSubKey(sa[0]);
                            string szValueFind = rkClassKey.OpenSubKey(sa[1]).GetValue("DriverVersion").ToString();
                            szValueFind = Common.FormatVersion(szValueFind);

                            // This is a string comparison after formatting, so sVersion must
                            // already be in the form Common.FormatVersion produces.
                            if (szValueFind == sVersion)
                            {
                                rkClassKey.Close();
                                return true;
                            }
                            else
                            {
                                rkClassKey.Close();
                            }
                        }
                        else
                        {
                        }
                    }
                }

                InstanceKey.Close();
            }

            return false;
        }

        /// <summary>
        /// Clears only the device ID list; the enumerator names and the current matches remain.
        /// </summary>
        public void CleanHWID()
        {
            alLocalHWID.Clear();
        }

        // for check driver version : Hidden
        public void GetHidden_forChk()
        {
            // Rebuilds the hidden list from the hidden file; a missing file leaves the list empty.
            alHidden = new ArrayList();

            if ( File.Exists(this.sHiddenFile) == false)
                return;

            // The file is read completely and closed before parsing; with XmlResolver set to null,
            // loading fetches no external resources.
            FileStream XMLfileStr = new FileStream(this.sHiddenFile, FileMode.Open, FileAccess.Read);
            StreamReader XMLstreamReader = new StreamReader(XMLfileStr);
            string xml = XMLstreamReader.ReadToEnd();
            XMLstreamReader.Close();
            XMLfileStr.Close();

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.LoadXml(xml);

            XmlElement root = doc.DocumentElement;
            StringBuilder sb = new StringBuilder();

            // Each child of the root must carry Type, Version, Download and Size, because a
            // missing attribute throws out of the method. Example: Driver, 1.0, a.zip and 100
            // become DRIVER|1.0|A.ZIP|100| with a trailing bar, kept once.
            for (int i = 0;i <  root.ChildNodes.Count; i ++)
            {
                sb = new StringBuilder();
                XmlNode node = root.ChildNodes[i];
                sb.Append(node.Attributes["Type"].Value + "|");
                sb.Append(node.Attributes["Version"].Value + "|");
                sb.Append(node.Attributes["Download"].Value + "|");
                sb.Append(node.Attributes["Size"].Value + "|");

                if (!alHidden.Contains(sb.ToString().ToUpper(Common.stCultureInfo_enUS)))
                    alHidden.Add(sb.ToString().ToUpper(Common.stCultureInfo_enUS));
            }
        }

        public bool CheckHidden_forChk(string sCompareStr)
        {
            return false;
        }

        public void CleanHidden_forChk()
        {
            // Clears the in-memory hidden list only; the file is untouched.
            alHidden.Clear();
        }

        /// <summary>
        /// Builds the map from uninstall key to version using both the native and the 32-bit
        /// registry views. Each subkey name is uppercased, and its DisplayVersion is trimmed and
        /// formatted. Keys without a version, or whose version contains a slash, are left out. When
        /// both views hold the same name, the native view, read first, wins. A missing view is
        /// skipped; any other failure stops the scan and keeps what was added so far.
        /// </summary>
        private void GetLocalUninstallGuid()
        {
            slUninstallGuid.Clear();
            RegistryKey[] rk = new RegistryKey[2];
            rk[0] = Registry.LocalMachine.OpenSubKey(UNINSTALL);
            rk[1] = Registry.LocalMachine.OpenSubKey(UNINSTALL64);
            RegistryKey rkInstanceID = null;
            try
            {
                for (int j = 0; j < 2; j++)
                {
                    if (rk[j] == null)
                    {
                        continue;
                    }
                    string[] saKeyNames = rk[j].GetSubKeyNames();

                    foreach (string szKeyName in saKeyNames)
                    {
                        rkInstanceID = rk[j].OpenSubKey(szKeyName);
                        string version = string.Empty;

                        if (rkInstanceID.GetValue("DisplayVersion") != null)
                        {
                            version = rkInstanceID.GetValue("DisplayVersion").ToString().Trim();
                            if (version.Contains("/"))
                            { //"8.0.26 /18-June-2007" or "3.5.5724.105 / 3.97.421.105", for iAIUpdater issue
                                continue;
                            }
                            version = Common.FormatVersion(version);
                        }

                        if (version != string.Empty && !slUninstallGuid.ContainsKey(szKeyName.ToUpper(Common.stCultureInfo_enUS)))
                        {
                            slUninstallGuid.Add(szKeyName.ToUpper(Common.stCultureInfo_enUS), version);
                        }
                    }
                }

            }
            catch (Exception ex)
            { }

        }

        /// <summary>
        /// Groups native uninstall entries by formatted DisplayVersion. An entry needs DisplayName,
        /// a DisplayVersion without a slash, and Publisher; its uppercase NAME|PUBLISHER string is
        /// added once to the list for its version. Example: name Tool, publisher Maker and version
        /// 2.1 add TOOL|MAKER under the formatted 2.1. The map is cleared first, so this must run
        /// before GetLocalUninstall64.
        /// </summary>
        private void GetLocalUninstall()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(UNINSTALL);

            RegistryKey rkInstanceID = null;
            string szDisplayName = string.Empty;
            string szDisplayVersion = string.Empty;
            string szPublisher = string.Empty;
            ArrayList alValue = new ArrayList();

            slUninstall.Clear();

            foreach (string szKeyName in rk.GetSubKeyNames())
            {
                rkInstanceID = rk.OpenSubKey(szKeyName);
                if (rkInstanceID.GetValue("DisplayName") != null)
                    szDisplayName = rkInstanceID.GetValue("DisplayName").ToString().Trim().ToUpper(Common.stCultureInfo_enUS);
                else
                    continue;

                string temp = string.Empty;
                if (rkInstanceID.GetValue("DisplayVersion") != null)
                {
                    temp = rkInstanceID.GetValue("DisplayVersion").ToString().Trim().ToUpper(Common.stCultureInfo_enUS);
                    if (temp.Contains("/"))
                    { //"8.0.26 /18-June-2007" or "3.5.5724.105 / 3.97.421.105", for iAIUpdater issue
                        continue;
                    }
                    else
                    {
                        szDisplayVersion = Common.FormatVersion(temp);
                    }
                }
                else
                    continue;

                if (rkInstanceID.GetValue("Publisher") != null)
                    szPublisher = rkInstanceID.GetValue("Publisher").ToString().Trim().ToUpper(Common.stCultureInfo_enUS);
                else
                    continue;

                // An empty formatted version adds nothing to the map.
                if (szDisplayVersion != string.Empty)
                {
                    temp = szDisplayName + "|" + szPublisher;

                    // The first entry for a version creates its list; later entries with the same
                    // version join that list unless the identical string is already there.
                    if (slUninstall.ContainsKey(szDisplayVersion) == false)
                    {
                        alValue = new ArrayList();
                        alValue.Add(temp);
                        slUninstall.Add(szDisplayVersion, alValue);
                    }
                    else
                    {
                        alValue = slUninstall[szDisplayVersion] as ArrayList;
                        if (alValue.Contains(temp) == false)
                        {
                            alValue.Add(temp);

                            // Update the sorted list
                            slUninstall[szDisplayVersion] = alValue;
                        }
                    }

                    alValue = null;
                }
            }
        }

        /// <summary>
        /// Adds the 32-bit-view uninstall entries to the same map with the same rules and without
        /// clearing it, so they merge with the native entries. A missing view returns at once.
        /// </summary>
        private void GetLocalUninstall64()
        {
            RegistryKey rk = null;
            rk = Registry.LocalMachine.OpenSubKey(UNINSTALL64);
            if (rk == null)
                return;

            RegistryKey rkInstanceID = null;
            string szDisplayName = string.Empty;
            string szDisplayVersion = string.Empty;
            string szPublisher = string.Empty;
            ArrayList alValue = new ArrayList();

            foreach (string szKeyName in rk.GetSubKeyNames())
            {
                rkInstanceID = rk.OpenSubKey(szKeyName);
                if (rkInstanceID.GetValue("DisplayName") != null)
                    szDisplayName = rkInstanceID.GetValue("DisplayName").ToString().Trim().ToUpper(Common.stCultureInfo_enUS);
                else
                    continue;

                string temp = string.Empty;
                if (rkInstanceID.GetValue("DisplayVersion") != null)
                {
                    temp = rkInstanceID.GetValue("DisplayVersion").ToString().Trim().ToUpper(Common.stCultureInfo_enUS);
                    if (temp.Contains("/"))
                    { //"8.0.26 /18-June-2007" or "3.5.5724.105 / 3.97.421.105", for iAIUpdater issue
                        continue;
                    }
                    else
                    {
                        szDisplayVersion = Common.FormatVersion(temp);
                    }
                }
                else
                    continue;

                if (rkInstanceID.GetValue("Publisher") != null)
                    szPublisher = rkInstanceID.GetValue("Publisher").ToString().Trim().ToUpper(Common.stCultureInfo_enUS);
                else
                    continue;

                if (szDisplayVersion != string.Empty)
                {
                    temp = szDisplayName + "|" + szPublisher;

                    if (slUninstall.ContainsKey(szDisplayVersion) == false)
                    {
                        alValue = new ArrayList();
                        alValue.Add(temp);
                        slUninstall.Add(szDisplayVersion, alValue);
                    }
                    else
                    {
                        alValue = slUninstall[szDisplayVersion] as ArrayList;
                        if (alValue.Contains(temp) == false)
                        {
                            alValue.Add(temp);

                            // Update the sorted list
                            slUninstall[szDisplayVersion] = alValue;
                        }
                    }

                    alValue = null;
                }
            }
        }

        /// <summary>
        /// Checks whether an installed product with this name and publisher reports this version.
        /// The name and publisher are uppercased before the lookup, but the version key is used as
        /// given, so it must already be in formatted form. Example: the formatted 2.1 with Tool and
        /// Maker finds TOOL|MAKER.
        /// </summary>
        public bool CheckUninstallVer( string sDisplayVersion, string sDisplayName, string sPublisher)
        {
            if (this.slUninstall.ContainsKey(sDisplayVersion))
            {
                ArrayList al = this.slUninstall[sDisplayVersion] as ArrayList;
                string szTemp = sDisplayName + "|" + sPublisher;

                if (al.Contains(szTemp.ToUpper(Common.stCultureInfo_enUS)))
                    return true;

            }

            return false;
        }

        /// <summary>
        /// Compares the formatted version stored for an uninstall key with the given version. The
        /// key is trimmed but not uppercased, so callers must pass it in uppercase to match the
        /// stored names.
        /// </summary>
        public bool CheckUninstallVerGuid(string _szGuid, string _szVersion)
        {
            _szGuid = _szGuid.Trim();
            if (this.slUninstallGuid.ContainsKey(_szGuid))
            {
                string szChkVer = this.slUninstallGuid[_szGuid] as string;
                if (szChkVer == _szVersion)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Clears only the name-based map; the key-to-version map is kept.
        /// </summary>
        public void CleanUninstallVer()
        {
            slUninstall.Clear();
        }

        // for check driver version : History
        public void GetHistory_forChk()
        {
            // Reads the history file with the same steps and record format as GetHidden_forChk.
            alHistory = new ArrayList();

            if (File.Exists(this.sHistoryFile) == false)
                return;

            FileStream XMLfileStr = new FileStream(this.sHistoryFile, FileMode.Open, FileAccess.Read);
            StreamReader XMLstreamReader = new StreamReader(XMLfileStr);
            string xml = XMLstreamReader.ReadToEnd();
            XMLstreamReader.Close();
            XMLfileStr.Close();


            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.LoadXml(xml);

            XmlElement root = doc.DocumentElement;
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < root.ChildNodes.Count; i++)
            {
                sb = new StringBuilder();
                XmlNode node = root.ChildNodes[i];
                sb.Append(node.Attributes["Type"].Value + "|");
                sb.Append(node.Attributes["Version"].Value + "|");
                sb.Append(node.Attributes["Download"].Value + "|");
                sb.Append(node.Attributes["Size"].Value + "|");

                if (!alHistory.Contains(sb.ToString().ToUpper(Common.stCultureInfo_enUS)))
                    alHistory.Add(sb.ToString().ToUpper(Common.stCultureInfo_enUS));
            }
        }

        /// <summary>
        /// Returns the last history record whose fields 0 and 2 equal those of the given item,
        /// since later records override earlier ones. With no match it returns a new array of
        /// TotalFields null entries. The given array is only read.
        /// </summary>
        public string[] FindLastInHistory( ref string[] _saItemToFind)
        {
            string[] saRet = new string[TotalFields];
            for (int i = 0; i < g_al_HistoryRecords.Count; i++)
            {
                string[] sa = ((HistoryRec)g_al_HistoryRecords[i]).m_saNodeInfo;

                if (_saItemToFind[0] == sa[0] && _saItemToFind[2] == sa[2])
                {
                    saRet = sa;
                }
            }

            return saRet;
        }
        public bool CheckHistory_forChk(string sCompareStr)
        {
            return false;
        }

        public void CleanHistory_forChk()
        {
            alHistory.Clear();
        }

        /// <summary>
        /// Saves the interval only when it differs from the value read at load time. On Vista or
        /// later it first grants full control to every identity on the INI file's ACL. It then
        /// writes CheckPeriodInDays and a UTC NextTimeToLaunch 1, 7 or 30 days ahead; any other
        /// interval writes the current time. Errors, such as an empty INI path before loading, are
        /// swallowed.
        /// </summary>
        public void SetAutoUpdate()
        {
            try
            {
                FileSecurity fileSecurity = File.GetAccessControl(this.sINIPath);

                if (VistaSecurity.IsVistaOrHigher() == false)
                {
                }
                else
                {
                    AuthorizationRuleCollection acl = fileSecurity.GetAccessRules(true, true, typeof(NTAccount));

                    foreach (FileSystemAccessRule ace in acl)
                    {
                        fileSecurity.AddAccessRule(new FileSystemAccessRule(ace.IdentityReference.Value.ToString(), FileSystemRights.FullControl, AccessControlType.Allow));
                    }

                    File.SetAccessControl(this.sINIPath, fileSecurity);
                }

                if (this.sOriAutoUpdate != this.sAutoUpdate)
                {
                    WritePrivateProfileString("TIMER", "CheckPeriodInDays", this.sAutoUpdate, this.sINIPath);

                    // update NextTimeToLaunch
                    DateTime nextTime = DateTime.UtcNow;
                    if (this.sAutoUpdate == "1")
                        nextTime = nextTime.AddDays(1);
                    else if (this.sAutoUpdate == "7")
                        nextTime = nextTime.AddDays(7);
                    else if (this.sAutoUpdate == "30")
                        nextTime = nextTime.AddDays(30);

                    // Packs the time as a four-digit year followed by two-digit month, day, hour
                    // and minute: twelve digits with no separators.
                    string sNextTime = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}",
                        nextTime.Year, nextTime.Month, nextTime.Day, nextTime.Hour, nextTime.Minute);
                    WritePrivateProfileString("TIMER", "NextTimeToLaunch", sNextTime, this.sINIPath);
                }
            }
            catch (Exception ex)
            { }
        }

        private bool CheckNextTimeToLaunch()
        {
            try
            {
                StringBuilder temp = new StringBuilder(255);
                GetPrivateProfileString("TIMER", "NextTimeToLaunch", "Error", temp, 255, this.sINIPath);

                if (temp.ToString().ToUpper(Common.stCultureInfo_enUS) == "ERROR")
                    return false;
            }
            catch (Exception ex)
            { 
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the edition caption for the first IsOS test that passes, in the order Home,
        /// Professional, Media Center and Tablet PC, or an empty string when none passes. GetOSCode
        /// compares this text with the OS attribute of the pre-Vista mapping.
        /// </summary>
        public string BuildXpOSStr()
        {
            if (IsOS( (uint)OsType.OS_HOME))
            {
                return "Microsoft Windows XP Home Edition";
            }
            else if (IsOS( (uint)OsType.OS_PROFESSIONAL))
            {
                return "Microsoft Windows XP Professional";
            }
            else if (IsOS((uint)OsType.OS_MEDIACENTER))
            {
                return "Microsoft Windows XP MCE";
            }
            else if (IsOS((uint)OsType.OS_TABLETPC))
            {
                return "Microsoft Windows XP Tablet PC Edition";
            }

            return "";
        }

        /// <summary>
        /// Looks up a short OS code in the data file, defaulting to XXX. Bitness comes from the
        /// process pointer size, where 8 bytes gives 64. On Vista or later, major.minor must match
        /// MajorMinor, bitness must match Type and the WMI SKU must match SKU; older systems match
        /// Type and an edition caption. The text of the first matching child is returned. The
        /// method overwrites sOS, and any failure, such as a missing file or attribute, returns
        /// XXX.
        /// </summary>
        public string GetOSCode()
        {
            string osCode = "XXX";

            try
            {
                string sOSType = string.Empty;
                if (IntPtr.Size == 8)
                    sOSType = "64";
                else
                    sOSType = "32";

                FileStream fileStr = new FileStream(this.sDataFile, FileMode.Open, FileAccess.Read);
                StreamReader streamReader = new StreamReader(fileStr);
                string xml = streamReader.ReadToEnd();
                streamReader.Close();
                fileStr.Close();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                doc.LoadXml(xml);

                if (VistaSecurity.IsVistaOrHigher() == true)
                {
                    XmlElement root = doc.DocumentElement;
                    XmlNode nodeOSCodeRoot = root.SelectSingleNode("OSMapping_VistaHigher");
                    // Example: a 64-bit process on version 10.0 with SKU 48 needs a child with
                    // MajorMinor 10.0, Type 64 and SKU 48.
                    this.sOS = Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString();
                    foreach (XmlNode nodeOS in nodeOSCodeRoot.ChildNodes)
                    {
                        if (nodeOS.Attributes["MajorMinor"].Value == null)
                        {
                            continue;
                        }

                        if (nodeOS.Attributes["MajorMinor"].Value != sOS)
                        {
                            continue;
                        }

                        if (nodeOS.Attributes["Type"].Value == null)
                        {
                            continue;
                        }
                        if (nodeOS.Attributes["Type"].Value != sOSType)
                        {
                            continue;
                        }

                        if (nodeOS.Attributes["SKU"].Value == null)
                        {
                            continue;
                        }
                        if (nodeOS.Attributes["SKU"].Value != sOSSku)
                        {
                            continue;
                        }

                        osCode = nodeOS.InnerText;
                        return osCode;
                    }
                }
                else
                {
                    XmlElement root = doc.DocumentElement;
                    XmlNode nodeOSCodeRoot = root.SelectSingleNode("OSMapping");
                    this.sOS = BuildXpOSStr();
                    foreach (XmlNode nodeOS in nodeOSCodeRoot.ChildNodes)
                    {
                        if (nodeOS.Attributes["Type"].Value == null)
                        {
                            continue;
                        }
                        if (nodeOS.Attributes["Type"].Value != sOSType)
                        {
                            continue;
                        }

                        if (nodeOS.Attributes["OS"].Value == null)
                        {
                            continue;
                        }
                        if (nodeOS.Attributes["OS"].Value != this.sOS)
                        {
                            continue;
                        }

                        osCode = nodeOS.InnerText;
                        return osCode;
                    }
                }
            }
            catch (Exception ex)
            { }

            return osCode;
        }

        /// <summary>
        /// Reloads the exclude entries from the ExcludeClass section, each child's Type trimmed and
        /// uppercased. It also replaces the class mapping with an empty list before parsing, and
        /// GetClassMapping refills that mapping afterwards. A missing file or section leaves the
        /// list empty without an error.
        /// </summary>
        private void GetExcludeClass()
        {
            this.alExClasses.Clear();

            try
            {
                FileStream fileStr = new FileStream(this.sDataFile, FileMode.Open, FileAccess.Read);
                StreamReader streamReader = new StreamReader(fileStr);
                string xml = streamReader.ReadToEnd();
                streamReader.Close();
                fileStr.Close();

                this.slClassMapping = new SortedList();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                doc.LoadXml(xml);

                XmlElement root = doc.DocumentElement;
                XmlNode nodeClassRoot = root.SelectSingleNode("ExcludeClass");

                foreach (XmlNode node in nodeClassRoot.ChildNodes)
                {
                    xml = string.Empty;
                    if (node.Attributes["Type"].Value == null)
                    {
                        continue;
                    }

                    xml = node.Attributes["Type"].Value.Trim().ToUpper(Common.stCultureInfo_enUS);
                    alExClasses.Add(xml);
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Rebuilds the class mapping from the ClassMapping section, mapping the uppercased Name to
        /// the uppercased inner text. Children with empty text are skipped, and the first child for
        /// a name wins. The mapping is emptied after the file is read, so a later parse failure
        /// leaves only the children read before it.
        /// </summary>
        private void GetClassMapping()
        {
            try
            {
                FileStream fileStr = new FileStream(this.sDataFile, FileMode.Open, FileAccess.Read);
                StreamReader streamReader = new StreamReader(fileStr);
                string xml = streamReader.ReadToEnd();
                streamReader.Close();
                fileStr.Close();

                this.slClassMapping = new SortedList();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                doc.LoadXml(xml);

                XmlElement root = doc.DocumentElement;
                XmlNode nodeClassRoot = root.SelectSingleNode("ClassMapping");

                foreach (XmlNode node in nodeClassRoot.ChildNodes)
                {
                    xml = string.Empty;
                    if (node.Attributes["Name"].Value == null)
                    {
                        continue;
                    }

                    xml = node.Attributes["Name"].Value.Trim().ToUpper(Common.stCultureInfo_enUS);

                    if (node.InnerText.Trim() == string.Empty)
                        continue;

                    if (!slClassMapping.ContainsKey(xml))
                        slClassMapping.Add(xml, node.InnerText.Trim().ToUpper(Common.stCultureInfo_enUS));
                }
            }
            catch (Exception ex)
            { }
        }

        private void GetALUServers()
        {
            try
            {
                string[] ALUServers_UAT_Live = new string[] { "0", "re.updater.example" };
                string[] ALUServers_UAT_Live1 = new string[] { "1", "wstw.updater.example" };
                string[] ALUServers_UAT_Live2 = new string[] { "2", "wsemea.updater.example" };
                string[] ALUServers_UAT_Live3 = new string[]{"3", "wspa.updater.example"};
                string[] ALUServers_UAT_Live4 = new string[]{"4", "wscn.updater.example"};
                string[] ALUServers_UAT_Live99 = new string[] { "99", "global-download.updater.example" };
              
                if (AHKey != null && AHKey.GetValue(UAT_VALUE) != null)        // UAT
                {
                    ALUServers_UAT_Live.SetValue("10.36.141.72", 1);
                    ALUServers_UAT_Live1.SetValue("10.36.141.73", 1);
                    ALUServers_UAT_Live2.SetValue("10.36.141.73", 1);
                    ALUServers_UAT_Live3.SetValue("10.36.141.73", 1);
                    ALUServers_UAT_Live4.SetValue("10.36.141.73", 1);
                    ALUServers_UAT_Live99.SetValue("10.36.141.74", 1);
                }

                if (!slALUServers.ContainsKey(ALUServers_UAT_Live[0]))
                {
                    slALUServers.Add(ALUServers_UAT_Live[0], ALUServers_UAT_Live[1]);

                    // The host is trimmed and lowercased with the fixed culture from Common before
                    // it goes into the URL.
                    sAlririoHttpServer = @"http://" + ALUServers_UAT_Live[1].Trim().ToLower(Common.stCultureInfo_enUS) + "/ServerInfo";
                    sAlririoHttpServer_ping = ALUServers_UAT_Live[1].Trim().ToLower(Common.stCultureInfo_enUS);
                }
                if (!slALUServers.ContainsKey(ALUServers_UAT_Live1[0]))
                {
                    slALUServers.Add(ALUServers_UAT_Live1[0], ALUServers_UAT_Live1[1]);
                }
                if (!slALUServers.ContainsKey(ALUServers_UAT_Live2[0]))
                {
                    slALUServers.Add(ALUServers_UAT_Live2[0], ALUServers_UAT_Live2[1]);
                }
                if (!slALUServers.ContainsKey(ALUServers_UAT_Live3[0]))
                {
                    slALUServers.Add(ALUServers_UAT_Live3[0], ALUServers_UAT_Live3[1]);
                }
                if (!slALUServers.ContainsKey(ALUServers_UAT_Live4[0]))
                {
                    slALUServers.Add(ALUServers_UAT_Live4[0], ALUServers_UAT_Live4[1]);
                }
                if (!slALUServers.ContainsKey(ALUServers_UAT_Live99[0]))
                {
                    slALUServers.Add(ALUServers_UAT_Live99[0], ALUServers_UAT_Live99[1]);

                    sAlririoDownloadServer = "http://" + ALUServers_UAT_Live99[1].ToLower(Common.stCultureInfo_enUS) + "/GDFiles";
                }
            }
            catch (Exception ex)
            { }
        }

        private void GetServerMapping()
        {
            try
            {
                FileStream fileStr = new FileStream(this.sDataFile, FileMode.Open, FileAccess.Read);
                StreamReader streamReader = new StreamReader(fileStr);
                string xml = streamReader.ReadToEnd();
                streamReader.Close();
                fileStr.Close();

                this.slClassMapping = new SortedList();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                doc.LoadXml(xml);

                XmlElement root = doc.DocumentElement;
                XmlNode nodeSource = root.SelectSingleNode("Servers");

                foreach (XmlNode node in nodeSource.ChildNodes)
                {
                    xml = string.Empty;
                    if (node.Attributes["Xml"].Value != null)
                    {
                        this.sAlririoHttpServer = node.Attributes["Xml"].Value.Trim();
                    }

                    if (node.Attributes["Download"].Value != null)
                    {
                        this.sAlririoDownloadServer = node.Attributes["Download"].Value.Trim();
                    }

                    if (node.Attributes["Ping"].Value != null)
                    {
                        this.sAlririoHttpServer_ping = node.Attributes["Ping"].Value.Trim();
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Loads the status pair from the current user's updater key. A key without CurrentStatus
        /// is initialized by writing PreStatus 0 and setting both fields to 0; a missing key leaves
        /// the fields unchanged. Status 4 or 1 is then reset to 0, which stores the old value as
        /// PreStatus. Example: stored values 4 and 2 become current 0 and previous 4.
        /// </summary>
        private void GetCurrentStatus()
        {
            object o = Registry.CurrentUser.OpenSubKey(this.REG_ALU);
            if (o != null)
            {
                if (Registry.CurrentUser.OpenSubKey(this.REG_ALU).GetValue(KEY_CURRENTSTATUS) != null)
                {
                    this._CurrentStatus = Registry.CurrentUser.OpenSubKey(this.REG_ALU).GetValue(KEY_CURRENTSTATUS).ToString();
                    if (Registry.CurrentUser.OpenSubKey(this.REG_ALU).GetValue(KEY_PRESTATUS) != null)
                        this._PreStatus = Registry.CurrentUser.OpenSubKey(this.REG_ALU).GetValue(KEY_PRESTATUS).ToString();
                    else
                        this._PreStatus = "0";
                }
                else
                {
                    Registry.CurrentUser.CreateSubKey(REG_ALU).SetValue(KEY_PRESTATUS, "0");
                    this._CurrentStatus = "0";
                    this._PreStatus = "0";
                }
            }

            if (this._CurrentStatus == "4" || this._CurrentStatus == "1")
            {
                SetStatus("0");
                this._CurrentStatus = "0";
            }
        }

        /// <summary>
        /// Shifts the current status into PreStatus and stores the new status, both in the registry
        /// and in the fields; CreateSubKey opens the key, creating it if needed. Example: with
        /// current 3, SetStatus("0") writes PreStatus 3 and CurrentStatus 0.
        /// </summary>
        public void SetStatus(string sStatus)
        {
            Registry.CurrentUser.CreateSubKey(REG_ALU).SetValue(KEY_PRESTATUS, this._CurrentStatus);
            Registry.CurrentUser.CreateSubKey(REG_ALU).SetValue(KEY_CURRENTSTATUS, sStatus);

            this._PreStatus = this._CurrentStatus;
            this._CurrentStatus = sStatus;
        }

        /// <summary>
        /// Sets both values explicitly, without reading the current status.
        /// </summary>
        public void SetStatus(string sStatus, string sPreStatus)
        {
            Registry.CurrentUser.CreateSubKey(REG_ALU).SetValue(KEY_PRESTATUS, sPreStatus);
            Registry.CurrentUser.CreateSubKey(REG_ALU).SetValue(KEY_CURRENTSTATUS, sStatus);

            this._PreStatus = sPreStatus;
            this._CurrentStatus = sStatus;
        }

        /// <summary>
        /// Registers the ALU value under the machine Run key as the quoted ALU.exe path in the
        /// installed directory followed by -r; the quotes keep a path with spaces intact. Failures,
        /// such as lacking rights to the machine hive, are swallowed.
        /// </summary>
        public void AddALUinRun()
        {
            try
            {
                Registry.LocalMachine.CreateSubKey(REBOOTRUN).SetValue("ALU", "\"" + Path.Combine(this.sInstalledDir, "ALU.exe") + "\" -r");
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Removes the ALU Run value if present; CreateSubKey opens the key writable, which
        /// DeleteValue needs.
        /// </summary>
        public void DeleteALUinRun()
        {
            try
            {
                if (Registry.LocalMachine.CreateSubKey(REBOOTRUN).GetValue("ALU") != null)
                {
                    Registry.LocalMachine.CreateSubKey(REBOOTRUN).DeleteValue("ALU");
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Returns the full path of a file in the download folder when its length equals the given
        /// size, and an empty string otherwise. Thousands separators are removed from the size
        /// first. Example: size 1,024 matches a 1024-byte file. A size that cannot be parsed
        /// returns an empty string.
        /// </summary>
        public string CheckFileExist(string sFile, string sSize)
        {
            try
            {
                string szFileTemp = Path.Combine(this.sDownloadTmpPath, sFile);
                if (File.Exists(szFileTemp))
                {
                    FileInfo fileinfoTemp = new FileInfo(szFileTemp);

                    if (fileinfoTemp.Length == Convert.ToInt64(sSize.Replace(",", string.Empty)))
                    {
                        return szFileTemp;
                    }
                }
            }
            catch (Exception ex)
            { return string.Empty; }

            return string.Empty;
        }
        #endregion        
    }
}
