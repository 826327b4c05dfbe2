using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Net;
using System.Web.Script.Serialization;
using CloudClient.Model;
using CloudPCloud;
using App.Folders;

namespace App.Files
{
    /// <summary>
    /// A file entry built from the service's metadata dictionary; the dictionary is kept so hashes
    /// fetched later can be cached in it.
    /// </summary>
    class CloudFile : ICloudFile
    {

        protected Dictionary<string, object> Properties;
        private byte[] thumbnail;

        internal Dictionary<string, object> GetProperties()
        {
            return Properties;
        }

        /// <summary>
        /// Parent folder is known here, so the path can be built without a lookup.
        /// </summary>
        public CloudFile(Dictionary<string, object> properties, ICloudFolder parent): base()
        {
            _Parent = parent;
            CloudProvider = parent.CloudProvider;
            _LoadFromDictionary(properties);
        }

        /// <summary>
        /// No parent object yet; FullPath builds one lazily from the parent id when the
        /// path is first needed.
        /// </summary>
        public CloudFile(Dictionary<string, object> properties, CloudProviderPCloud provider) : base()
        {
            _Parent = null;
            CloudProvider = provider;
            _LoadFromDictionary(properties);
        }

        /// <summary>
        /// The metadata dictionary is shared with the source entry, not copied, so later hash
        /// caching affects both.
        /// </summary>
        public override void CopyFrom(ICloudItem source)
        {
            base.CopyFrom(source);

            Properties = ((CloudFile)source).GetProperties();
        }

        public override string FullPath
        {
            get
            {
                // Building the parent from its id issues a folder listing request, once per entry
                // on first path lookup.
                if (_Parent == null && Parent_Id != null)
                {
                    _Parent = new CloudFolder(Parent_Id, (CloudProviderPCloud)CloudProvider);
                }

                if (_Parent != null)
                {
                    return _Parent.FullPath + "/" + Name;
                }
                else
                {
                    return Name;
                }
            }
        }

        public override Dictionary<string, object> GetDetails()
        {
            return Properties;
        }

        /// <summary>
        /// Requires "name" and "fileid"; a missing key throws KeyNotFoundException, which callers
        /// turn into an error result.
        /// </summary>
        protected virtual void _LoadFromDictionary(Dictionary<string, object> properties)
        {
            Properties = properties;

            Name = (string)properties["name"];
            Id = Convert.ToString(properties["fileid"]);

            // A null or absent parent id marks an entry with no parent.
            if (properties.ContainsKey("parentfolderid") && properties["parentfolderid"] != null)
            {
                Parent_Id = Convert.ToString(properties["parentfolderid"]);
            }
            else
            {
                Parent_Id = null;
            }

            // Dates are set only when both are present; a failed parse leaves DateTime.MinValue.
            if (properties.ContainsKey("created") && properties.ContainsKey("modified"))
            {
                DateTime time;
                DateTime.TryParse((string)properties["created"], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
                CreatedTime = time;

                DateTime.TryParse((string)properties["modified"], null, System.Globalization.DateTimeStyles.RoundtripKind, out time);
                UpdatedTime = time;
            }

            if (properties.ContainsKey("size"))
            {
                Size = long.Parse(properties["size"].ToString());
            }
        }

        public override CloudResult Rename(string newName)
        {
            // Without a parent or a parent id the entry is treated as the root and cannot be
            // renamed; an entry whose parent object is not built yet still has its parent id.
            if (_Parent == null && Parent_Id == null)
                return false;

            try
            {
                // The new name is URL-encoded so characters such as '&' or '=' cannot break the
                // query string.
                String value = String.Format("fileid={0}&toname={1}", Id, HttpUtility.UrlEncode(newName));
                string result = ((CloudProviderPCloud)CloudProvider).GetMethodResult("renamefile", value);
                var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var response = serializer.Deserialize<Dictionary<string, object>>(result);
                var metadata = (Dictionary<string, object>)response["metadata"];
                // The entry is refreshed from the returned metadata rather than only changing
                // Name, keeping id, dates and size in step with the server.
                _LoadFromDictionary(metadata);
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override bool Touch(DateTime created, DateTime modified)
        {
            return false;
        }


        public override CloudResult Delete()
        {
            if (_Parent == null && Parent_Id == null)
                return false;

            using (WebClient wc = new WebClient())
            {
                try
                {
                    String value = String.Format("fileid={0}", Id);
                    // Success is detected by a text match on the raw JSON, so it depends on the
                    // exact spacing "result": 0 in the response.
                    if (!((CloudProviderPCloud)CloudProvider).GetMethodResult("deletefile", value).Contains("result\": 0"))
                    {
                        return false;
                    }
                    if (_Parent != null && _Parent.Files != null)
                    {
                        // Removed from the parent's cached list only after the server confirmed
                        // the delete.
                        _Parent.Files.Remove(this);
                    }

                    ((CloudProviderPCloud)CloudProvider).ResetRecycleBin();

                    return true;
                }
                catch (Exception ex)
                {
                    return new CloudResultError(ex.Message);
                }
            }
        }

        public override CloudResult Move(ICloudFolder destination)
        {
            // Moving into the current parent is a no-op and reports false.
            if (destination == Parent)
                return false;

            try
            {
                String value = String.Format("fileid={0}&tofolderid={1}", Id, destination.Id);
                // A move uses the rename call with a target folder id instead of a new name.
                string result = ((CloudProviderPCloud)CloudProvider).GetMethodResult("renamefile", value);
                var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var response = serializer.Deserialize<Dictionary<string, object>>(result);
                var metadata = (Dictionary<string, object>)response["metadata"];
                _LoadFromDictionary(metadata);
                // The cached lists are updated only after the server reply was parsed, so a failed
                // request leaves both folders unchanged.
                if (_Parent != null && _Parent.Files != null)
                {
                    _Parent.Files.Remove(this);
                }
                _Parent = destination;
                if (destination.Files != null)
                {
                    destination.Files.Add(this);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override CloudResult Copy(ICloudFolder destination)
        {
            if (destination == Parent)
                return false;
            try
            {
                String value = String.Format("fileid={0}&tofolderid={1}", Id, destination.Id);
                string result = ((CloudProviderPCloud)CloudProvider).GetMethodResult("copyfile", value);
                var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var response = serializer.Deserialize<Dictionary<string, object>>(result);
                var metadata = (Dictionary<string, object>)response["metadata"];
                // The copy gets a new file id from the server, so a fresh entry is built from the
                // returned metadata.
                CloudFile file = new CloudFile(metadata, destination);
                if (destination.Files != null)
                {
                    destination.Files.Add(file);
                }
                return true;
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        public override IDownloader CreateDownloader(ref string error)
        {
            return new App.Downloading.HttpFileDownloader(this);
        }

       

        /// <summary>
        /// The thumbnail is cached after the first successful fetch; failures are not cached, so
        /// they are retried on the next call.
        /// </summary>
        public override byte[] GetThumbnail()
        {
            if (thumbnail == null)
            {
                try
                {
                    string ext = System.IO.Path.GetExtension(Name);
                    // Each list starts and ends with '.', so matching ".ext." avoids partial hits
                    // such as "jp" inside "jpg".
                    if (".ase.art.bmp.blp.cd5.cit.cpt.cr2.cut.dds.dib.djvu.egt.exif.gif.gpl.grf.icns.ico.iff.jng.jpeg.jpg.jfif.jp2.jps.lbm.max.miff.mng.msp.nitf.ota.pbm.pc1.pc2.pc3.pcf.pcx.pdn.pgm.PI1.PI2.PI3.pict.pct.pnm.pns.ppm.psb.psd.pdd.psp.px.pxm.pxr.qfx.raw.rle.sct.sgi.rgb.int.bw.tga.tiff.tif.vtf.xbm.xcf.xpm.3dv.amf.ai.awg.cgm.cdr.cmx.dxf.e2d.egt.eps.fs.gbr.odg.svg.stl.vrml.x3d.sxd.v2d.vnd.wmf.emf.art.xar.png.webp.jxr.hdp.wdp.cur.ecw.iff.lbm.liff.nrrd.pam.pcx.pgf.sgi.rgb.rgba.bw.int.inta.sid.ras.sun.tga.".Contains(ext.ToLower() + ".") ||
                        ".avi.mkv.mp4.flv.mpeg.mpg.mov.3gp.mpeg1.mpeg2.mts.ogm.a52.aac.m1v.mpeg4.oma.vob.m4a.wmv.ac3.asf.mp2.mka.m4p.".Contains(ext.ToLower() + "."))
                    {
                        using (WebClient wc = new WebClient())
                        {
                            // The 256x256 size is fixed; the host and the trailing query part come
                            // from the account object.
                            String url = String.Format("https://" + ((CloudProviderPCloud)CloudProvider).Host + "/getthumb?fileid={0}&size=256x256&" + ((CloudProviderPCloud)CloudProvider).GetAuthQuery(), Id);

                            thumbnail = wc.DownloadData(url);
                            // A first byte of 78 is treated as a non-image reply; the result is
                            // dropped so the caller gets null.
                            if (thumbnail[0] == 78)
                            {
                                thumbnail = null;
                                return null;
                            }
                            return thumbnail;
                        }

                    }
                }
                catch
                {
                    return null;
                }
                return null;
            }

            return thumbnail;
        }

        public override void OpenInWebBrowser()
        {
        }

        //return file download url
        public override string GetDownloadUrl()
        {

            try
            {
                // Any failure, including an empty host list, yields an empty string instead of an
                // exception.
                string param = $"fileid={Id}";
                string result = ((CloudProviderPCloud)CloudProvider).GetMethodResult("getfilelink", param);
                Dictionary<string, object> response = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string,object>>(result);
                string path = response["path"] as string;
                ArrayList hosts = CloudProviderPCloud.ConvertList(response["hosts"]);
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
        public override string GetShareLink()
        {
            try
            {
                string param = $"fileid={Id}";
                string result = ((CloudProviderPCloud)CloudProvider).GetMethodResult("getfilepublink", param);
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
        /// Failures are swallowed, leaving the hashes absent so GetHash returns null.
        /// </summary>
        private void LoadChecksums()
        {
            try
            {
                string param = $"fileid={Id}";
                string result = ((CloudProviderPCloud)CloudProvider).GetMethodResult("checksumfile", param);
                Dictionary<string, object> response = new JavaScriptSerializer{ MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(result);
                string sha1 = response["sha1"] as string;
                string md5 = response["md5"] as string;

                Properties["sha1"] = sha1;
                Properties["md5"] = md5;

            }
            catch
            { }
        }

        public override Hash GetHash(HashEnum hashType)
        {
            // Both hashes come from one request, so the presence of "sha1" stands for both being
            // cached.
            if (!Properties.ContainsKey("sha1"))
                LoadChecksums();

            if (hashType == HashEnum.SHA1 && Properties.ContainsKey("sha1"))
                return new Hash(HashEnum.SHA1, Properties["sha1"] as string);

            if (hashType == HashEnum.MD5 && Properties.ContainsKey("md5"))
                return new Hash(HashEnum.MD5, Properties["md5"] as string);

            return null;
        }
    }
}
