/*
 * Uploads one stream to a Box folder. SortBatchCreator sends a preflight OPTIONS request, then
 * opens a multipart POST to the upload host and writes every part up to where the file bytes
 * begin. EnableBatchCreator later writes the closing delimiter, so both depend on the boundary
 * kept in a shared field. CompareBatchDescriptor records the returned file entry in the folder's
 * cached file list, and rate-limit replies (429) are retried after CalcConfiguration(attempt)
 * seconds.
 */
using System;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Threading;
using AirExplorer.Resolver;
using AirExplorer.Properties;
using AirExplorer.Lists;
using AirExplorer.Listeners;
using Renci.Consumers;

namespace AirExplorer.Items
{
    class ThreadWrapperItem : TagPredicate
    {

        /// <summary>
        /// Target folder: it supplies the parent id, the token-holding consumer via SetupMap and
        /// same-name lookup via InitMap, and its Files list is updated after upload.
        /// </summary>
        AccountTokenList _MapperRegistry;
        /// <summary>
        /// Multipart boundary, regenerated on each upload attempt and reused by EnableBatchCreator
        /// for the closing delimiter.
        /// </summary>
        private String m_GlobalRegistry;
        
        public ThreadWrapperItem(AccountTokenList reference, Stream pred, string dir, long row_asset2, DateTime cfg3, DateTime pol4) : base(pred, dir, row_asset2, cfg3, pol4, "") {
            _MapperRegistry = reference;
        }
               
        /// <summary>
        /// Preflight check that returns true on success and otherwise leaves by throwing, so it
        /// never returns false. One counter serves both retry kinds: a 409 or 404 refreshes the
        /// folder and retries while the counter is below 5, and a 429 sleeps and retries until the
        /// counter reaches 15. After three 429 waits, only two refresh retries remain.
        /// </summary>
        private bool OrderConfiguration() {
            int num = 0;
            while (true) {
                WebClient webClient = new WebClient();
                try {
                    string text = "https://api.box.com/2.0/files/content";
                    // If a same-named file exists, the check targets that file's content URL, that
                    // is, a new version of it.
                    MapperCode objectByPath = _MapperRegistry.InitMap(_CandidateCode);
                    if (objectByPath != null) {
                        text = "https://api.box.com/2.0/files/" + objectByPath.Id + "/content";
                    }
                    string value = AuthenticationInterpreterListener.CollectSetter(_CandidateCode);
                    // The name from CollectSetter is inserted without added quotes, so it has to
                    // be a JSON string literal already; the size is m_ClassCode.
                    string request_body = "{\"name\": " + value + ", \"parent\": {\"id\": \"" + _MapperRegistry.Id + "\"}, \"size\": " + m_ClassCode + "}";
                    webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    webClient.Headers.Add("Authorization", "Bearer " + (_MapperRegistry.SetupMap() as CustomerModelConsumer).AccessToken);
                    (_MapperRegistry.SetupMap() as CustomerModelConsumer).CreateConfiguration(webClient, text, "OPTIONS", request_body);
                    return true;
                }
                catch (Exception ex) {
                    if (!ex.Message.Contains("429"))
                    {
                        // Refreshing can change whether InitMap finds an existing file on the next
                        // pass.
                        if ((ex.Message.Contains("409") || ex.Message.Contains("404")) && num < 5) {
                            _MapperRegistry.Refresh();
                            ++num;
                            continue;
                        }
                        if (ex is WebException) {
                            throw CustomerModelConsumer.VerifyConfiguration(ex as WebException);
                        }
                        throw;
                    }
                    if (num >= 15) {
                        if (ex is WebException) {
                            throw CustomerModelConsumer.VerifyConfiguration(ex as WebException);
                        }
                        throw;
                    }
                    Thread.Sleep(CustomerModelConsumer.CalcConfiguration(num) * 1000);
                    ++num;
                }
                finally {
                    // Each pass creates its own WebClient and disposes of it here, whether the
                    // pass returns, retries or throws.
                    if (webClient != null) {
                        webClient.Dispose();
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns false when _ErrorCode or _DispatcherCode is set after the preflight. Otherwise
        /// it returns true once the request stream is open and the multipart header is written,
        /// leaving the file bytes and closing boundary to later calls.
        /// </summary>
        public override Boolean SortBatchCreator() {
            if (OrderConfiguration()) {
                if (!_ErrorCode && !_DispatcherCode) {
                    (_MapperRegistry.SetupMap() as CustomerModelConsumer).AwakeConfiguration();
                    // Streams other than FileStream are sent chunked; a FileStream gets an exact
                    // Content-Length computed below.
                    bool flag = false;
                    if (!(valueCode is FileStream)) {
                        flag = true;
                    }
                    bool flag2 = false;
                    // Attempt counter starting at 1, shared by 429 retries and the chunked
                    // fallback.
                    int num = 1;
                    while (!flag2) {
                        try {
                            m_FactoryCode = null;
                            utilsCode = null;
                            string text = "https://upload.box.com/api/2.0/files/content";
                            MapperCode objectByPath = _MapperRegistry.InitMap(_CandidateCode);
                            if (objectByPath != null) {
                                text = "https://upload.box.com/api/2.0/files/" + objectByPath.Id + "/content";
                            }
                            NameValueCollection nameValueCollection = new NameValueCollection();
                            string text2 = AuthenticationInterpreterListener.CollectSetter(_CandidateCode);
                            string text3 = "{\"name\":" + text2;
                            // A new file carries its parent folder and creation time; an existing
                            // file is addressed by id in the URL, so only its name and
                            // modification time are sent.
                            if (objectByPath == null) {
                                text3 = text3 + ", \"parent\":{\"id\":\"" + _MapperRegistry.Id + "\"}";
                                if (_WrapperCode != DateTime.MinValue) {
                                    // Sent as local time with a numeric offset; the invariant
                                    // culture keeps the separators fixed.
                                    text3 = text3 + ", \"content_created_at\": \"" + _WrapperCode.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                                }
                            }
                            if (m_DefinitionCode != DateTime.MinValue) {
                                text3 = text3 + ", \"content_modified_at\": \"" + m_DefinitionCode.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                            }
                            text3 += "}";
                            nameValueCollection.Add("attributes", text3);
                            // The boundary is 27 dashes plus the current tick count in hex, so
                            // each retry gets a fresh one.
                            m_GlobalRegistry = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                            byte[] array = System.Text.Encoding.ASCII.GetBytes("\r\n--" + m_GlobalRegistry + "\r\n");
                            m_FactoryCode = (HttpWebRequest)WebRequest.Create(text);
                            m_FactoryCode.SendChunked = flag;
                            m_FactoryCode.AllowWriteStreamBuffering = false;
                            m_FactoryCode.ServicePoint.Expect100Continue = true;
                            m_FactoryCode.ContentType = "multipart/form-data; boundary=" + m_GlobalRegistry;
                            m_FactoryCode.Headers.Add("Authorization", "Bearer " + (_MapperRegistry.SetupMap() as CustomerModelConsumer).AccessToken);
                            m_FactoryCode.Method = "POST";
                            m_FactoryCode.KeepAlive = true;
                            m_FactoryCode.ReadWriteTimeout = 260000;
                            m_FactoryCode.Timeout = 86400000;
                            // The header parts are built in memory first so that their exact byte
                            // count is known for Content-Length.
                            MemoryStream memoryStream = new MemoryStream();
                            string text4 = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                            foreach (string text5 in nameValueCollection.Keys)
                            {
                                memoryStream.Write(array, 0, array.Length);
                                string s = string.Format(text4, text5, nameValueCollection[text5]);
                                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
                                memoryStream.Write(bytes, 0, bytes.Length);
                            }
                            memoryStream.Write(array, 0, array.Length);
                            // Only the part header for the file is written here; the file bytes
                            // follow later on the same request stream.
                            string s2 = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n", "file", _CandidateCode, "application/octet-stream");
                            byte[] bytes2 = System.Text.Encoding.UTF8.GetBytes(s2);
                            memoryStream.Write(bytes2, 0, bytes2.Length);
                            byte[] array2 = new byte[memoryStream.Length];
                            memoryStream.Seek(0L, SeekOrigin.Begin);
                            memoryStream.Read(array2, 0, array2.Length);
                            memoryStream.Close();
                            if (!flag) {
                                // The length is the file size plus the header bytes plus the
                                // closing delimiter, which is the opening delimiter with two extra
                                // dashes. With a 42-character boundary the delimiter is 48 bytes
                                // and the closing one 50, hence array.Length + 2.
                                m_FactoryCode.ContentLength = m_ClassCode + (long)array2.Length + (long)array.Length + 2L;
                            }
                            utilsCode = m_FactoryCode.GetRequestStream();
                            utilsCode.Write(array2, 0, array2.Length);
                            AssetCallback();
                            flag2 = true;
                        }
                        catch (WebException ex) {
                            // Because the counter starts at 1, at most nine waits happen before
                            // the tenth 429 is thrown as the converted exception.
                            if (ex.Message.Contains("429"))
                            {
                                if (num >= 10) {
                                    throw CustomerModelConsumer.VerifyConfiguration(ex);
                                }
                                Thread.Sleep(CustomerModelConsumer.CalcConfiguration(num) * 1000);
                                num++;
                            }
                            else if (flag && m_ClassCode == 0L) {
                                if (num >= 3) {
                                    throw;
                                }
                                flag = false;
                                flag2 = false;
                                num++;
                            }
                            else {
                                throw CustomerModelConsumer.VerifyConfiguration(ex);
                            }
                        }
                    }
                    return true;
                }
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// Finishes the multipart body after the file bytes and relies on the stream and boundary
        /// set by a successful SortBatchCreator; if _DispatcherCode is set, it throws instead.
        /// </summary>
        protected override void EnableBatchCreator() {
            if (_DispatcherCode) {
                throw new Exception("Cancelled");
            }
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + m_GlobalRegistry + "--\r\n");
            utilsCode.Write(bytes, 0, bytes.Length);
            base.EnableBatchCreator();
        }
        
        protected override bool CompareBatchDescriptor(String res) {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = int.MaxValue;
            ArrayList entries = (ArrayList)serializer.Deserialize<Dictionary<string, object>>(res)["entries"];
            Dictionary<string, object> dictionary = (Dictionary<string, object>)CustomerModelConsumer.UpdateConfiguration(entries)[0];
            TokenRegistry init2 = new TokenRegistry(dictionary, _MapperRegistry);
            if (_MapperRegistry.Files != null) {
                // Under a lock on Files, a same-named entry is passed to InsertMap and then the
                // new entry to CloneMap, so other threads locking the list can't interleave with
                // these steps.
                lock (_MapperRegistry.Files)
                {
                    MapperCode file = _MapperRegistry.Files.Find((MapperCode entry) => entry.Name == init2.Name);
                    if (file != null) {
                        _MapperRegistry.InsertMap(file);
                    }
                    _MapperRegistry.CloneMap(init2);
                }
            }
            InitCallback(false);
            return true;
        }
        
        protected override void InitBatchDescriptor(string param, WebResponse counter) {
            // Any non-empty text that FindConfiguration extracts from the response body becomes
            // the exception message; the response object itself is not used.
            string text = CustomerModelConsumer.FindConfiguration(param);
            if (!string.IsNullOrEmpty(text)) {
                throw new Exception(text);
            }
        }
    }
}
