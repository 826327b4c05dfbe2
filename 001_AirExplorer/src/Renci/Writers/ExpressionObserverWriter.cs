using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using AirExplorer.Composer;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Annotations;
using Renci.Consumers;
using Renci.Instances;
using Renci.Writers;
using Renci.Schemes;
using Renci.Common;
using AirExplorer.Items;
using AirExplorer.Properties;

namespace Renci.Writers
{
    /// <summary>
    /// A file node built from an API dictionary, holding its encrypted key and attributes and the
    /// decrypted key once found.
    /// </summary>
    internal class ExpressionObserverWriter : MapperCode
    {
        private string collectionRecord;
        private string m_SchemaRecord;
        private string m_StrategyRecord;
        private string predicateRecord;
        private byte[] m_CodeRecord;

        internal string EncryptedKey
        {
            get
            {
                return collectionRecord;
            }
        }
        internal string InvokeIterator()
        {
            return m_StrategyRecord;
        }
        internal string EncryptedAttributes
        {
            get
            {
                return m_SchemaRecord;
            }
        }
        internal string FlushIterator()
        {
            return predicateRecord;
        }
        internal byte[] ListIterator()
        {
            return InvokeIterator().ChangeDic();
        }

        public ExpressionObserverWriter(Dictionary<string, object> info, AccountTokenList result) : base()
        {
            
            _ServiceCode = result;
            EnableMap(result.SetupMap());
            SetupIterator(info);
        }
        public ExpressionObserverWriter(Dictionary<string, object> spec, QueueRecord attr) : base()
        {
            

            _ServiceCode = null;
            EnableMap(attr);
            SetupIterator(spec);
        }

        public override void RateBatchCreator(PrototypeCode init)
        {
            base.RateBatchCreator(init);

            m_SchemaRecord = (init as ExpressionObserverWriter).EncryptedAttributes;
            m_StrategyRecord = (init as ExpressionObserverWriter).InvokeIterator();
            collectionRecord = (init as ExpressionObserverWriter).EncryptedKey;
            predicateRecord = (init as ExpressionObserverWriter).FlushIterator();
        }

        public override string OrderBatchCreator()
        {
            if (_ServiceCode == null && AwakeMap() != null)
            {
                _ServiceCode = new TemplateRecord(AwakeMap(), (QueueRecord)SetupMap());
            }

            // The path is the parent folder path plus the name, or the name alone with no parent.
            return _ServiceCode == null ? Name : _ServiceCode.OrderBatchCreator() + "/" + Name;
        }


        private DateTime? ResetIterator(string instance)
        {
            try
            {
                if (System.Text.RegularExpressions.Regex.Match(instance, @"""c"":\s*""([^""]+)""(}|,)").Success)
                {
                    return ((int)AttrRecord.InsertDic(System.Text.RegularExpressions.Regex.Match(instance, @"""c"":\s*""([^""]+)""(}|,)").Result("${1}"))).AddDic();
                }

            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Reads h, p, ts, k, a and optional s and fa; a missing required key or wrong type throws.
        /// </summary>
        private void SetupIterator(Dictionary<string, object> value)
        {
            

            Id = (string)value["h"];
            CalculateMap((string)value["p"]);

            int par = (int)value["ts"];
            RemoveMock(par.AddDic());
            CheckMock(par.AddDic());

            string b = (string)value["k"];
            // Only the first "owner:key" pair is used when k holds several joined with "/".
            if (b.Contains("/"))
            {
                b = b.Substring(0, b.IndexOf("/"));
            }
            // The key part is cut using the colon index in the full string, which matches the
            // shortened one since the first pair comes first.
            collectionRecord = b.Substring(((string)value["k"]).IndexOf(':') + 1);
            string facolderid = b.Substring(0, b.IndexOf(':'));

            string datao = (string)value["u"];
            byte[] rcv = ((QueueRecord)SetupMap()).PrepareDic();
            byte[] cand = null;

            bool masterfound = false;
            // A prefix that differs from the owner u names a shared folder, whose key is looked up
            // to use as a second try.
            if (facolderid.Length > 0 && facolderid != datao)
            {
                string masterkeyB64String;
                if (((QueueRecord)SetupMap()).RestartDic().TryGetValue(facolderid, out masterkeyB64String))
                {
                    masterfound = true;
                }
                if (masterfound)
                {
                    cand = ProducerObserverSchema.AwakeDic(masterkeyB64String, rcv);
                }

            }

            m_SchemaRecord = (string)value["a"];

            bool newkey = false;
            try
            {
                var hmn = Convert.ToBase64String(ProducerObserverSchema.AwakeDic(collectionRecord, rcv));
                var decrA = ProducerObserverSchema.VisitDic(m_SchemaRecord, hmn);


                // The decrypted attributes count as valid only if they hold an "n" name field;
                // otherwise the shared folder key is tried.
                if (System.Text.RegularExpressions.Regex.Match(decrA, @"""n"":\s*""([^""]+)""(}|,)").Success)
                {
                    Name = System.Text.RegularExpressions.Regex.Match(decrA, @"""n"":\s*""([^""]+)""(}|,)").Result("${1}");
                    m_StrategyRecord = hmn;
                }
                else
                    newkey = true;


                DateTime? inserted = ResetIterator(decrA);
                if (inserted.HasValue)
                    CheckMock(inserted.Value);
            }
            catch
            {
                newkey = true;
            }

            if (newkey)
            {
                if (cand != null)
                {
                    string hmn = Convert.ToBase64String(ProducerObserverSchema.AwakeDic(collectionRecord, cand));
                    var decrA = ProducerObserverSchema.VisitDic(m_SchemaRecord, hmn);
                    Name = System.Text.RegularExpressions.Regex.Match(decrA, @"""n"":\s*""([^""]+)""(}|,)").Result("${1}");

                    DateTime? inserted = ResetIterator(decrA);
                    if (inserted.HasValue)
                        CheckMock(inserted.Value);

                    m_StrategyRecord = hmn;
                }
                else
                {
                    // Neither the account key nor a shared folder key could decrypt the
                    // attributes.
                    throw new Exception("No masterkey");
                }
            }

            if (value.ContainsKey("s"))
                Size = long.Parse(value["s"].ToString());

            if (value.ContainsKey("fa"))
                predicateRecord = value["fa"] as string;
        }

        /// <summary>
        /// Only nodes with a parent can be renamed; the name is put in raw, so quotes in it would
        /// break the JSON.
        /// </summary>
        public override ServerModelConsumer Rename(string newName)
        {
            if (_ServiceCode == null)
            {
                return false;
            }
            try
            {
                string newAttr = @"MEGA{""n"": """ + newName + @"""}";
                byte[] key = ProducerObserverSchema.AwakeDic(collectionRecord, ((QueueRecord)SetupMap()).PrepareDic());
                byte[] endKey = ProducerObserverSchema.CalculateDic(newAttr, key);

                string byid = @"[{""a"":""a"",""n"":""" + Id + @""", ""attr"":""" + endKey.OrderDic() + @""", ""key"":""" + collectionRecord + @""" }]";
                string answ = ((QueueRecord)SetupMap()).CancelIterator(byid, 30);


                if (!answ.StartsWith("-") && !answ.StartsWith("[-"))
                {
                    Name = newName;
                    return true;
                }
                else
                {
                    return new SerializerWrapperItem(answ);
                }
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override bool ValidateBatchCreator(DateTime item, DateTime ord)
        {
            return false;
        }

        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            // With the setting on (default True) and the node not already in the trash folder,
            // delete becomes a move there.
            bool f = bool.Parse(SetupMap().RevertMap().FillServer("Mega.DeleteToThrash", "True"));
            AccountTokenList d = (_ServiceCode as TemplateRecord).TestIterator();
            if (f && d != ((QueueRecord)SetupMap()).InstantiateDic())
            {
                return GetBatchCreator(((QueueRecord)SetupMap()).InstantiateDic());
            }



            try
            {
                string byid = @"[{""a"":""d"",""n"":""" + Id + @"""}]";

                // Only a reply starting with "-" is taken as failure here.
                if (((QueueRecord)SetupMap()).CancelIterator(byid, 30).StartsWith("-"))
                    return false;

                if (_ServiceCode != null && _ServiceCode.Files != null)
                {
                    _ServiceCode.Files.Remove(this);
                }

                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }


        }



        public override ServerModelConsumer GetBatchCreator(AccountTokenList res)
        {
            if (_ServiceCode == null)
            {
                return false;
            }

            // Moving into the current parent is refused.
            if (res == PostMap())
                return false;

            try
            {
                string byid = @"[{""a"":""m"",""n"":""" + Id + @""",""t"":""" + res.Id + @"""}]";
                if (((QueueRecord)SetupMap()).CancelIterator(byid, 30).StartsWith("-"))
                    return false;

                // The local lists are kept in step only after the server accepted the move.
                if (_ServiceCode != null && _ServiceCode.Files != null)
                {
                    _ServiceCode.Files.Remove(this);
                }
                _ServiceCode = res;
                if (res.Files != null)
                {
                    res.Files.Add(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ServerModelConsumer Copy(AccountTokenList destination)
        {
            try
            {
                // Copy sends the existing encrypted attributes and key unchanged, so the copy
                // keeps the same name and file key.
                string byelement = @"[{""h"":""" + Id + @""",""t"":0,""a"":""" + m_SchemaRecord + @""",""k"":"":" + collectionRecord + @"""}]";
                string byid = @"[{""a"":""p"",""t"":""" + destination.Id + @""",""n"":" + byelement + @"}]";
                string answ = ((QueueRecord)SetupMap()).CancelIterator(byid, 30);
                if (!answ.StartsWith("-") && !answ.StartsWith("[-"))
                {
                    destination.Refresh();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override StatusPredicate WriteBatchCreator(ref string last)
        {
            return new ParserValueAnnotation(this);
        }

        /// <summary>
        /// Fetches the type-0 thumbnail named in the "fa" string once and caches it; any failure
        /// gives null.
        /// </summary>
        public override byte[] SelectBatchCreator()
        {



            try
            {
                if (m_CodeRecord != null)
                {
                    return m_CodeRecord;
                }


                if (!string.IsNullOrEmpty(predicateRecord))
                {
                    // Each "/"-separated entry looks like "id:type*handle".
                    System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"(?<id>\d+):(?<type>\d+)\*(?<handle>[a-zA-Z0-9-_]+)");
                    System.Text.RegularExpressions.Match m;

                    var faces = predicateRecord.Split('/');
                    foreach (var z in faces)
                    {
                        m = r.Match(z);
                        if (m.Success && m.Groups["type"].Value == "0")
                        {
                            string fah = m.Groups["handle"].Value;
                            string byid = @"[{""a"":""ufa"",""r"":1,""fah"":""" + fah + @"""}]";
                            string answ = ((QueueRecord)SetupMap()).CancelIterator(byid, 30);

                            if (answ.StartsWith("-") || answ.StartsWith("[-"))
                                return null;

                            Dictionary<string, object> ret = ((Object[])new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = int.MaxValue }.DeserializeObject(answ))[0] as Dictionary<string, object>;

                            if (ret != null && ret.ContainsKey("p"))
                            {
                                string loaderUrl = ret["p"] as string;
                                using (System.Net.WebClient w = new System.Net.WebClient())
                                {
                                    // The request body is the handle bytes; the reply is checked
                                    // and decrypted by EnableIterator.
                                    byte[] orig = w.UploadData(loaderUrl + "/" + 0, fah.ChangeDic());
                                    return m_CodeRecord = EnableIterator(orig, fah.ChangeDic());
                                }
                            }
                        }
                    }
                    return null;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reply layout: 8-byte handle, 4-byte length, then that many data bytes; a wrong handle or
        /// length gives null.
        /// </summary>
        private byte[] EnableIterator(byte[] value, byte[] map)
        {
            using (MemoryStream ms = new MemoryStream(value))
            {
                ms.Position = 0;
                byte[] data = ms.ToArray();

                if (!data.EnableDic(8, 0).SequenceEqual(map))
                {
                    return null;
                }
                // The length field must equal the bytes after the 12-byte header.
                if ((uint)BitConverter.ToUInt32(data.EnableDic(4, 8), 0) != (data.Length - 12))
                {
                    return null;
                }

                data = data.EnableDic(data.Length - 12, 12);

                byte[] aesKey;
                byte[] macKey;
                byte[] iv;
                ProducerObserverSchema.SetupDic(m_StrategyRecord.ChangeDic(), out aesKey, out macKey, out iv);

                return ProducerObserverSchema.PopDic(data, iv);
            }

        }




        /// <summary>
        /// Encrypts and uploads a thumbnail, attaches it to the node as type 0, and stores the
        /// reply as the fa value; null on any API error.
        /// </summary>
        public string OrderIterator(byte[] spec)
        {
            byte[] aesKey;
            byte[] macKey;
            byte[] iv;
            ProducerObserverSchema.SetupDic(m_StrategyRecord.ChangeDic(), out aesKey, out macKey, out iv);

            byte[] crypted = ProducerObserverSchema.FindDic(spec, iv);

            string byid = @"[{""a"":""ufa"",""s"":" + crypted.Length + @"}]";
            string answ = ((QueueRecord)SetupMap()).CancelIterator(byid, 30);

            if (answ.StartsWith("-") || answ.StartsWith("[-"))
                return null;

            string loaderUrl = System.Text.RegularExpressions.Regex.Match(answ, "\"p\"\\s*?:\\s*?\"(https?.*?)\"").Result("${1}");

            using (System.Net.WebClient w = new System.Net.WebClient())
            {
                var fau = System.Convert.ToBase64String(w.UploadData(loaderUrl + "/" + 0, "POST", crypted));

                var json = @"[{""a"":""pfa"", ""n"":""" + Id + @""", ""fa"":""0*" + fau + @"""}]";
                answ = ((QueueRecord)SetupMap()).CancelIterator(json, 30);

                if (answ.StartsWith("-") || answ.StartsWith("[-"))
                    return null;

                predicateRecord = answ;
                return answ;

            }
        }

        public override void FindBatchCreator()
        {
            try
            {
                AuthenticationInterpreterListener.InstantiateProducer("http://mega.nz/");
            }
            catch
            {
            }
        }

        public override string VisitBatchCreator()
        {
            return AuthenticationInterpreterListener.PrepareProducer(this);
        }

        public override string CancelBatchCreator()
        {
            try
            {
                string byid = @"[{""a"":""l"",""n"":""" + Id + @"""}]";
                string answ = ((QueueRecord)SetupMap()).CancelIterator(byid, 30);
                if (!answ.StartsWith("-") && !answ.StartsWith("[-"))
                {
                    answ = answ.Replace("[\"", "").Replace("\"]", "");
                    // The key is turned into URL-safe base64 without padding to make the link
                    // fragment.
                    return "https://mega.nz/file/" + answ + "#" + m_StrategyRecord.Replace("=", "").Replace("+", "-").Replace("/", "_");
                }
                else
                    return "";
            }
            catch
            {
                return "";
            }
        }



    }



}
