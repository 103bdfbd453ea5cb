using System;
using System.IO;
using System.Net;
using ZALRELIN.Device;

namespace ZALRELIN.Tasks.Download
{
    /// <summary>
    /// Downloads a URL (http, https or file) to a file. The data goes to a temporary file beside the
    /// destination first, so a failed download leaves no partial file under the destination name.
    /// </summary>
    public class DownloadFileTask : AsyncTask
    {
        private readonly string destFileName;
        private readonly string url;

        public DownloadFileTask(string destFileName, string url)
            : base(Work, null, null, null)
        {
            this.destFileName = destFileName;
            this.url = url;
        }

        private static bool Work(AsyncTask task, object userState)
        {
            return ((DownloadFileTask)task).Download();
        }

        public string DestFileName
        {
            get { return this.destFileName; }
        }

        private bool Download()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(this.destFileName));
            Directory.CreateDirectory(dir);
            string tempFileName = this.destFileName + ".download";
            WebRequest request = WebRequest.Create(this.url);
            using (WebResponse response = request.GetResponse())
            using (Stream source = response.GetResponseStream())
            using (Stream dest = File.Create(tempFileName))
            {
                source.CopyTo(dest);
            }
            if (File.Exists(this.destFileName))
                File.Delete(this.destFileName);
            File.Move(tempFileName, this.destFileName);
            return true;
        }
    }
}
