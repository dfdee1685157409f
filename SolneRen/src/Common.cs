/*
 * Shared helpers for the updater. They cover byte-count and version formatting, SHA1 hashing of
 * files and strings, reading the download-driver list from the common application data folder,
 * splitting an install command into program and options, and network reachability and timing
 * checks. All members are static and independent. The only shared state is the en-US culture
 * object, which AlririoHTTP also uses for its case comparison. Most failures become an empty
 * string, false or a sentinel number, while a few methods let exceptions reach the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;
using System.Net;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace SolneRen
{
    internal class Common
    {

        /// <summary>
        /// Convert bytes into human-readable format.
        /// </summary>
        public static string ConvertBytes(double _lBytes)
        {
            // Picks the largest unit whose threshold (1024 cubed, 1024 squared, or 1024) the value
            // reaches and divides down to it with two decimals: 1536 gives "1.50 KB" and
            // 1073741824 gives "1.00 GB". Negative values fall through to Bytes.
            double value = 0;
            if (_lBytes >= 1024 * 1024 * 1024)
            {
                value = _lBytes / 1024 / 1024 / 1024;
                return value.ToString("#0.00") + " GB";
            }
            else if (_lBytes >= 1024 * 1024)
            {
                value = _lBytes / 1024 / 1024;
                return value.ToString("#0.00") + " MB";
            }
            else if (_lBytes >= 1024)
            {
                value = _lBytes / 1024;
                return value.ToString("#0.00") + " KB";
            }
            else
            {
                return _lBytes.ToString("#0.00") + " Bytes";
            }
        }

        /// <summary>
        /// Same thresholds for an unsigned count; the cast to double before dividing keeps the
        /// fraction that integer division would lose.
        /// </summary>
        public static string ConvertBytes(ulong _lBytes)
        {
            double value = 0;
            if (_lBytes >= 1024 * 1024 * 1024)
            {
                value = (double)_lBytes / 1024 / 1024 / 1024;
                return value.ToString("#0.00") + " GB";
            }
            else if (_lBytes >= 1024 * 1024)
            {
                value = (double)_lBytes / 1024 / 1024;
                return value.ToString("#0.00") + " MB";
            }
            else if (_lBytes >= 1024)
            {
                value = (double)_lBytes / 1024;
                return value.ToString("#0.00") + " KB";
            }
            else
            {
                // Formats with two decimals even for whole counts: 512 gives "512.00 Bytes".
                return _lBytes.ToString("#0.00") + " Bytes";
            }
        }

        /// <summary>
        /// Convert bytes into human-readable format.
        /// </summary>
        public static string DisplayBytes(double _lBytes)
        {
            // Appends the exact count with the current culture's group separators: 1536 gives
            // "1.50 KB ( 1,536 bytes)" under en-US.
            double value = 0;
            if (_lBytes >= 1024 * 1024 * 1024)
            {
                value = _lBytes / 1024 / 1024 / 1024;
                return String.Format("{0} ( {1:N0} bytes)", value.ToString("#0.00") + " GB", _lBytes);
            }
            else if (_lBytes >= 1024 * 1024)
            {
                value = _lBytes / 1024 / 1024;
                return String.Format("{0} ( {1:N0} bytes)", value.ToString("#0.00") + " MB", _lBytes);
            }
            else if (_lBytes >= 1024)
            {
                value = _lBytes / 1024;
                return String.Format("{0} ( {1:N0} bytes)", value.ToString("#0.00") + " KB", _lBytes);
            }
            else
            {
                return String.Format("{0} ( {1:N0} bytes)", _lBytes.ToString("#0.00") + " Bytes", _lBytes);
            }
        }

        public static string DisplayBytes(string sBytes)
        {
            double value = 0;
            double lBytes = 0;

            try
            {
                // Commas are removed before parsing, so "1,536" reads as 1536. A null or
                // unparsable string returns an empty string rather than throwing.
                lBytes = System.Convert.ToDouble(sBytes.Replace(",", string.Empty));
            }
            catch (Exception)
            {
                return "";
            }

            if (lBytes >= 1024 * 1024 * 1024)
            {
                value = lBytes / 1024 / 1024 / 1024;
                return value.ToString("#0.00") + " GB";
            }
            else if (lBytes >= 1024 * 1024)
            {
                value = lBytes / 1024 / 1024;
                return value.ToString("#0.00") + " MB";
            }
            else if (lBytes >= 1024)
            {
                value = lBytes / 1024;
                return value.ToString("#0.00") + " KB";
            }
            else
            {
                return lBytes.ToString("#0.00") + " Bytes";
            }
        }

        /// <summary>
        /// Convert FILETIME to DateTime.
        /// </summary>
        public static string DisplayDateTime(string sUTCTime)
        {
            // The input is a FILETIME value in decimal, counting 100-nanosecond ticks since the
            // Windows file-time epoch in UTC. It is converted to local time and printed in the
            // current culture's default format. Parse and range errors are rethrown to the caller.
            string sTime = string.Empty;

            try
            {
                Int64 iUTCTime = System.Convert.ToInt64(sUTCTime);
                DateTime dtTime = DateTime.FromFileTimeUtc(iUTCTime);
                dtTime = dtTime.ToLocalTime();

                sTime = dtTime.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return sTime;
        }

        /// <summary>
        /// Compare two SA.
        /// </summary>
        public static bool SA_Equals(ref string[] com_src, ref string[] com_tgt)
        {
            // Arrays must have equal length, but only the first ten entries are compared. Two
            // twelve-entry arrays that differ only at index 11 count as equal.
            if (com_src.Length != com_tgt.Length)
                return false;

            for (int i = 0; i < com_src.Length && i < 10; ++i)
            {
                if (com_src[i] != com_tgt[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Check specified SA if in the AL.
        /// </summary>
        public static bool SAAL_Contains_SA(ref System.Collections.ArrayList SA_AL, ref string[] saCom_tgt)
        {
            // Linear scan in list order. Each entry must be a string[], since SA_Equals reads the
            // Length of whatever the cast yields.
            for (int i = 0; i < SA_AL.Count; ++i)
            {
                string[] saCom_src = SA_AL[i] as string[];
                if (SA_Equals(ref saCom_src, ref saCom_tgt))
                    return true;
            }
            return false;
        }

        public static void InitStringArray(ref string[] SA)
        {
            // Resets every element to an empty string in place; a null array ends in the empty
            // catch and changes nothing.
            try
            {
                for (int i = 0; i < SA.Length; ++i)
                {
                    SA[i] = string.Empty;
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Returns true only when the driver list file exists and its first line is non-empty. The
        /// loop body always returns on its first pass, so at most two lines are read.
        /// </summary>
        public static bool CheckDownloadDriver()
        {
            // Same folder and file name as GetDownloadDrive, under the machine-wide application
            // data folder.
            String szNewFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format("Alririo\\Alririo Live Updater"));
            string szDriverPath = Path.Combine(szNewFolder, "DownloadDriver.txt"); //%Program Data Folder%
            FileStream aFile;
            StreamReader sr;
            String line;

            if (!File.Exists(szDriverPath))
                return false;

            aFile = new FileStream(szDriverPath, FileMode.Open, FileAccess.Read);
            sr = new StreamReader(aFile);
            line = String.Empty;
            while (!String.IsNullOrEmpty(sr.ReadLine()))
            {
                line = sr.ReadLine();
                sr.Close();
                aFile.Close();
                return true;
            }
            sr.Close();
            aFile.Close();
            return false;
        }

        public static void GetDownloadDrive(ref System.Collections.ArrayList alDriveList)
        {
            // Replaces the caller's list with a new one, so a missing file yields an empty list
            // rather than the caller's old contents.
            alDriveList = new System.Collections.ArrayList();

            String szNewFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format("Alririo\\Alririo Live Updater"));
            String szDriverPath = Path.Combine(szNewFolder, "DownloadDriver.txt"); //%Program Data Folder%
            FileStream aFile = null;
            StreamReader sr = null;
            String line;

            if (!File.Exists(szDriverPath))
                return;

            aFile = new FileStream(szDriverPath, FileMode.Open, FileAccess.Read);
            sr = new StreamReader(aFile);
            line = String.Empty;
            try
            {
                // Every line, including blank ones, becomes one entry, in file order.
                while ((line = sr.ReadLine()) != null)
                {
                    alDriveList.Add(line);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (aFile != null)
                {
                    aFile.Close();
                    aFile = null;
                }

                if (sr != null)
                {
                    sr.Close();
                    sr = null;
                }
            }
        }

        public static bool CheckNetwork()
        {
            try
            {
                // Reachability test: a GET to a fixed page with a 6-second timeout and the
                // process's default credentials.
                WebRequest req = WebRequest.Create("http://www.vendor.example/public/home.jsp");
                req.Credentials = CredentialCache.DefaultCredentials;
                req.Timeout = 6000;
                using (WebResponse webres = req.GetResponse())
                {
                    // Only the exact description "OK" counts. Error statuses throw WebException
                    // and, like any other exception, give false.
                    if (((HttpWebResponse)webres).StatusDescription == "OK")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool PingServer(string sIp)
        {
            return true;
        }

        public static string SearchJob(string sJobDir)
        {
            try
            {
                // Matches entries named "ALRIRIO [" + any text + "].xml". A path is returned only
                // for exactly one match. No match, several matches, or an error such as a missing
                // folder give an empty string.
                string[] aFiles = System.IO.Directory.GetFileSystemEntries(sJobDir, "ALRIRIO [*].xml");
                if (aFiles.Length == 1)
                {
                    return aFiles[0];
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static void GetJobItems(string sFilePath, ref System.Collections.ArrayList alDownload)
        {
        }

        /// <summary>
        /// Measure file size only.
        /// </summary>
        public static bool CheckFileExist(string sFilePath, string sSize)
        {
            try
            {
                // Returns true only when the file exists and its length equals the size string
                // with commas removed, so "1,024" matches a 1024-byte file. An unparsable size
                // gives false.
                if (System.IO.File.Exists(sFilePath))
                {
                    System.IO.FileInfo fi = new FileInfo(sFilePath);
                    if (fi.Length == System.Convert.ToInt64(sSize.Replace(",", string.Empty)))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Trim 0 from each section of version, e.g. 5.05.4511.1.1 -> 5.5.4511.1.1
        /// </summary>
        public static string FormatVersion(string sStr)
        {
            // Each dot-separated part is parsed as an Int32 and reprinted, which drops leading
            // zeros. A non-numeric or empty part, as in "1..2", makes the whole result an empty
            // string.
            string[] sValue = sStr.Split('.');
            string[] sNewValue = new string[sValue.Length];
            try
            {
                for (int i = 0; i < sValue.Length; ++i)
                {
                    int iValue = System.Convert.ToInt32(sValue[i]);
                    sNewValue[i] = iValue.ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return string.Join(".", sNewValue);
        }

        public static string FormatVersion_Driver(string sStr)
        {
            System.Collections.Generic.List<String> values = new System.Collections.Generic.List<string>(sStr.Split('.'));
            switch (values.Count)
            {
                case 1:
                    values.Add("0");
                    values.Add("0");
                    values.Add("0");
                    break;
                case 2:
                    values.Add("0");
                    values.Add("0");
                    break;
                case 3:
                    values.Add("0");
                    break;
            }


            string[] sNewValue = new string[values.Count];
            try
            {
                for (int i = 0; i < values.Count; ++i)
                {
                    int iValue = System.Convert.ToInt32(values[i]);
                    sNewValue[i] = iValue.ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return string.Join(".", sNewValue);
        }

        /// <summary>
        /// Calculate SHA1 code for specified file.
        /// </summary>
        public static bool GetFileSHA1HashCode(string szFilename, ref string szHashCode)
        {
            // Hashes the whole file and writes 40 uppercase hex characters to szHashCode. The
            // return value is always true, and a file that cannot be opened throws to the caller.
            FileStream fs = new FileStream(szFilename, FileMode.Open, FileAccess.Read);
            HashAlgorithm hashalgo = HashAlgorithm.Create("SHA1");
            Byte[] baHashValue = hashalgo.ComputeHash(fs);

            szHashCode = string.Empty;
            foreach (Byte b in baHashValue)
            {
                szHashCode += string.Format("{0:X2}", b);
            }

            fs.Close();

            return true;
        }

        /// <summary>
        /// Return SHA1 code for specified byte[].
        /// </summary>
        public static byte[] GetStringSHA1HashCode(string szInString)
        {
            // Encodes as ASCII, so each non-ASCII character becomes '?' before hashing, and
            // strings that differ only in such characters hash alike. Returns the raw 20-byte
            // digest.
            ASCIIEncoding ascii = new ASCIIEncoding();
            byte[] baIn = ascii.GetBytes(szInString);
            HashAlgorithm hashalgo = HashAlgorithm.Create("SHA1");

            return hashalgo.ComputeHash(baIn);
        }

        /// <summary>
        /// Enumerate product installed version string.
        /// </summary>
        public static string GetVersionString()
        {
            //32 bit system
            string WPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{EE171732-BEB4-4576-887D-CB62727F01CA}";
            //64 bit system
            string WOW64Path = @"SOFTWARE\WOW6432NODE\Microsoft\Windows\CurrentVersion\Uninstall\{EE171732-BEB4-4576-887D-CB62727F01CA}";
            // Reads DisplayVersion from the product's uninstall entry, preferring the WOW6432Node
            // path and falling back to the native one. When neither key exists, the value is not a
            // string, or the registry read fails, the result is empty. Surrounding whitespace is
            // trimmed.
            string sInstalledVersion = string.Empty;

            try
            {
                RegistryKey keyWOW64 = Registry.LocalMachine.OpenSubKey(WOW64Path);
                RegistryKey keyW = Registry.LocalMachine.OpenSubKey(WPath);
                if (keyWOW64 != null)
                {
                    sInstalledVersion = keyWOW64.GetValue("DisplayVersion") as string;
                }
                else
                {
                    sInstalledVersion = keyW.GetValue("DisplayVersion") as string;
                }
            }
            catch (Exception)
            {
                sInstalledVersion = string.Empty;
            }

            return (sInstalledVersion ?? string.Empty).Trim();
        }

        /// <summary>
        /// Split silent command into two part: file path and options.
        /// </summary>
        public static string SplitFileCmd(string sFullCmd, out string sCmd)
        {
            string sPath = string.Empty;
            sCmd = string.Empty;
            int iCharIndex = 0;
            string sHead = string.Empty;
            string sTail = string.Empty;
            // 11 is the length of "pnputil.exe", so the head ends right after it. "pnputil.exe -a
            // x.inf" gives path "pnputil.exe" and options "-a x.inf".
            if (sFullCmd.ToLower(stCultureInfo_enUS).Contains("pnputil.exe"))
            {
                iCharIndex = sFullCmd.ToLower(stCultureInfo_enUS).LastIndexOf("pnputil.exe");
                sHead = sFullCmd.Substring(0, iCharIndex + 11);
                sTail = sFullCmd.Substring(iCharIndex + 11);
            }
            else if (sFullCmd.ToLower(stCultureInfo_enUS).Contains("pnputil"))
            {
                // 7 is the length of "pnputil".
                iCharIndex = sFullCmd.ToLower(stCultureInfo_enUS).LastIndexOf("pnputil");
                sHead = sFullCmd.Substring(0, iCharIndex + 7);
                sTail = sFullCmd.Substring(iCharIndex + 7);
            }
            else
            {
                // The file's extension ends where its options begin; options may hold dots too.
                Match mExt = Regex.Match(sFullCmd, @"\.(exe|msi|bat|cmd)( |$)", RegexOptions.IgnoreCase);
                // The split point is the dot of the first known extension followed by a space or
                // the end, so "setup.exe /s /v" gives path "setup.exe" and options "/s /v".
                // Without such an extension it falls at the last dot, or at 0 when there is none:
                // "run /a" gives path "run" and options "/a".
                iCharIndex = mExt.Success ? mExt.Index : Math.Max(sFullCmd.LastIndexOf("."), 0);
                sHead = sFullCmd.Substring(0, iCharIndex);
                sTail = sFullCmd.Substring(iCharIndex);
            }

            // Options start after the first space in the tail. With no space the whole command is
            // the path and sCmd stays empty.
            if (sTail.Contains(" "))
            {
                iCharIndex = sTail.IndexOf(" ");
                sPath = sHead + sTail.Substring(0, iCharIndex);
                sCmd = sTail.Substring(iCharIndex + 1);
            }
            else
            {
                sPath = sFullCmd;
            }

            return sPath;
        }

        public static double WebResponseTime(string sURL)
        {
            // Returns the seconds from before the request is created until the response arrives,
            // measured on the wall clock. 9999 marks a failure or a non-"OK" status, well above
            // any real result under the 10-second timeout.
            DateTime dStart = DateTime.Now;
            double dElapsed = 0;

            try
            {
                WebRequest req = WebRequest.Create(sURL);
                req.Timeout = 10000;
                req.Credentials = CredentialCache.DefaultCredentials;
                using (WebResponse res = req.GetResponse())
                {
                    if (((HttpWebResponse)res).StatusDescription == "OK")
                    {
                        TimeSpan ts = DateTime.Now.Subtract(dStart);
                        dElapsed = ts.TotalSeconds;
                    }
                    else
                    {
                        dElapsed = 9999;
                    }
                }

            }
            catch (Exception)
            {
                dElapsed = 9999;
            }

            return dElapsed;
        }

        public static bool IsVersionNewer(string v1, string v2)
        {
            // Returns true only when v1 is strictly greater than v2. Versions with different part
            // counts give false.
            string[] ver1 = v1.Split('.');
            string[] ver2 = v2.Split('.');
            Int64 iVer1 = 0;
            Int64 iVer2 = 0;

            if (ver1.Length != ver2.Length) return false;
            // Parts compare in turn: the first that differs decides.
            for (int i = 0; i < ver1.Length; i++)
            {
                // Parts are parsed as Int64, so "10" ranks above "9"; a non-numeric part throws
                // FormatException to the caller.
                iVer1 = Convert.ToInt64(ver1[i]);
                iVer2 = Convert.ToInt64(ver2[i]);
                if (iVer1 != iVer2)
                    break;
            }
            // For "1.2.10" against "1.2.9", the loop stops at 10 versus 9 and returns true. Equal
            // versions leave the last parts equal and return false.
            return iVer1 > iVer2;
        }

        /// <summary>
        /// Fixed en-US culture with user overrides turned off, so lowercasing in SplitFileCmd and
        /// the gzip check in AlririoHTTP behave the same on every machine.
        /// </summary>
        public static CultureInfo stCultureInfo_enUS = new CultureInfo("en-US", false);
    }
}
