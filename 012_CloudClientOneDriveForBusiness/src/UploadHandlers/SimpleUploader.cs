using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using CloudClient.Model;
using OneDriveBusiness;
using OneDriveBusiness.Items;

namespace UploadHandlers
{
    /// <summary>
    /// Uploads a file of no or unknown size in one PUT of its content to the folder
    /// ({folder}:/{name}:/content); larger files go through SharePointUploader's session.
    /// </summary>
    internal class SimpleUploader : IHttpUploader
    {
        private ICloudFolder parent;

        public SimpleUploader(ICloudFolder parent, Stream stream, string fileName, long size, DateTime created, DateTime modified)
            : base(stream, fileName, size, created, modified)
        {
            this.parent = parent;
        }

        public override bool StartUpload()
        {
            m_HTTPRequest = null;
            m_UploadStream = null;
            try
            {
                var provider = parent.CloudProvider as CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness;
                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(provider.RouteBase + (parent as OneDriveFolder).GetResourcePath() + ":/" + Uri.EscapeDataString(m_Filename) + ":/content");
                m_HTTPRequest.Headers.Add("Authorization", "Bearer " + provider.GetAccessToken());
                m_HTTPRequest.Method = "PUT";
                m_HTTPRequest.SendChunked = m_Size < 0;
                m_UploadStream = m_HTTPRequest.GetRequestStream();
                m_ContinueUpload();
            }
            catch
            {
                return false;
            }
            return true;
        }

        protected override bool m_ProcessResponse(string response)
        {
            var newFile = new OneDriveFile(new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response), parent);
            if (parent.Files != null)
            {
                lock (parent.Files)
                {
                    parent.Files.RemoveAll(f => f.Name == newFile.Name);
                    parent.Files.Add(newFile);
                }
            }
            RefreshFolderOnFinish = false;
            return true;
        }
    }
}
