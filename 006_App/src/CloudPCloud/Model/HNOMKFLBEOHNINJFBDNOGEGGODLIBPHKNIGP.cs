/*
 * Uploads one file into a cloud folder over a single HTTP request, then records the server's JSON
 * reply as a file in that folder's cached list. StartUpload builds the URL from the folder Id, the
 * encoded file name and a value from the provider, opens the request stream and hands sending to
 * the base class. m_ProcessResponse then parses the reply. A second class resolves a type from a
 * token and fills its delegate fields with methods resolved from the same module.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using CloudClient;
using CloudClient.Model;
using System.Reflection;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Collections;
using System.Web.Script.Serialization;
using System.Threading;
namespace CloudPCloud.Model
{
  internal class PCloudUploader : IHttpUploader
  {
    private ICloudFolder m_Folder;
    private string m_UploadId;
    private string m_UploadHash;
    private ICloudFile m_UploadedFile;
    public PCloudUploader(ICloudFolder folder, Stream stream, string filename, long size, DateTime created, DateTime modified)
      : base(stream, filename, size, created, modified, "")
    {
      CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
      this.m_Folder = folder;
    }
    public override bool StartUpload()
    {
      // These are cleared first, so if creating the request fails they stay null rather than
      // holding an earlier attempt's objects.
      m_HTTPRequest = null;
      m_UploadStream = null;
      string method = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1662);
      string url = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1672)
                 + m_Folder.Id + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1786)
                 + HttpUtility.UrlEncode(m_Filename) + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1810)
                 + (m_Folder.CloudProvider as CloudPCloud.CloudProviderPCloud).LBJFNPEHGGLDHILODCBOBOELDDEJHIFACOPB();
      try
      {
        m_HTTPRequest = (HttpWebRequest)HttpWebRequest.Create(url);
        m_HTTPRequest.ContentType = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(1826);
        m_HTTPRequest.Method = method;
        m_HTTPRequest.KeepAlive = false;
        // ReadWriteTimeout 260000 ms is about 4.3 minutes per read or write, and Timeout 86400000
        // ms is 24 hours.
        m_HTTPRequest.ReadWriteTimeout = 260000;
        m_HTTPRequest.Timeout = 86400000;
        // The length is fixed to m_Size, with chunking and write buffering off, so the body goes
        // straight out and the stream must supply exactly m_Size bytes.
        m_HTTPRequest.ContentLength = m_Size;
        m_HTTPRequest.SendChunked = false;
        m_HTTPRequest.AllowWriteStreamBuffering = false;
        m_UploadStream = m_HTTPRequest.GetRequestStream();
        // Any exception here or in the base send yields false instead of propagating.
        base.m_ContinueUpload();
      }
      catch
      {
        return (false);
      }
      return (true);
    }
    protected override bool m_ProcessResponse(string response)
    {
      JavaScriptSerializer serializer = new JavaScriptSerializer();
      // Lifting the default size limit lets large replies deserialize.
      serializer.MaxJsonLength = Int32.MaxValue;
      Dictionary<string, object> result = serializer.Deserialize<Dictionary<string, object>>(response);
      ArrayList items = result[PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(188)] as ArrayList;
      // Only the first array entry is used. A missing key, a non-array value or an empty array
      // throws.
      result = items[0] as Dictionary<string, object>;
      if (m_Folder.Files != null)
      {
        List<ICloudFile> files;
        // The lock makes the find, remove and add one step for other holders of the same list
        // lock. The upload replaces any same-named entry instead of adding a second.
        Monitor.Enter(files = m_Folder.Files);
        try
        {
          PCloudFile newFile = new PCloudFile(result, m_Folder);
          ICloudFile existingFile = m_Folder.Files.Find(delegate(ICloudFile file)
          {
            return (file.Name == newFile.Name);
          }
          );
          if (existingFile != null)
          {
            m_Folder.Files.Remove(existingFile);
          }
          m_Folder.Files.Add(newFile);
        }
        finally
        {
          Monitor.Exit(files);
        }
      }
      // This is set even when Files is null, so no refresh is requested after this upload.
      RefreshFolderOnFinish = false;
      return (true);
    }
  }
}
namespace CloudPCloud.Runtime
{
  internal class DelegateProxyResolver
  {
    internal delegate void ObjectHandler(object o);

    internal static System.Reflection.Module ManifestModule;

    public DelegateProxyResolver()
    {
      CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
    }

    /// <summary>
    /// typemdt plus a fixed base forms the type token. Each field's token plus another base is
    /// resolved as a method.
    /// </summary>
    internal static void BindDelegates(int typemdt)
    {
      Type delegateType = DelegateProxyResolver.ManifestModule.ResolveType(33554432 + typemdt);
      foreach (FieldInfo field in delegateType.GetFields())
      {
        MethodInfo method = (MethodInfo)DelegateProxyResolver.ManifestModule.ResolveMethod(100663296 + field.MetadataToken);
        // A null target requires every public field to be static, and each must accept a delegate
        // of delegateType itself.
        field.SetValue(null, Delegate.CreateDelegate(delegateType, method));
      }
    }

    static DelegateProxyResolver()
    {
      CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO();
      // The static constructor runs before BindDelegates can be called, so ManifestModule is set
      // by then.
      DelegateProxyResolver.ManifestModule
        = System.Type.GetTypeFromHandle(DFPAJOKCJFFAJIICFBPCDJJIGIFDONDAHBEC.EHIPELLNNMDIHDLGFINIFOOBNKFEILNIIMEK.AMFMFCBNOHJIAICGKHPJANBBEBDCHEOBPOHN(33554445)).Assembly.ManifestModule;
    }
  }
}
