/*
 * Uploads a stream into a OneDrive folder in fixed-size chunks through a server upload session.
 * StartUpload creates the session and SendNextChunk opens one ranged request for the current
 * chunk. The base uploader then pulls bytes through m_GetMoreData and calls m_FinishUpload, which
 * moves the offset forward and sends the next chunk until m_Size bytes have gone. The response to
 * the last chunk is parsed by m_ProcessResponse into a file entry for the folder's list. A static
 * map of open session URLs, keyed by folder id and file name, lets a conflicting session be
 * deleted and created again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Collections.Specialized;
using System.Web;
using CloudClient.Model;
using CloudClientOneDrive;

namespace OneDriveUploads
{
  internal class ResumableUploader : IHttpUploader
  {
    private ICloudFolder folder;
    private string extraState;
    private DateTime sessionExpires;
    private long uploadOffset;
    private string uploadUrl;
    private long chunkEnd;
    private long readPosition;
    /// <summary>
    /// Shared by every uploader instance; maps folder id plus separator plus file name to that
    /// upload's session URL. Entries are removed when an upload completes or its session is
    /// deleted.
    /// </summary>
    private static Dictionary<string, string> pendingSessions = new Dictionary<string, string>();
    /// <summary>
    /// Upper bound, in bytes, on the body of each ranged request. SendNextChunk trims the last
    /// chunk to the end of the file.
    /// </summary>
    private readonly long chunkSize = 520192;

    public ResumableUploader(ICloudFolder folder, Stream stream, string name, long size, DateTime created, DateTime modified, string extraState)
      : base(stream, name, size, created, modified)
    {
      this.folder = folder;
      this.extraState = extraState;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private bool ResumeUploadSession()
    {
      try
      {
        using (var client = new System.Net.WebClient())
        {
          client.Encoding = System.Text.Encoding.UTF8;
          string response = client.DownloadString(State);
          Dictionary<string, object> result = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(response);
          string range = ((System.Collections.ArrayList)result[zl.StringTable.J8m(156)])[0] as string;
          string offset = Regex.Match(range, zl.StringTable.J8m(196)).Result(zl.StringTable.J8m(212));
          uploadOffset = long.Parse(offset);
          m_InputStream.Seek(uploadOffset, SeekOrigin.Begin);
          uploadUrl = State;
          return true;
        }
      }
      catch (WebException e)
      {
        using (Stream str = e.Response.GetResponseStream())
        {
          using (StreamReader sr1 = new StreamReader(str))
          {
          }
        }
        return false;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Sends a request carrying the provider token to the given session URL, then forgets any
    /// recorded session for this folder and file name. Any failure returns false and leaves the map
    /// unchanged.
    /// </summary>
    private Boolean DeleteUploadSession(string H4)
    {
      try
      {
        using (var client = new System.Net.WebClient())
        {
          client.Encoding = System.Text.Encoding.UTF8;
          client.Headers.Add(zl.StringTable.J8m(748), zl.StringTable.J8m(1008) + ((CloudClientOneDrive.CloudProviderOneDrive)folder.CloudProvider).GetToken());
          var result = client.UploadString(H4, zl.StringTable.J8m(1026), "");
          if (pendingSessions.ContainsKey(folder.Id + zl.StringTable.J8m(502) + m_Filename))
            pendingSessions.Remove(folder.Id + zl.StringTable.J8m(502) + m_Filename);
          return true;
        }
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Asks the provider for a new session at the item path built from the folder, the file name
    /// and the provider prefix. The request body holds the created and modified times. The returned
    /// upload URL becomes both uploadUrl and State, so later chunks and callers use the same
    /// session.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private bool CreateUploadSession()
    {
      try
      {
        string value = zl.StringTable.J8m(224) + m_CreatedTime.ToString(zl.StringTable.J8m(404)) + zl.StringTable.J8m(410) + m_UpdatedTime.ToString(zl.StringTable.J8m(404)) + zl.StringTable.J8m(472);

        string path = folder.FullPath;
        if (path.StartsWith(zl.StringTable.J8m(484)))
        {
          path = path.Substring(4);
        }
        if (path.StartsWith(zl.StringTable.J8m(496)))
        {
          path = path.Substring(1);
        }
        if (path.Length > 0)
        {
          path = path + zl.StringTable.J8m(496);
        }
        CloudClientOneDrive.CloudProviderOneDrive provider = (CloudClientOneDrive.CloudProviderOneDrive)folder.CloudProvider;
        Dictionary<string, object> result = provider.GetPropertiesStringApiQuery(
          ((Folders.OneDriveFolder)folder).GetItemPath() + zl.StringTable.J8m(502) + m_Filename + zl.StringTable.J8m(502) + provider.GetPrefix() + zl.StringTable.J8m(510)
          , value
          , zl.StringTable.J8m(552));

        uploadUrl = (string)result[zl.StringTable.J8m(564)];
        DateTime tmp;
        DateTime.TryParse((string)result[zl.StringTable.J8m(586)], null, System.Globalization.DateTimeStyles.RoundtripKind, out tmp);
        sessionExpires = tmp;
        State = uploadUrl;
        // Recorded so that a later create for the same folder and name can find and delete this
        // session if the server rejects the new one.
        pendingSessions[folder.Id + zl.StringTable.J8m(502) + m_Filename] = uploadUrl;

      }
      catch (WebException e)
      {
        string uuid = folder.Id + zl.StringTable.J8m(502) + m_Filename;
        // Retries only when the error text matches the string-table marker, a session is recorded
        // for this key, and deleting it succeeds. Each retry needs another successful delete, and
        // a successful delete removes the key, so a second identical failure falls through to the
        // rethrow.
        if (e.Message.Contains(zl.StringTable.J8m(626)) && pendingSessions.ContainsKey(uuid) && DeleteUploadSession(pendingSessions[uuid]))
        {
          return CreateUploadSession();
        }

        using (Stream str = e.Response.GetResponseStream())
        {
          using (StreamReader sr1 = new StreamReader(str))
          {
          }
        }
        throw;

      }
      catch
      {

        return false;
      }

      return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override bool StartUpload()
    {
      // An empty uploadUrl means no session exists yet. It is also cleared after a failed chunk,
      // so the next StartUpload opens a fresh session.
      if (string.IsNullOrEmpty(uploadUrl))
      {
        if (!CreateUploadSession())
          return false;
      }
      return SendNextChunk();
    }

    private bool SendNextChunk()
    {
      m_HTTPRequest = null;
      m_UploadStream = null;


      try
      {
        // Inclusive end of this chunk. For m_Size 1,000,000 the first chunk is 0–520191; the
        // second starts at 520192 and its end of 1,040,383 is clamped to 999,999, giving 479,808
        // bytes.
        chunkEnd = uploadOffset + chunkSize - 1;
        if (chunkEnd > m_Size - 1)
          chunkEnd = m_Size - 1;
        // Base progress counters and readPosition start at the offset already accepted, so
        // m_GetMoreData reads only this chunk's range.
        m_TotalWritten = uploadOffset;
        m_SessionReceived = uploadOffset;
        readPosition = uploadOffset;

        Uri uri = new Uri(uploadUrl);
        ServicePointManager.FindServicePoint(uri).Expect100Continue = false;
        NameValueCollection nameValueCollection = HttpUtility.ParseQueryString(uri.Query);

        string authKey = nameValueCollection[zl.StringTable.J8m(636)];
        string upid = nameValueCollection[zl.StringTable.J8m(660)];

        // The two query values are stripped from the URL and sent again as headers instead.
        string urlForUpload = uploadUrl;
        if (!String.IsNullOrEmpty(authKey))
          urlForUpload = urlForUpload.Replace(zl.StringTable.J8m(688) + authKey, "");
        if (!String.IsNullOrEmpty(upid))
          urlForUpload = urlForUpload.Replace(zl.StringTable.J8m(716) + upid, "");

        m_HTTPRequest = (HttpWebRequest)WebRequest.Create(urlForUpload);

        if (!String.IsNullOrEmpty(upid))
          m_HTTPRequest.Headers.Add(zl.StringTable.J8m(748), zl.StringTable.J8m(778) + upid);
        if (!String.IsNullOrEmpty(authKey))
          m_HTTPRequest.Headers.Add(zl.StringTable.J8m(796), authKey);

        // Write buffering is off, so this length must equal exactly the bytes m_GetMoreData
        // supplies for the range chunkEnd - uploadOffset + 1.
        m_HTTPRequest.ContentLength = chunkEnd - uploadOffset + 1;
        m_HTTPRequest.Headers.Add(zl.StringTable.J8m(826), zl.StringTable.J8m(856) + uploadOffset.ToString() + zl.StringTable.J8m(872) + chunkEnd.ToString() + zl.StringTable.J8m(496) + m_Size.ToString());
        m_HTTPRequest.Method = zl.StringTable.J8m(878);

        m_HTTPRequest.KeepAlive = true;
        m_HTTPRequest.ReadWriteTimeout = 260000;
        m_HTTPRequest.Timeout = 86400000;
        m_HTTPRequest.AllowWriteStreamBuffering = false;

        m_UploadStream = m_HTTPRequest.GetRequestStream();
        // Hands control to the base class, which fills the request stream from m_GetMoreData and
        // ends by calling m_FinishUpload.
        m_ContinueUpload();
      }
      catch
      {
        return false;
      }
      return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected override int m_GetMoreData()
    {
      // Bytes left in the current chunk; zero ends the chunk. For example, readPosition 520180
      // with chunkEnd 520191 leaves 12, so a single read of at most 12 bytes ends it.
      long num = chunkEnd - readPosition + 1;
      if (num <= 0)
        return 0;

      int read = m_InputStream.Read(m_SendBuffer, 0, (num > 40960 ? 40960 : (int)num));
      readPosition += read;
      return read;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected override bool m_ProcessResponse(string d)
    {
      FileMatcher p = new FileMatcher();

      // The final chunk's response describes the stored file. Any entry with the same name is
      // replaced, and only the first match is removed.
      Dictionary<string, object> result = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(d);
      p.newFile = new OneDriveItems.OneDriveFile(result, folder);
      if (folder.Files != null)
      {
        // The list is locked so that the find, remove and add happen as one step against other
        // code that locks the same list.
        lock (folder.Files)
        {

          ICloudFile ep = folder.Files.Find(p.MatchesName);
          if (ep != null)
            folder.Files.Remove(ep);
          folder.Files.Add(p.newFile);
        }
      }
      // The folder list has already been updated here, so the base class is told not to refresh
      // the folder afterwards.
      RefreshFolderOnFinish = false;

      return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string ExtractRegexMatch(string data, string regexpPatern, string matchPater)
    {
      Regex r1 = new Regex(regexpPatern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
      Match m1 = r1.Match(data);

      if (m1.Success)
      {
        // Returns the replacement pattern expanded from the first match, or an empty string when
        // nothing matches.
        return m1.Result(matchPater);
      }
      return "";
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected override void m_ProcessErrorResponse(string message, WebResponse webRes)
    {
      base.m_ProcessErrorResponse(message, webRes);
      string errorCode = ExtractRegexMatch(message, zl.StringTable.J8m(888), zl.StringTable.J8m(212));
      string errorMessage = ExtractRegexMatch(message, zl.StringTable.J8m(928), zl.StringTable.J8m(212));
      // Throws only when an error code could be extracted; otherwise the base handling alone
      // stands.
      if (errorCode.Length > 0)
      {
        throw new Exception(errorCode + zl.StringTable.J8m(974) + errorMessage);
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected override void m_FinishUpload()
    {
      try
      {
        // Every chunk except the last is finished here. Its response must be read and closed
        // before the next ranged request is opened.
        uploadOffset = chunkEnd + 1;
        if (uploadOffset < m_Size)
        {
          WebResponse responseInfo = null;

          try
          {
            m_UploadStream.Close();

            responseInfo = m_HTTPRequest.GetResponse();

            Stream strOutStream = responseInfo.GetResponseStream();
            StreamReader sr2 = new StreamReader(strOutStream);
            string str_input = sr2.ReadToEnd();

            responseInfo.Close();
            sr2.Close();
            strOutStream.Close();
            if (!SendNextChunk())
              m_AsyncError(new Exception(zl.StringTable.J8m(982)));
          }
          catch (WebException e)
          {

            using (Stream str = e.Response.GetResponseStream())
            {
              using (StreamReader sr1 = new StreamReader(str))
              {
                var responseString = sr1.ReadToEnd();
                // Drops the session so a later StartUpload starts over from offset 0.
                // m_ProcessErrorResponse may throw first; either way the outer catch reports the
                // exception through m_AsyncError.
                uploadUrl = "";
                uploadOffset = 0;
                State = "";

                m_ProcessErrorResponse(responseString, e.Response);
                Console.WriteLine(responseString);
              }
            }
            throw;
          }
        }
        else
        {
          // The last chunk has been sent, so the session record is dropped before the base class
          // completes the upload.
          if (pendingSessions.ContainsKey(folder.Id + zl.StringTable.J8m(502) + m_Filename))
            pendingSessions.Remove(folder.Id + zl.StringTable.J8m(502) + m_Filename);

          base.m_FinishUpload();
        }
      }
      catch (Exception ex)
      {
        m_AsyncError(ex);
      }
    }

    public override void Cancel()
    {
      // The server session is deleted only when the input stream cannot seek; for seekable input
      // it is left in place.
      if (!m_InputStream.CanSeek)
      {
        DeleteUploadSession(uploadUrl);
      }
      base.Cancel();
    }

    /// <summary>
    /// Holds the new file so its Name can be compared with each entry by List.Find. The comparison
    /// is ordinal and case-sensitive.
    /// </summary>
    private sealed class FileMatcher
    {
      public OneDriveItems.OneDriveFile newFile;

      internal bool MatchesName(ICloudFile file)
      {
        return file.Name == newFile.Name;
      }
    }

  }
}
