/*
 * Builds an XML report about one fix-pack run on this machine and posts it to a web service. Main
 * reads a mode and an error level from the command line, and GetBrand picks the vendor data folder
 * that later file lookups use. CreateResultXml then gathers brand, model, serial, OS SKU,
 * language, SIID, updater version, the hidden-item list and fix-pack ids into one document.
 * SendReport posts that document up to three times, and if every post fails, ALUResendXml merges
 * it into a result file on disk. Most helpers return an exception message instead of throwing, so
 * a failed probe shows up as attribute text.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SolneRen;
using System.Management;
using System.Net;
using System.Threading;
using System.Globalization;

namespace FixpackDataCollector
{
    internal class Program
    {
        /// <summary>
        /// Written into the ResultVer attribute, so it versions the report format rather than this
        /// program.
        /// </summary>
        private static string RESULTVER = "2.0.0";
         private static string FixPackInfoXml = "FixpackInfo.xml";
        private static string ALUResultXML = "ALU_FPResult.xml";
        private static string ALUHiddenXML = "ALU_Hidden.xml";
        private static string ALUOSMappingXML = "ALU_Config.xml";
        private static string ALUWINDOWSAPPGUID = @"{EE171732-BEB4-4576-887D-CB62727F01CA}";

        private static Uri WSSERVER = new Uri("http://ws.telemetry.example/");

        /// <summary>
        /// Holds args[1] verbatim; CreateResultXml compares it as a string and writes it as the
        /// text of the Node element.
        /// </summary>
        static string errorLevel = string.Empty;
        /// <summary>
        /// Relative folder name, empty until GetBrand runs; combined with CommonApplicationData or
        /// Program Files to locate the updater's XML files.
        /// </summary>
        private static string ALUDataDir = string.Empty;
        private static string ALURegPath = string.Empty;
        private static string ALURegSIIDPath= @"SOFTWARE\Alririo\ALU SIID";
        private static string ALUbrandName = string.Empty;
        private static string ALUVersion = string.Empty;
        
        /// <summary>
        /// Returns the user's UI LANGID, which GetLang turns into a region code.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern ushort GetUserDefaultUILanguage();

        /// <summary>
        /// Imported from shlwapi by ordinal, so the entry point name is not used; takes an OS
        /// feature constant and reports whether it applies.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
        public static extern bool IsOS(uint dwOS);

        /// <summary>
        /// Expects exactly two arguments: a mode switch and an error level. With any other count,
        /// or an unknown switch, nothing is sent.
        /// </summary>
        private static void Main(string[] args)
        {
            // Fixing the UI culture keeps exception messages, which several helpers place into the
            // report, in one language whatever the user's setting.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            int triesLeft = 3;
            // triesLeft is declared once, but only one branch below runs, so each run still gets
            // its own three attempts.
            if (args.Length == 2)
            {
                // GetBrand must run before CreateResultXml because it sets ALUDataDir, which the
                // hidden-list and config lookups depend on; an empty brand, including a failed
                // registry read, ends the run.
                ALUbrandName = GetBrand();
                if (ALUbrandName == string.Empty) return;
                errorLevel = args[1];

                if (args[0] == "-fpd")
                {
                    XmlDocument resultXml = CreateResultXml("FPD");
                    if (resultXml == null) return;

                    string sendReason = string.Empty;
                    while (true)
                    {
                        triesLeft--;
                        sendReason = SendReport(resultXml.OuterXml);
                        
                        // At most three attempts are made, because triesLeft starts at 3 and is
                        // decremented before each send. An empty reason means the post succeeded.
                        if (sendReason == string.Empty || triesLeft <= 0) break;
                    }

                    // sendReason holds the last failure text; a non-empty value after the loop
                    // means all attempts failed.
                    if (sendReason != string.Empty)
                    {
                        ALUResendXml(resultXml);
                    }
                }
                else if (args[0] == "-fpb")
                {
                    // Same flow as the -fpd branch; only the ResultType attribute differs, here
                    // "FPB".
                    XmlDocument resultXml = CreateResultXml("FPB");
                    if (resultXml == null) return;

                    string sendReason= string.Empty;
                    while (true)
                    {
                        triesLeft--;
                        sendReason = SendReport(resultXml.OuterXml);
                        
                        if (sendReason == string.Empty || triesLeft <= 0) break;
                    }

                    if (sendReason != string.Empty)
                    {
                        ALUResendXml(resultXml); 
                    }
                }
                else if (args[0] == "-fp")
                {
                    // Same flow again, with ResultType "FP".
                    XmlDocument resultXml = CreateResultXml("FP");
                    if (resultXml == null) return;

                    string sendReason = string.Empty;
                    while (true)
                    {
                        triesLeft--;
                        sendReason = SendReport(resultXml.OuterXml);
                        if (sendReason == string.Empty || triesLeft <= 0) break;
                    }

                    if (sendReason != string.Empty)
                    {
                        ALUResendXml(resultXml);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a failed report on disk, in the updater's data folder under CommonApplicationData,
        /// instead of losing it; any error here, including a bad version string, is swallowed and
        /// nothing is written.
        /// </summary>
        private static void ALUResendXml(XmlDocument resultXml)
        {
            // send data failured
            // save result xml for ALU main program to resend.
            try
            {
                // ALUVersion is set as a side effect of CreateResultXml, so this check relies on
                // that call having run first. Example: "1.02.3499" parses as 1.2.3499, which is
                // below 1.2.3500, so nothing is saved.
                if (ALUVersion == string.Empty || new Version(ALUVersion) < new Version("1.02.3500"))
                    return;

                string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ALUDataDir);

                // When a result file already exists, its stored entries are carried into the new
                // document so earlier unsent reports are kept.
                if (File.Exists(dataDir + "\\" + ALUResultXML))
                {
                    FileStream fs = new FileStream(dataDir + "\\" + ALUResultXML, FileMode.Open, FileAccess.Read);
                    StreamReader sr = new StreamReader(fs);
                    string strXml = sr.ReadToEnd();
                    sr.Close();
                    fs.Close();

                    XmlDocument oldResultXml = new XmlDocument();
                    oldResultXml.LoadXml(strXml);

                    XmlNode oldNode = oldResultXml.DocumentElement.SelectSingleNode("AlririoLiveUpdate");
                    XmlNode newNode = resultXml.DocumentElement.SelectSingleNode("AlririoLiveUpdate");
                    // The new Node is taken before InnerXml is replaced, so the reference survives
                    // after its parent's contents are overwritten.
                    XmlNode node = resultXml.DocumentElement.SelectSingleNode("AlririoLiveUpdate").SelectSingleNode("Node");

                    // Replacing InnerXml copies in the old children and drops the new Node;
                    // appending it again puts it last. Example: a file holding two Node entries
                    // becomes a document with three. Attributes of the new AlririoLiveUpdate
                    // element are unchanged.
                    newNode.InnerXml = oldNode.InnerXml;
                    newNode.AppendChild(node);
                }

                // Overwrites the result file with the merged document, or creates it when none
                // existed.
                resultXml.Save(dataDir + "\\" + ALUResultXML);
            }
            catch { }
        }

        //////////////////////////////////////////////////////////////
        //Function Description:call SolneRen to send message to server
        //
        //Parameters:
        //string dataString-data will be sent
        //
        //Return Value: string     
        //////////////////////////////////////////////////////////////
        private static string SendReport(string dataString)
        {
            // Returns an empty string on success and failure text otherwise; Main relies on
            // exactly this convention.
            string strResult = string.Empty;
            UTF8Encoding utf8 = new UTF8Encoding();
            try
            {
                Byte[] dataBytes = utf8.GetBytes(dataString);
                // The report is posted as UTF-8 bytes to the service's absolute URI; a non-zero
                // return code is a failure, and the text in strResult is passed back as the
                // reason.
                int iRet = AlririoHTTP.PostData(WSSERVER.AbsoluteUri, dataBytes, out strResult);
                if (iRet != 0) 
                {
                    return strResult;
                }

            }
            catch (Exception ex)
            {
                // The full exception text, stack included, becomes the reason, so it is never
                // empty and counts as a failure.
                return ex.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a Result root holding one AlririoLiveUpdate element with machine attributes and
        /// one Node child with the run's outcome; returns null on any exception, and Main then
        /// exits.
        /// </summary>
        private static XmlDocument CreateResultXml(string type)
        {
            try
            {
                XmlDocument resultXML = new XmlDocument();
                
                XmlElement xmlRootNode = null;
                XmlDeclaration xmldecl = resultXML.CreateXmlDeclaration("1.0", "UTF-8", null);
                XmlElement resultRoot = resultXML.CreateElement("Result");

                // DocumentElement is still null here, so InsertBefore with a null reference
                // appends the declaration, and the root element then follows it.
                resultXML.InsertBefore(xmldecl, resultXML.DocumentElement);
                resultXML.AppendChild(resultRoot);
                // Create the root element


                xmlRootNode = resultXML.CreateElement("AlririoLiveUpdate");

                string strSN = string.Empty;
                string strModel = string.Empty;
                string strSKU = string.Empty;
                GetSNModelSku(out strSN, out strModel, out strSKU);

                xmlRootNode.SetAttribute("Brand", ALUbrandName);
                xmlRootNode.SetAttribute("OSSku", strSKU);
                xmlRootNode.SetAttribute("Model", strModel);
                xmlRootNode.SetAttribute("Lan", GetLang());
                xmlRootNode.SetAttribute("SIID", GetSIID());
                xmlRootNode.SetAttribute("SN", strSN);
                xmlRootNode.SetAttribute("ResultVer", RESULTVER);
                // Stores the version in the shared field as well as in the report, since
                // ALUResendXml reads that field later.
                ALUVersion = GetALUVer();
                xmlRootNode.SetAttribute("ALUVer", ALUVersion);
                resultXML.DocumentElement.AppendChild(xmlRootNode);

                XmlElement xmlChildNode = resultXML.CreateElement("Node");
                string fpguid = string.Empty;
                string fpid = string.Empty;
                GetGUIDFixPackId(out fpguid, out fpid);
                // GetHiddenFixpackFeatureStatus and GetDTMWSIP return exception messages on
                // failure, so these attributes may hold error text.
                xmlChildNode.SetAttribute("HIDDEN", GetHiddenFixpackFeatureStatus());
                xmlChildNode.SetAttribute("DTMWSIP", GetDTMWSIP());
                // Example: error level "0" gives UPDATED Y and STATUS Y; "1705" gives UPDATED N
                // and STATUS Y; any other value gives N for both.
                xmlChildNode.SetAttribute("UPDATED", errorLevel == "0" ? "Y" : "N");
                xmlChildNode.SetAttribute("STATUS", errorLevel == "0" || errorLevel == "1705" ? "Y" : "N");
                // The URL attribute carries the fix-pack ID read from FixpackInfo.xml, empty if
                // that file could not be read.
                xmlChildNode.SetAttribute("URL", fpid);
                xmlChildNode.SetAttribute("ResultType", type);
                xmlChildNode.SetAttribute("LocalDatetime", GetDatetime());

                xmlChildNode.SetAttribute("GUID", fpguid);

                // The raw error level also becomes the Node's text content.
                XmlText text = resultXML.CreateTextNode(errorLevel);
                xmlRootNode.AppendChild(xmlChildNode);
                xmlChildNode.AppendChild(text);

                return resultXML;
            }
            catch { return null; }
        }

        /// <summary>
        /// Looks up the updater's DisplayVersion under the native Uninstall key first, then under
        /// the WOW6432Node key; returns an empty string when the key exists but has no such value.
        /// </summary>
        private static string GetALUVer()
        {
            string result = string.Empty;
            try
            {
                string RegPath_Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                string RegPath_Uninstall64 = @"SOFTWARE\WOW6432NODE\Microsoft\Windows\CurrentVersion\Uninstall";

                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RegPath_Uninstall + @"\" + ALUWINDOWSAPPGUID);
                if (regKey == null)
                    regKey = Registry.LocalMachine.OpenSubKey(RegPath_Uninstall64 + @"\" + ALUWINDOWSAPPGUID);
                // If neither Uninstall key exists, regKey is null. The exception message then
                // becomes the version, and the version parse in ALUResendXml throws on it.
                object RegValue = regKey.GetValue("DisplayVersion");

                if (RegValue != null) result = RegValue.ToString().Trim();
                return result;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the trimmed SIID registry value; a missing key or value throws, and the
        /// exception message is returned in its place.
        /// </summary>
        private static string GetSIID()
        {
            try
            {
                return Registry.LocalMachine.OpenSubKey(ALURegSIIDPath).GetValue("SIID").ToString().Trim();
            }
            catch (Exception ex) { return ex.Message; }
        }

        /// <summary>
        /// Returns a comma-joined list of one pipe-separated field from each Items element in the
        /// hidden-items file, or empty when that file is absent. Example: two Items yield
        /// "first,second"; no Items yields an empty string.
        /// </summary>
        private static string GetHiddenFixpackFeatureStatus()
        {
            try
            {
                string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ALUDataDir);

                if (File.Exists(dataDir + "\\" + ALUHiddenXML))
                {
                    string strFeatureid = string.Empty;

                    FileStream fs = new FileStream(dataDir + "\\" + ALUHiddenXML, FileMode.Open, FileAccess.Read);
                    StreamReader sr = new StreamReader(fs);
                    string strXml = sr.ReadToEnd();
                    sr.Close();
                    fs.Close();

                    XmlDocument hiddenXml = new XmlDocument();
                    hiddenXml.LoadXml(strXml);

                    XmlElement root = hiddenXml.DocumentElement;
                    // GetElementsByTagName searches all descendants, not just direct children of
                    // the root.
                    XmlNodeList items = root.GetElementsByTagName("Items");
                    foreach (XmlNode xn in items)
                    {
                        // The first value is taken as-is and later ones get a leading comma, so
                        // the list has no leading or trailing separator.
                        if (strFeatureid == string.Empty)
                            strFeatureid = xn.InnerText.Split(new Char[] { '|' })[(int)ItemField.GUID];
                        else
                            strFeatureid = strFeatureid + "," + xn.InnerText.Split(new Char[] { '|' })[(int)ItemField.GUID];
                    }

                    return strFeatureid;
                }

                return string.Empty;
            }
            catch (Exception ex) { return ex.Message; }
        }

        /// <summary>
        /// Reads the ID and GUID elements of FixpackInfo.xml in the executable's folder. On failure
        /// both outputs stay empty, except that ID is assigned first and survives if only the GUID
        /// lookup throws.
        /// </summary>
        private static void GetGUIDFixPackId(out string guid, out string fixpackId)
        {
            guid = string.Empty;
            fixpackId = string.Empty;

            try
            {
                FileStream fs = new FileStream(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + FixPackInfoXml, FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs);
                string strXml = sr.ReadToEnd();
                sr.Close();
                fs.Close();

                XmlDocument fixpackXml = new XmlDocument();
                fixpackXml.LoadXml(strXml);

                XmlElement xe = fixpackXml.DocumentElement;
                fixpackId = xe.SelectSingleNode("ID").InnerText;
                guid = xe.SelectSingleNode("GUID").InnerText;
            }
            catch { }
        }

        /// <summary>
        /// Local time with no offset, formatted with the invariant culture so the digits and
        /// separators do not vary by locale.
        /// </summary>
        private static string GetDatetime()
        {
            return System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts the UI LANGID into a two-letter region code. Example: 0x0409 maps to culture
        /// en-US, giving "US".
        /// </summary>
        private static string GetLang()
        {
            try
            {
                UInt16 lang = GetUserDefaultUILanguage();
                // RegionInfo throws for a neutral culture ID, and the catch then returns the
                // exception message.
                RegionInfo region = new RegionInfo(lang);
                return region.TwoLetterISORegionName;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Fills three outputs from WMI and the OS mapping config; each part has its own try, so
        /// one failure puts an exception message in that output only.
        /// </summary>
        private static void GetSNModelSku(out string sn, out string model, out string sku)
        {
            // The namespace path names this machine, so the queries run locally.
            string nameSpace = @"\\" + Environment.MachineName + @"\root\cimv2";

            sn = string.Empty;
            model = string.Empty;
            sku = string.Empty;



            ManagementClass cimobject = new ManagementClass(nameSpace + ":Win32_ComputerSystem");
            ManagementObjectCollection moc = cimobject.GetInstances();

            try
            {
                // The loop keeps the value from the last instance returned; a null property throws
                // and the message becomes the model.
                foreach (ManagementObject mo in moc) model = mo.Properties["Model"].Value.ToString().Trim();
            }
            catch (Exception ex)
            {
                model = ex.Message;
            }
            cimobject = new ManagementClass(nameSpace + ":Win32_BIOS");
            moc = cimobject.GetInstances();
            try
            {
                foreach (ManagementObject mo in moc) sn = mo.Properties["SerialNumber"].Value.ToString().Trim();
            }
            catch (Exception ex)
            {
                sn = ex.Message;
            }
            cimobject = new ManagementClass(nameSpace + ":Win32_OperatingSystem");
            moc = cimobject.GetInstances();
            try
            {
                string osskustring = string.Empty;
                // OperatingSystemSKU is compared as its decimal string against the SKU attributes
                // in the config.
                foreach (ManagementObject mo in moc) osskustring = mo.Properties["OperatingSystemSKU"].Value.ToString().Trim();

                // ALU_Config.xml is looked for under the x86 Program Files first, falling back to
                // Program Files. On a 32-bit OS the x86 variable is unset, so Program Files is used.
                string dataDir = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)") ?? Environment.GetEnvironmentVariable("ProgramFiles"), ALUDataDir);

                if (!Directory.Exists(dataDir)) dataDir = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), ALUDataDir);

                string osType = string.Empty;
                // Check whether the process is 64-bit. Otherwise, it will be 32-bit
                if (IntPtr.Size == 8)
                {
                    osType = "64";
                }
                else
                {
                    osType = "32";
                }

                // The config file is read from the Program Files data folder chosen above, not
                // from CommonApplicationData.
                FileStream fs = new FileStream(dataDir + "\\" + ALUOSMappingXML, FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs);
                string strXml = sr.ReadToEnd();
                sr.Close();
                fs.Close();

                XmlDocument configXml = new XmlDocument();
                configXml.LoadXml(strXml);

                // Vista and later match on version, bitness and SKU; older systems match on
                // bitness and an OS name string.
                if (VistaSecurity.IsVistaOrHigher() == true)
                {
                    XmlElement root_node = configXml.DocumentElement;
                    XmlNode osNode = root_node.SelectSingleNode("OSMapping_VistaHigher");
                    // Example: version 6.1 gives "6.1", which must equal a child's MajorMinor
                    // attribute exactly.
                    string strMajorMinor = Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString();

                    foreach (XmlNode xn in osNode.ChildNodes)
                    {
                        // All three attributes must match; when several children match, the last
                        // one wins, and with no match sku stays empty. A child missing one of
                        // these attributes throws, and the message becomes the SKU.
                        if (xn.Attributes["MajorMinor"].Value != null && !(xn.Attributes["MajorMinor"].Value != strMajorMinor))
                        {
                            if (xn.Attributes["Type"].Value != null && !(xn.Attributes["Type"].Value != osType))
                            {
                                if (xn.Attributes["SKU"].Value != null && !(xn.Attributes["SKU"].Value != osskustring))
                                {
                                    sku = xn.InnerText;
                                }
                            }
                        }
                    }
                }
                else
                {
                    XmlElement root_node = configXml.DocumentElement;
                    XmlNode osNode = root_node.SelectSingleNode("OSMapping");

                    // The checks below are not exclusive; each true check overwrites OS, so the
                    // last matching check decides the name.
                    string OS = "";
                    if (IsOS(19U) == true) // Windows XP Home Edition
                    {
                        OS = "Microsoft Windows XP Home Edition";
                    }
                    if (IsOS(20U) == true) // Windows XP Professional
                    {
                        OS = "Microsoft Windows XP Professional";
                    }
                    if (IsOS(35U) == true) //  Windows XP , Windows XP MCE
                    {
                        OS = "Microsoft Windows XP MCE";
                    }
                    if (IsOS(33U) == true) //  Windows XP Tablet PC Edition
                    {
                        OS = "Microsoft Windows XP Tablet PC Edition";
                    }
                   

                    // Same last-match rule as the Vista branch, with OS taken from the IsOS checks
                    // above.
                    foreach (XmlNode xn in osNode.ChildNodes)
                    {
                        if (xn.Attributes["Type"].Value != null && !(xn.Attributes["Type"].Value != osType))
                        {
                            if (xn.Attributes["OS"].Value != null && !(xn.Attributes["OS"].Value != OS))
                            {
                                sku = xn.InnerText;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                sku = ex.Message;
            }
        }



        /// <summary>
        /// Returns the raw brand text and sets ALUDataDir and ALURegPath as side effects; any
        /// exception, such as a missing updater key when the OEM value is absent, returns empty and
        /// Main stops.
        /// </summary>
        private static string GetBrand()
        {
            try
            {
                string result = string.Empty;
                string RegPath = "SOFTWARE\\OEM\\Metadata";
                // If the OEM key or its Brand is missing, the updater's BrandName is tried.
                object RegValue = Registry.LocalMachine.OpenSubKey(RegPath)?.GetValue("Brand");
                if (RegValue != null)
                {
                    result = RegValue.ToString(); 
                }
                else
                {
                    RegPath = @"SOFTWARE\Alririo\Live Updater";
                    RegValue = Registry.LocalMachine.OpenSubKey(RegPath).GetValue("BrandName");
                    if (RegValue != null)
                        result = RegValue.ToString();
                }
                // A fixed culture makes the lowercasing the same on every machine, so the
                // substring checks below behave the same whatever the local culture.
                CultureInfo enUS = new CultureInfo("en-US", false);
                // The brand is matched by substring, in this order, to pick the data folder under
                // CommonApplicationData and Program Files. Any other brand falls back to the
                // Alririo folder.
                if (result.ToLower(enUS).Contains("gate"))
                {
                    ALUDataDir = "Gateway\\Gateway Updater";
                    ALURegPath = @"SOFTWARE\Alririo\Live Updater";
                }
                else if (result.ToLower(enUS).Contains("pack"))
                {
                    ALUDataDir = "Calmelix Bell\\Calmelix Bell Updater";
                    ALURegPath = @"SOFTWARE\Alririo\Live Updater";
                }
                else if (result.ToLower(enUS).Contains("emac"))
                {
                    ALUDataDir = "pelraVo\\pelraVo Updater";
                    ALURegPath = @"SOFTWARE\Alririo\Live Updater";
                }
                else if (result.ToLower(enUS).Contains("founder"))
                {
                    ALUDataDir = "Founder\\Founder Updater";
                    ALURegPath = @"SOFTWARE\Alririo\Live Updater";
                }
                else
                {
                    ALUDataDir = "Alririo\\Alririo Updater";
                    ALURegPath = @"SOFTWARE\Alririo\Live Updater";
                }
                // When both registry values are missing the result is empty, so the default folder
                // is set but Main still exits.
                return result;
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Resolves the report server's host name and returns its first address, or empty when DNS
        /// returns none.
        /// </summary>
        private static string GetDTMWSIP()
        {
            try
            {
                IPHostEntry dnsEntry = Dns.GetHostEntry(WSSERVER.Host);
                return dnsEntry.AddressList.Length > 0 ? dnsEntry.AddressList[0].ToString() : string.Empty;
            }
            catch (Exception ex) { return ex.Message; }
        }
    }
}
