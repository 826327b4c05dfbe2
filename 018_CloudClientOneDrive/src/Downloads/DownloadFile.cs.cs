/*
 * Builds a OneDrive download request and starts it. The URL is the provider's root URI, then the
 * file's resource path (extended with a version when one is given), then a string-table suffix. A
 * header holding the provider token is added, and the base routine streams file.Size bytes into
 * destStream from resumeAt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CloudClient.Model;
using CloudClientOneDrive;

namespace Downloads
{
  internal class FileDownloader : IHttpDownloader
  {

    ICloudFile file;
    string version;

    public FileDownloader(ICloudFile file, string version = null)
    {
      this.file = file;
      this.version = version;
    }

    public override bool StartDownload(Stream destStream, long resumeAt)
    {
      try
      {
        string finalUrl = ((OneDriveItems.OneDriveFile)file).GetResourcePath();
        if (!String.IsNullOrEmpty(version))
          finalUrl += zl.StringTable.J8m(1042) + version;

        string treeUrl = ((CloudClientOneDrive.CloudProviderOneDrive)file.CloudProvider).RootUri
        + finalUrl + zl.StringTable.J8m(1066);
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add(zl.StringTable.J8m(748), zl.StringTable.J8m(1008) + ((CloudClientOneDrive.CloudProviderOneDrive)file.CloudProvider).GetToken());


        this._startDownload(destStream, resumeAt, treeUrl, headers, file.Size);
      }
      catch
      {
        // Any failure here is reported as false instead of being thrown, including a failed cast
        // of the file or provider.
        return false;
      }
      return true;
    }

  }
}
