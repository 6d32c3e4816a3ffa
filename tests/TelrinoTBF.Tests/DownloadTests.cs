/*
 * Runs ResumableDownload against the shared service stub. SentFileUrl sends a file through the API
 * and asks for its download URL. Run subscribes to Completed and Stopped, starts the download and
 * blocks until one of them fires. The tests cover a full download, a stop followed by a resume
 * from the stopped offset, a server error and an unreachable host. Server errors end in Completed
 * with an exception, while a host that cannot be reached ends in Stopped.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using Xunit;

namespace TelrinoTBF.Tests
{
    /// <summary>
    /// The "service" collection shares one ServiceFixture with LoginTests and TransferTests, and
    /// xUnit does not run classes of one collection in parallel.
    /// </summary>
    [Collection("service")]
    public class DownloadTests
    {
        private readonly ServiceFixture fixture;

        public DownloadTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Runs one download from startByte and waits for its end: the Completed or Stopped
        /// arguments.
        /// </summary>
        private static EventArgs Run(ResumableDownload download, long startByte)
        {
            EventArgs end = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // Both handlers store their arguments and signal the same event, so whichever end
            // comes first releases the wait.
            download.Completed += (s, e) => { end = e; done.Set(); };
            download.Stopped += (s, e) => { end = e; done.Set(); };
            // StartAsync returns before the download ends, so the result comes only from the event
            // wait below.
            download.StartAsync(startByte);
            // The wait is capped at 30 seconds so that a download that never ends fails the test
            // instead of hanging it.
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            return end;
        }

        private Uri SentFileUrl(byte[] bytes)
        {
            TbfApiWrapper api = fixture.SignIn();
            TransferDetailResponse sent = TransferTests.Send(api, bytes);
            // The transfer is sent without a password, so an empty password is enough to get the
            // URL.
            return new Uri(api.GetFileDownloadUrl(sent.Files[0].FileId, "").Response.DownloadUrl);
        }

        [Fact]
        public void DownloadRunsToCompletion()
        {
            // 200000 bytes of a varying pattern, so bytes written at a wrong offset would make the
            // file compare unequal.
            byte[] bytes = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
            string path = Path.GetTempFileName();
            ResumableDownload download = new ResumableDownload(SentFileUrl(bytes), path);
            int lastPercent = 0;
            download.ProgressChanged += (s, e) => lastPercent = e.ProgressPercentage;

            ResumableDownloadCompletedEventArgs end = Assert.IsType<ResumableDownloadCompletedEventArgs>(Run(download, 0));
            Assert.Null(end.Exception);
            Assert.Equal(100, lastPercent);
            Assert.Equal(bytes, File.ReadAllBytes(path));
        }

        [Fact]
        public void StoppedDownloadResumesWhereItStopped()
        {
            byte[] bytes = Enumerable.Range(0, 500000).Select(i => (byte)(i * 3)).ToArray();
            Uri url = SentFileUrl(bytes);
            string path = Path.GetTempFileName();

            ResumableDownload first = new ResumableDownload(url, path);
            // The first progress report cancels the download, so it stops partway with some bytes
            // written but not all.
            first.ProgressChanged += (s, e) => e.Cancel = true;
            ResumableDownloadStoppedEventArgs stopped = Assert.IsType<ResumableDownloadStoppedEventArgs>(Run(first, 0));
            Assert.InRange(stopped.BytesTransferred, 1, bytes.Length - 1);
            Assert.Equal(bytes.Length, stopped.TotalBytes);

            // The second download writes to the same path and starts at the stopped offset,
            // keeping the bytes already there.
            ResumableDownload second = new ResumableDownload(url, path);
            long firstReport = -1;
            second.ProgressChanged += (s, e) => { if (firstReport < 0) firstReport = e.BytesTransferred; };
            Assert.Null(Assert.IsType<ResumableDownloadCompletedEventArgs>(Run(second, stopped.BytesTransferred)).Exception);
            // The first report already counts beyond the stopped offset, so progress is counted
            // from the offset and not from zero.
            Assert.True(firstReport > stopped.BytesTransferred);
            Assert.Equal(bytes, File.ReadAllBytes(path));
        }

        [Fact]
        public void ServerErrorEndsTheDownloadWithItsException()
        {
            // A random transfer id gets an error reply from the stub; this ends in Completed
            // carrying a WebException, not in Stopped.
            Uri url = new Uri(fixture.Service.BaseUrl + "/download/" + Guid.NewGuid() + "/0123");
            ResumableDownloadCompletedEventArgs end = Assert.IsType<ResumableDownloadCompletedEventArgs>(Run(new ResumableDownload(url, Path.GetTempFileName()), 0));
            Assert.IsType<System.Net.WebException>(end.Exception);
        }

        [Fact]
        public void UnreachableServerStopsTheDownload()
        {
            // Nothing listens on port 1 of the loopback address, so the connection is refused and
            // the download ends in Stopped instead.
            Uri url = new Uri("http://127.0.0.1:1/download");
            Assert.IsType<ResumableDownloadStoppedEventArgs>(Run(new ResumableDownload(url, Path.GetTempFileName()), 0));
        }
    }
}
