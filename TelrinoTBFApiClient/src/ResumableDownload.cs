using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Telrino.TBF.ApiClient
{
    /// <summary>
    /// Downloads one URL into one file in the background. A start byte above zero asks the server
    /// for the rest of the file with an HTTP Range request and appends it, so a stopped download
    /// resumes where it stopped. An error reply from the server ends it with Completed carrying
    /// the exception; a cancel or a failure on the way (network, disk) raises Stopped with how far
    /// it got, so it can be resumed.
    /// </summary>
    public class ResumableDownload
    {
        private const int BUFFER_SIZE = 65536;

        private readonly Uri url;
        private readonly string path;

        public event EventHandler<ResumableDownloadProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<ResumableDownloadCompletedEventArgs> Completed;
        public event EventHandler<ResumableDownloadStoppedEventArgs> Stopped;

        public ResumableDownload(Uri url, string path)
        {
            this.url = url;
            this.path = path;
        }

        public void StartAsync(long startByte)
        {
            Task.Factory.StartNew(() => Download(startByte));
        }

        private void Download(long startByte)
        {
            long bytesTransferred = startByte;
            long totalBytes = 0;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                if (startByte > 0)
                {
                    request.AddRange(startByte);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // A server that ignores the range sends the whole file, which then starts over.
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        bytesTransferred = 0;
                    }
                    totalBytes = bytesTransferred + response.ContentLength;

                    using (Stream input = response.GetResponseStream())
                    using (FileStream output = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        output.SetLength(bytesTransferred);
                        output.Seek(bytesTransferred, SeekOrigin.Begin);

                        byte[] buffer = new byte[BUFFER_SIZE];
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            bytesTransferred += read;

                            ResumableDownloadProgressChangedEventArgs progress = new ResumableDownloadProgressChangedEventArgs(
                                totalBytes > 0 ? (int)(100 * bytesTransferred / totalBytes) : 0)
                            {
                                BytesTransferred = bytesTransferred,
                                TotalBytes = totalBytes
                            };
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(this, progress);
                            }

                            if (progress.Cancel && bytesTransferred < totalBytes)
                            {
                                OnStopped(bytesTransferred, totalBytes);
                                return;
                            }
                        }
                    }
                }

                // The connection closed before the announced length arrived.
                if (bytesTransferred < totalBytes)
                {
                    OnStopped(bytesTransferred, totalBytes);
                    return;
                }
            }
            catch (WebException e) when (e.Response != null)
            {
                OnCompleted(e);
                return;
            }
            catch (Exception)
            {
                OnStopped(bytesTransferred, totalBytes);
                return;
            }

            OnCompleted(null);
        }

        private void OnCompleted(Exception exception)
        {
            if (Completed != null)
            {
                Completed(this, new ResumableDownloadCompletedEventArgs() { Exception = exception });
            }
        }

        private void OnStopped(long bytesTransferred, long totalBytes)
        {
            if (Stopped != null)
            {
                Stopped(this, new ResumableDownloadStoppedEventArgs() { BytesTransferred = bytesTransferred, TotalBytes = totalBytes });
            }
        }
    }
}
