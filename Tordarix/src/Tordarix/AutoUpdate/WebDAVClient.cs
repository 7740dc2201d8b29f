using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Tordarix.AutoUpdate
{
    /// <summary>
    /// Raised when a download ends, with its HTTP status code (200 on success).
    /// </summary>
    public delegate void DownloadCompleteDel(int statusCode);

    /// <summary>
    /// Downloads files from a folder of a WebDAV server with HTTP GET.
    /// </summary>
    public class WebDAVClient
    {
        /// <summary>
        /// User name for basic authentication; null sends no credentials.
        /// </summary>
        public string User { get; set; }

        public string Pass { get; set; }

        /// <summary>
        /// Server address, such as http://host:port.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Folder on the server; a file's name is added after a '/'.
        /// </summary>
        public string BasePath { get; set; }

        public event DownloadCompleteDel DownloadComplete;

        /// <summary>
        /// Downloads the remote file of BasePath to the local path, then raises DownloadComplete.
        /// The local file is written only when the server answers 200.
        /// </summary>
        public void Download(string remoteFile, string localFile)
        {
            int statusCode = Get(remoteFile, localFile);

            if (DownloadComplete != null)
            {
                DownloadComplete(statusCode);
            }
        }

        /// <summary>
        /// Downloads each remote file to its local path, one after the other.
        /// </summary>
        public void Download(Dictionary<string, string> remoteToLocal)
        {
            foreach (KeyValuePair<string, string> file in remoteToLocal)
            {
                Download(file.Key, file.Value);
            }
        }

        private int Get(string remoteFile, string localFile)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Server.TrimEnd('/') + BasePath + "/" + remoteFile);
            if (User != null)
            {
                request.Credentials = new NetworkCredential(User, Pass);
            }

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream body = response.GetResponseStream())
                using (FileStream file = File.Create(localFile))
                {
                    body.CopyTo(file);
                    return (int)response.StatusCode;
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    throw;
                }
                using (response)
                {
                    return (int)response.StatusCode;
                }
            }
        }
    }
}
