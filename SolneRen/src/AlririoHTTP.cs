/*
 * Fetches a per-model update description XML from an update server and posts data back, both over
 * HttpWebRequest with a set of custom headers. Each public entry point first loads Config for the
 * brand. It then builds the request URL, a hashed "Alririo" header value and a randomized
 * User-Agent. The GET path hands these to GetPlatformInfo_V2, while PostData sends its request
 * itself. The server's answer is steered by the ALURC response header, which means a body to
 * decode, a pointer to a locally cached file, or an error code. Both request paths share the
 * static HttpWResponse field and clear it before returning, so only one request can be in progress
 * at a time.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using Microsoft.Win32;

namespace SolneRen
{
    public static class AlririoHTTP
    {
        /// <summary>
        /// Shared by every method here; each entry point reloads it for ALRIRIO before reading its
        /// fields, so values reflect the latest load.
        /// </summary>
        static Config oConfig = new Config();
        /// <summary>
        /// Chunk size in bytes for every stream read in this class.
        /// </summary>
        private const int buffer_size = 100;
        public const string szClientVersion = "1";
        /// <summary>
        /// Holds the response of the request in progress and is null between calls. A non-null
        /// value at the start of a request is treated as a leftover, and that request is closed out
        /// as a failure.
        /// </summary>
        private static HttpWebResponse HttpWResponse;
        /// <summary>
        /// Opened read-only once, when the class is first used. When the key and its UAT value
        /// exist, URLs point at the second server host instead of the first.
        /// </summary>
        static RegistryKey AHKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Alririo\\SolneRen", false);
        static string UAT_VALUE = "UAT";

        public static string GetGDUrl()
        {
            oConfig.LoadConfig(BrandName.ALRIRIO);
            return oConfig.sAlririoDownloadServer;
        }
        /// <summary>
        /// Returns the SHA1 of a fixed input as 40 uppercase hex characters (20 bytes, two
        /// characters each), so the value is the same on every call; it fills the hash slot of the
        /// Alririo header.
        /// </summary>
        private static string BuildServerHash()
        {
            string resultHashStr = "";
            byte[] hash = Common.GetStringSHA1HashCode("");
            
            foreach (byte b in hash)
            {
                resultHashStr += string.Format("{0:X2}", b);
            }

            return resultHashStr;
        }

        /// <summary>
        /// Forms the server XML location from the loaded configuration: a directory of culture and
        /// trimmed model under ServerInfo on one of two hosts, and a file named
        /// model_OScode_culture.xml. With model "X15 ", OS code C and culture L, the file name is
        /// X15_C_L.xml.
        /// </summary>
        private static string BuildUrl()
        {
            oConfig.LoadConfig(BrandName.ALRIRIO);
            string sDir;

            // The UAT value is read on every call, though the key itself was opened only once.
            if (AHKey == null || AHKey.GetValue(UAT_VALUE) == null)
                sDir = Path.Combine("http://ws.updates.example/ServerInfo", string.Format("{0}/{1}", oConfig.sCulture_T, oConfig.sSystemModel.Trim()));
            else
                sDir = Path.Combine("http://203.0.113.10/ServerInfo", string.Format("{0}/{1}", oConfig.sCulture_T, oConfig.sSystemModel.Trim()));

            return string.Format("{0}/{1}_{2}_{3}.xml", sDir, oConfig.sSystemModel.Trim(), oConfig.GetOSCode(), oConfig.sCulture_T);
        }

        /// <summary>
        /// Same layout as BuildUrl, but with caller-supplied model, OS SKU and language; the model
        /// is used as given, without trimming.
        /// </summary>
        private static string BuildUrlByMSN(string _modelName, string _osSKU, string _lang)
        {
            oConfig.LoadConfig(BrandName.ALRIRIO);
            string sDir;

            if (AHKey == null || AHKey.GetValue(UAT_VALUE) == null)
                sDir = Path.Combine("http://ws.updates.example/ServerInfo", string.Format("{0}/{1}", _lang, _modelName));
            else
                sDir = Path.Combine("http://203.0.113.10/ServerInfo", string.Format("{0}/{1}", _lang, _modelName));

            return string.Format("{0}/{1}_{2}_{3}.xml", sDir, _modelName, _osSKU, _lang);
        }

        private static string BuildAlririoStr(string _szSN)
        {
            return BuildStr_Alririo_V2(BuildServerHash(), _szSN);
        }

        /// <summary>
        /// Builds the User-Agent token. It holds the version with an "ALU_" prefix (added only if
        /// missing), the literal "_1", eight random hex characters, and ten hex characters from the
        /// first five SHA1 bytes. For "99.99.9999" and seed 0A1B2C3D the token starts
        /// "ALU_99.99.9999_10A1B2C3D", followed by the ten hash characters.
        /// </summary>
        private static string BuildStr_UserAgent_V2(string _szCurrentVersion)
        {
            if (!_szCurrentVersion.StartsWith("ALU"))
                _szCurrentVersion = "ALU" + "_" + _szCurrentVersion;
            //Generate a random 4 bytes (8 chars) string as seed.
            Random r = new Random();
            // Next(0xFFFF) yields 0 to 65534, so X4 always gives exactly four hex digits.
            string part1 = String.Format("{0:X4}", r.Next(0xFFFF));
            string part2 = String.Format("{0:X4}", r.Next(0xFFFF));
            string firstRand = part1 + part2;

            // The hash covers the same prefix the result carries plus "*ALU", which is hashed but
            // not sent.
            byte[] hash = Common.GetStringSHA1HashCode(_szCurrentVersion + "_1" + firstRand + "*ALU");
            //Only take the first 5 bytes of SHA1 result.
            string second = String.Empty;
            for (int i = 0; i < 5; i++)
            {
                second += String.Format("{0:X2}", hash[i]);
            }
            return _szCurrentVersion + "_1" + firstRand + second;
        }

        /// <summary>
        /// Builds the Alririo header value: "1", the given hash text, seven random hex characters,
        /// then ten hex characters from the first five SHA1 bytes over "1" + hash + random + serial
        /// number + "1". The serial number is hashed but not included. With the 40-character server
        /// hash the result is 1 + 40 + 7 + 10 = 58 characters.
        /// </summary>
        private static string BuildStr_Alririo_V2
            (
            string _szXmlFileHash,
            string _szSN
            )
        {
            Random r = new Random();
            string part1 = String.Format("{0:X4}", r.Next(0xFFFF));
            string part2 = String.Format("{0:X4}", r.Next(0xFFFF));
            string firstRand = part1 + part2;
            // Drops the first of the eight random digits, leaving seven.
            firstRand = firstRand.Substring(1);
            //Only take the first 5 bytes of SHA1 result.
            byte[] hash = Common.GetStringSHA1HashCode("1" + _szXmlFileHash + firstRand + _szSN + "1");
            string second = String.Empty;
            for (int i = 0; i < 5; i++)
            {
                second += String.Format("{0:X2}", hash[i]);
            }

            return "1" + _szXmlFileHash + firstRand + second;
        }

        /// <summary>
        /// Argument order matters here. C# evaluates arguments left to right, so BuildUrl loads the
        /// configuration before oConfig.sSerialNo is read by the next two arguments.
        /// </summary>
        public static string GetXmlData(out string _szErrorMsg)
        {
            return GetUpdateXml(BuildUrl(), BuildAlririoStr(oConfig.sSerialNo), oConfig.sSerialNo, out _szErrorMsg);
        }

        public static string GetXmlDataByModelSkuLang(string _modelName, string _osSKU, string _lang, out string _errorMsg)
        {
            // BuildUrlByMSN runs first and loads the configuration, so the serial number read
            // afterwards is current.
            return GetUpdateXml(BuildUrlByMSN(_modelName, _osSKU, _lang), BuildAlririoStr(oConfig.sSerialNo), oConfig.sSerialNo, out _errorMsg);
        }

        /// <summary>
        /// Supplies the fixed client version, request type "1", and the path of the locally cached
        /// server-info file used when the server answers ALURC 1. The redirect sequence from
        /// GetPlatformInfo_V2 is dropped here.
        /// </summary>
        private static string GetUpdateXml(string _szUrl, string _szAlririo, string _szSN, out string _szErrorMsg)
        {
            string szReSeq;
            string szUserAgentStr = BuildStr_UserAgent_V2("99.99.9999");
            string szReqType = "1";
            string szLocalXmlInfoPath = oConfig.sServerInfo;
            return GetPlatformInfo_V2(_szUrl, szUserAgentStr, _szAlririo, _szSN, szReqType, szLocalXmlInfoPath, out _szErrorMsg, out szReSeq);
        }

        /// <summary>
        /// Posts raw bytes to the given URL with the same custom headers as the GET path. Returns
        /// -1 with a message when a leftover response is found or the request throws. Otherwise it
        /// returns 0, and the message is "0" for status 200 with ALURC "0", "506" for status 200
        /// with no ALURC, and empty in every other case.
        /// </summary>
        public static int PostData(string _szUrl, byte[] _data, out string _szErrMsg)
        {
            oConfig.LoadConfig(BrandName.ALRIRIO);
            string szUserAgentStr = BuildStr_UserAgent_V2("99.99.9999");
            string szAlririoStr = BuildAlririoStr(oConfig.sSerialNo);
            string szSn = oConfig.sSerialNo;

            // An invalid URL throws UriFormatException to the caller, before any of the error
            // handling below.
            Uri uri = new Uri(_szUrl);
            HttpWebRequest HttpWRequest = (HttpWebRequest)WebRequest.Create(uri);

            _szErrMsg = string.Empty;

            //Begin to send POST request.
            HttpWRequest.UserAgent = szUserAgentStr;
            // Alririo carries the hashed value, SN the serial number as plain text, and RT the
            // request type.
            HttpWRequest.Headers.Set("Alririo", szAlririoStr);
            HttpWRequest.Headers.Set("SN", szSn);
            HttpWRequest.Headers.Set("RT", "1");
            HttpWRequest.KeepAlive = true;
            HttpWRequest.Headers.Set("Pragma", "no-cache");
            // Milliseconds; applies to both GetRequestStream and GetResponse.
            HttpWRequest.Timeout = 30000;
            HttpWRequest.Method = "POST";
            //End POST request

            //Check if new connection is needed.
            if (null != HttpWResponse)
            {
                HttpWResponse.Close();
                HttpWResponse = null;
                _szErrMsg = "Fail to connect to server.";
                return (-1);
            }

            try
            {
                // The body must be written and its stream closed before GetResponse is called.
                using (Stream sw = HttpWRequest.GetRequestStream())
                    sw.Write(_data, 0, _data.Length);

                // HttpWebRequest raises WebException for 4xx and 5xx status codes, so code past
                // the catch blocks only sees other codes.
                HttpWResponse = (HttpWebResponse)HttpWRequest.GetResponse();
            }
            catch (ProtocolViolationException ex)
            {
                //For .NET assembly, http result code 200-299 are valid. Redirect should be taken by application itself.
                if (HttpWResponse != null)
                    HttpWResponse.Close();

                _szErrMsg = ex.Message + "\r\n";
                return (-1);
            }
            catch (System.NotSupportedException ex)
            {
                if (HttpWResponse != null)
                    HttpWResponse.Close();

                _szErrMsg = ex.Message + "\r\n";
                return (-1);
            }
            catch (WebException ex)
            {
                if (HttpWResponse != null)
                    HttpWResponse.Close();

                _szErrMsg = ex.Message + "\r\n";
                _szErrMsg += "Status = " + ex.Status;

                return (-1);
            }

            // Only 200 is inspected; any other code that gets here leaves the message empty and
            // still returns 0.
            if (HttpWResponse.StatusCode == HttpStatusCode.OK)
            {
                string alurc = HttpWResponse.Headers.Get("ALURC");
                if (alurc != null)
                {
                    if (alurc == "0")
                        _szErrMsg = "0";
                }
                else
                {
                    _szErrMsg = "506";
                }
            }

            //Close HttpWebresponse
            if (null != HttpWResponse)
            {
                HttpWResponse.Close();
                HttpWResponse = null;
            }
            return 0;
        }

        /// <summary>
        /// Performs the GET and interprets ALURC on a 200 response. "0" or "2" returns the body,
        /// gunzipped when needed and with any UTF-8 byte order mark dropped on that path. "1"
        /// returns the local cache file's contents, and any other value becomes the error message,
        /// with RSEQ copied when it contains "302". Connection failures give an empty result and a
        /// message starting "503 ".
        /// </summary>
        private static string GetPlatformInfo_V2
            (
            string _szUrl, string _szUserAgent, string _szAlririo, string _szSN, string _szReqType,
            string _szLocalXmlInfoPath, out string _szErrMsg, out string _szReSeq
            )
        {
            Uri uri = new Uri(_szUrl);
            HttpWebRequest HttpWRequest = (HttpWebRequest)WebRequest.Create(uri);

            string xmlRes = String.Empty;
            _szErrMsg = String.Empty;
            _szReSeq = String.Empty;

            //Begin to send GET request.

            HttpWRequest.UserAgent = _szUserAgent;
            HttpWRequest.Headers.Set("Alririo", _szAlririo);
            HttpWRequest.Headers.Set("SN", _szSN);
            HttpWRequest.Headers.Set("RT", _szReqType);
            HttpWRequest.KeepAlive = true;
            HttpWRequest.Headers.Set("Pragma", "no-cache");
            HttpWRequest.Timeout = 30000;
            HttpWRequest.Method = "GET";
            //End GET request

            //Check if new connection is needed.
            if (null != HttpWResponse)
            {
                HttpWResponse.Close();
                HttpWResponse = null;
                _szErrMsg = "503 Fail to connect to server.";
                return xmlRes;
            }

            try
            {
                HttpWResponse = (HttpWebResponse)HttpWRequest.GetResponse();
            }
            catch (ProtocolViolationException ex)
            {
                //For .NET assembly, http result code 200-299 are valid. Redirect should be taken by application itself.
                if (HttpWResponse != null)
                    HttpWResponse.Close();
                _szErrMsg = "503 " + ex.Message + "\r\n";
                return xmlRes;
            }
            catch (System.NotSupportedException ex)
            {
                if (HttpWResponse != null)
                    HttpWResponse.Close();
                _szErrMsg = "503 " + ex.Message + "\r\n";
                return xmlRes;
            }
            catch (WebException ex)
            {
                if (HttpWResponse != null)
                    HttpWResponse.Close();
                _szErrMsg = ex.Message + "\r\n";
                _szErrMsg = "503 " + _szErrMsg + "Status = " + ex.Status;

                return xmlRes;
            }

            // A non-200 code, or a missing ALURC header, returns an empty result with an empty
            // message.
            if (HttpWResponse.StatusCode == HttpStatusCode.OK)
            {
                string alurc = HttpWResponse.Headers.Get("ALURC");
                if (alurc != null)
                {
                    if (alurc == "0" || alurc == "2")
                    {
                        // ContentLength is -1 when the server sends no length, which falls through
                        // to reading the stream; only an explicit zero returns early.
                        if (0 == HttpWResponse.ContentLength)
                        {
                            HttpWResponse.Close();
                            HttpWResponse = null;
                            return xmlRes;
                        }

                        Encoding encoding = Encoding.UTF8;
                        Stream stream = HttpWResponse.GetResponseStream();
                        byte[] buffer = ReadStreamToEnd(stream); //buffer = all data received from server

                        // Lowercased with the fixed en-US culture, so the comparison does not
                        // depend on the user's locale.
                        if (HttpWResponse.ContentEncoding.ToLower(Common.stCultureInfo_enUS) == "gzip")
                        {
                            try
                            {
                                MemoryStream ms = new MemoryStream(buffer);
                                System.IO.Compression.GZipStream gzipStream = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress);
                                byte[] unZipBuffer = ReadStreamToEnd(gzipStream);
                                gzipStream.Close();
                                // Only the first two byte-order-mark bytes are checked; when they
                                // match, three bytes are skipped.
                                if (unZipBuffer.Length >= 3 && unZipBuffer[0] == 0xef && unZipBuffer[1] == 0xbb)
                                {
                                    //UTF8_BOM
                                    int strUTF8Size = unZipBuffer.Length - 3;
                                    xmlRes = encoding.GetString(unZipBuffer, 3, strUTF8Size);
                                }
                                else
                                    xmlRes = encoding.GetString(unZipBuffer);
                            }
                            catch (Exception ex)
                            {
                                _szErrMsg = ex.Message + "\r\n";
                                HttpWResponse.Close();
                                HttpWResponse = null;
                                return xmlRes;
                            }
                        }
                        else
                        {
                            // Uncompressed bodies are decoded whole; a leading byte order mark is
                            // not removed on this path.
                            xmlRes = encoding.GetString(buffer);
                        }

                    }
                    else if (alurc == "1")
                    {
                        // The path comes from oConfig.sServerInfo via GetUpdateXml; a missing file
                        // gives an empty result with no error message.
                        string path = _szLocalXmlInfoPath;
                        string record = string.Empty;
                        if (!File.Exists(path))
                        {
                            xmlRes = string.Empty;
                            HttpWResponse.Close();
                            HttpWResponse = null;
                            return xmlRes;
                        }
                        FileStream fs = null;
                        StreamReader sr = null;
                        try
                        {
                            fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                            sr = new StreamReader(fs);
                            record = sr.ReadToEnd();
                        }
                        catch { record = string.Empty; }
                        finally
                        {
                            xmlRes = record;

                            if (sr != null)
                                sr.Close();
                            if (fs != null)
                                fs.Close();
                        }
                    }
                    else  //ALURC!=0, ALURC!=1, ALURC!=2
                    {
                        // Any other ALURC value becomes the error message verbatim.
                        _szErrMsg = alurc;
                        // _szReSeq is filled only for codes containing "302", taken from the RSEQ
                        // response header.
                        if (_szErrMsg.Contains("302"))
                            _szReSeq = HttpWResponse.Headers["RSEQ"].ToString();
                    }
                }

            }

            //Close HttpWebresponse
            if (null != HttpWResponse)
            {
                HttpWResponse.Close();
                HttpWResponse = null;
            }

            // Strips NUL characters from both ends, so padding in a body does not reach the
            // caller's XML text.
            return xmlRes.Trim(new Char[] { (char)0 });
        }

        /// <summary>
        /// Fills buffer from the stream in reads of at most buffer_size bytes, until the buffer is
        /// full or the stream ends. It returns the bytes read, which always equals the final
        /// offset. A 250-byte buffer over a longer stream takes reads of 100, 100 and 50.
        /// </summary>
        private static int ReadAllBytesFromStream(Stream stream, byte[] buffer)
        {
            int offset = 0, total = 0;
            //Read data from server.
            while (offset < buffer.Length)
            {
                int readed = stream.Read(buffer, offset, Math.Min(buffer_size, buffer.Length - offset));
                if (readed == 0)
                    break;
                offset += readed;
                total += readed;
            }
            return total;
        }

        /// <summary>
        /// Copies the stream into memory 100 bytes at a time until Read returns 0, so the length
        /// need not be known up front; used for both raw and gzip-decoded bodies.
        /// </summary>
        private static byte[] ReadStreamToEnd(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] chunk = new byte[buffer_size];
                int readed;
                while ((readed = stream.Read(chunk, 0, chunk.Length)) > 0)
                    ms.Write(chunk, 0, readed);
                return ms.ToArray();
            }
        }
    }
}
