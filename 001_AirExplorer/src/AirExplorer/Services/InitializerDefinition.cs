using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Net;
using System.Web.Script.Serialization;
using AirExplorer.Annotations;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using Renci.Consumers;
using Renci.Instances;
using Renci.Schemes;

namespace AirExplorer.Services
{
    /// <summary>
    /// A file entry built from the service's metadata dictionary; the dictionary is kept so hashes
    /// fetched later can be cached in it.
    /// </summary>
    internal class InitializerDefinition : MapperCode
    {

        protected Dictionary<string, object> m_SetterDefinition;
        private byte[] producerDefinition;

        internal Dictionary<string, object> VerifyMapper()
        {
            return m_SetterDefinition;
        }

        /// <summary>
        /// Parent folder is known here, so the path can be built without a lookup.
        /// </summary>
        public InitializerDefinition(Dictionary<string, object> def, AccountTokenList selection): base()
        {
            _ServiceCode = selection;
            EnableMap(selection.SetupMap());
            ExcludeBatchCreator(def);
        }

        /// <summary>
        /// No parent object yet; OrderBatchCreator builds one lazily from the parent id when the
        /// path is first needed.
        /// </summary>
        public InitializerDefinition(Dictionary<string, object> def, ResolverDefinition cust) : base()
        {
            _ServiceCode = null;
            EnableMap(cust);
            ExcludeBatchCreator(def);
        }

        /// <summary>
        /// The metadata dictionary is shared with the source entry, not copied, so later hash
        /// caching affects both.
        /// </summary>
        public override void RateBatchCreator(PrototypeCode def)
        {
            base.RateBatchCreator(def);

            m_SetterDefinition = ((InitializerDefinition)def).VerifyMapper();
        }

        public override string OrderBatchCreator()
        {
            // Building the parent from its id issues a folder listing request, once per entry on
            // first path lookup.
            if (_ServiceCode == null && AwakeMap() != null)
            {
                _ServiceCode = new StructModelConsumer(AwakeMap(), (ResolverDefinition)SetupMap());
            }

            if (_ServiceCode != null)
            {
                return _ServiceCode.OrderBatchCreator() + "/" + Name;
            }
            else
            {
                return Name;
            }
        }

        public override Dictionary<string, object> InsertBatchDescriptor()
        {
            return m_SetterDefinition;
        }

        /// <summary>
        /// Requires "name" and "fileid"; a missing key throws KeyNotFoundException, which callers
        /// turn into an error result.
        /// </summary>
        protected virtual void ExcludeBatchCreator(Dictionary<string, object> asset)
        {
            m_SetterDefinition = asset;

            Name = (string)asset["name"];
            Id = Convert.ToString(asset["fileid"]);

            // A null or absent parent id marks an entry with no parent.
            if (asset.ContainsKey("parentfolderid") && asset["parentfolderid"] != null)
            {
                CalculateMap(Convert.ToString(asset["parentfolderid"]));
            }
            else
            {
                CalculateMap(null);
            }

            // Dates are set only when both are present; a failed parse leaves DateTime.MinValue.
            if (asset.ContainsKey("created") && asset.ContainsKey("modified"))
            {
                DateTime time;
                DateTime.TryParse((string)asset["created"], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
                RemoveMock(time);

                DateTime.TryParse((string)asset["modified"], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
                CheckMock(time);
            }

            if (asset.ContainsKey("size"))
            {
                Size = long.Parse(asset["size"].ToString());
            }
        }

        public override ServerModelConsumer Rename(string newName)
        {
            // Without a parent the entry is treated as the root and cannot be renamed.
            if (_ServiceCode == null)
                return false;

            try
            {
                // The new name is URL-encoded so characters such as '&' or '=' cannot break the
                // query string.
                String value = String.Format("fileid={0}&toname={1}", Id, HttpUtility.UrlEncode(newName));
                string result = ((Renci.Instances.ResolverDefinition)SetupMap()).AwakeMapper("renamefile", value);
                var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var response = serializer.Deserialize<Dictionary<string, object>>(result);
                var metadata = (Dictionary<string, object>)response["metadata"];
                // The entry is refreshed from the returned metadata rather than only changing
                // Name, keeping id, dates and size in step with the server.
                ExcludeBatchCreator(metadata);
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override bool ValidateBatchCreator(DateTime item, DateTime cfg)
        {
            return false;
        }


        public override ServerModelConsumer Delete()
        {
            if (_ServiceCode == null)
                return false;

            using (WebClient wc = new WebClient())
            {
                try
                {
                    String value = String.Format("fileid={0}", Id);
                    // Success is detected by a text match on the raw JSON, so it depends on the
                    // exact spacing "result": 0 in the response.
                    if (!((ResolverDefinition)SetupMap()).AwakeMapper("deletefile", value).Contains("result\": 0"))
                    {
                        return false;
                    }
                    if (_ServiceCode != null && _ServiceCode.Files != null)
                    {
                        // Removed from the parent's cached list only after the server confirmed
                        // the delete.
                        _ServiceCode.Files.Remove(this);
                    }

                    ((ResolverDefinition)SetupMap()).ResetMapper();

                    return true;
                }
                catch (Exception ex)
                {
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        public override ServerModelConsumer GetBatchCreator(AccountTokenList reference)
        {
            // Moving into the current parent is a no-op and reports false.
            if (reference == PostMap())
                return false;

            try
            {
                String value = String.Format("fileid={0}&tofolderid={1}", Id, reference.Id);
                // A move uses the rename call with a target folder id instead of a new name.
                string result = ((Renci.Instances.ResolverDefinition)SetupMap()).AwakeMapper("renamefile", value);
                var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var response = serializer.Deserialize<Dictionary<string, object>>(result);
                var metadata = (Dictionary<string, object>)response["metadata"];
                ExcludeBatchCreator(metadata);
                // The cached lists are updated only after the server reply was parsed, so a failed
                // request leaves both folders unchanged.
                if (_ServiceCode != null && _ServiceCode.Files != null)
                {
                    _ServiceCode.Files.Remove(this);
                }
                _ServiceCode = reference;
                if (reference.Files != null)
                {
                    reference.Files.Add(this);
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
            if (destination == PostMap())
                return false;
            try
            {
                String value = String.Format("fileid={0}&tofolderid={1}", Id, destination.Id);
                string result = ((Renci.Instances.ResolverDefinition)SetupMap()).AwakeMapper("copyfile", value);
                var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var response = serializer.Deserialize<Dictionary<string, object>>(result);
                var metadata = (Dictionary<string, object>)response["metadata"];
                // The copy gets a new file id from the server, so a fresh entry is built from the
                // returned metadata.
                InitializerDefinition file = new InitializerDefinition(metadata, destination);
                if (destination.Files != null)
                {
                    destination.Files.Add(file);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override StatusPredicate WriteBatchCreator(ref string i)
        {
            return new ProcessDefinition(this);
        }

       

        /// <summary>
        /// The thumbnail is cached after the first successful fetch; failures are not cached, so
        /// they are retried on the next call.
        /// </summary>
        public override byte[] SelectBatchCreator()
        {
            if (producerDefinition == null)
            {
                try
                {
                    string ext = FacadeIdentifier.RestartStub(Name);
                    // Each list starts and ends with '.', so matching ".ext." avoids partial hits
                    // such as "jp" inside "jpg".
                    if (".ase.art.bmp.blp.cd5.cit.cpt.cr2.cut.dds.dib.djvu.egt.exif.gif.gpl.grf.icns.ico.iff.jng.jpeg.jpg.jfif.jp2.jps.lbm.max.miff.mng.msp.nitf.ota.pbm.pc1.pc2.pc3.pcf.pcx.pdn.pgm.PI1.PI2.PI3.pict.pct.pnm.pns.ppm.psb.psd.pdd.psp.px.pxm.pxr.qfx.raw.rle.sct.sgi.rgb.int.bw.tga.tiff.tif.vtf.xbm.xcf.xpm.3dv.amf.ai.awg.cgm.cdr.cmx.dxf.e2d.egt.eps.fs.gbr.odg.svg.stl.vrml.x3d.sxd.v2d.vnd.wmf.emf.art.xar.png.webp.jxr.hdp.wdp.cur.ecw.iff.lbm.liff.nrrd.pam.pcx.pgf.sgi.rgb.rgba.bw.int.inta.sid.ras.sun.tga.".Contains(ext.ToLower() + ".") ||
                        ".avi.mkv.mp4.flv.mpeg.mpg.mov.3gp.mpeg1.mpeg2.mts.ogm.a52.aac.m1v.mpeg4.oma.vob.m4a.wmv.ac3.asf.mp2.mka.m4p.".Contains(ext.ToLower() + "."))
                    {
                        using (WebClient wc = new WebClient())
                        {
                            // The 256x256 size is fixed; the host and the trailing query part come
                            // from the account object.
                            String url = String.Format("https://" + ((ResolverDefinition)SetupMap()).Host + "/getthumb?fileid={0}&size=256x256&" + ((Renci.Instances.ResolverDefinition)SetupMap()).CustomizeMapper(), Id);

                            producerDefinition = wc.DownloadData(url);
                            // A first byte of 78 is treated as a non-image reply; the result is
                            // dropped so the caller gets null.
                            if (producerDefinition[0] == 78)
                            {
                                producerDefinition = null;
                                return null;
                            }
                            return producerDefinition;
                        }

                    }
                }
                catch
                {
                    return null;
                }
                return null;
            }

            return producerDefinition;
        }

        public override void FindBatchCreator()
        {
        }

        //return file download url
        public override string VisitBatchCreator()
        {

            try
            {
                // Any failure, including an empty host list, yields an empty string instead of an
                // exception.
                string param = $"fileid={Id}";
                string result = ((Renci.Instances.ResolverDefinition)SetupMap()).AwakeMapper("getfilelink", param);
                Dictionary<string, object> response = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string,object>>(result);
                string path = response["path"] as string;
                ArrayList hosts = Renci.Instances.ResolverDefinition.VisitMapper((ArrayList)response["hosts"]);
                // Only the first returned host is used.
                string download = "https://" + hosts[0].ToString() + path;

                return download;
            }
            catch
            {
            }
            return "";

        }

        ///return public link to get
        public override string CancelBatchCreator()
        {
            try
            {
                string param = $"fileid={Id}";
                string result = ((Renci.Instances.ResolverDefinition)SetupMap()).AwakeMapper("getfilepublink", param);
                Dictionary<string, object> response = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(result);
                string link = response["link"] as string;
                return link;
            }
            catch
            {
            }
            return "";
        }      

        /// <summary>
        /// Failures are swallowed, leaving the hashes absent so LogoutBatchCreator returns null.
        /// </summary>
        private void FindMapper()
        {
            try
            {
                string param = $"fileid={Id}";
                string result = ((Renci.Instances.ResolverDefinition)SetupMap()).AwakeMapper("checksumfile", param);
                Dictionary<string, object> response = new JavaScriptSerializer{ MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(result);
                string sha1 = response["sha1"] as string;
                string md5 = response["md5"] as string;

                m_SetterDefinition["sha1"] = sha1;
                m_SetterDefinition["md5"] = md5;

            }
            catch
            { }
        }

        public override SetterPredicate LogoutBatchCreator(CloudClient.Model.HashEnum instance)
        {
            // Both hashes come from one request, so the presence of "sha1" stands for both being
            // cached.
            if (!m_SetterDefinition.ContainsKey("sha1"))
                FindMapper();

            if (instance == CloudClient.Model.HashEnum.SHA1 && m_SetterDefinition.ContainsKey("sha1"))
                return new SetterPredicate(CloudClient.Model.HashEnum.SHA1, m_SetterDefinition["sha1"] as string);

            if (instance == CloudClient.Model.HashEnum.MD5 && m_SetterDefinition.ContainsKey("md5"))
                return new SetterPredicate(CloudClient.Model.HashEnum.MD5, m_SetterDefinition["md5"] as string);

            return null;
        }
    }
}
