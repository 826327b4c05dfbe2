using System.Runtime.CompilerServices;
using KS;
using CloudClient.Model;

namespace FileVersions
{
    /// <summary>
    /// A file version that also carries the URL its content is fetched from.
    /// </summary>
    internal class FileVersionWithUrl : CloudClient.Model.FileVersion
    {
        private string downloadUrl;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetDownloadUrl()
        {
            return this.downloadUrl;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetDownloadUrl(string value)
        {
            this.downloadUrl = value;
        }
    }
}
