/*
 * Tests S3ApiWrapper multipart uploads against S3Stub. xUnit builds a new instance for each test,
 * so each test gets its own stub on a free port. The AWS SDK is pointed at that stub through
 * environment variables, and a 250000-byte file is written to a temp path. The stub is stopped in
 * Dispose. With 100000-byte chunks the file splits into parts 1 and 2 of 100000 bytes and part 3
 * of 50000. The last test also runs a TbfService wired to the same stub, so that finalizing a file
 * depends on the object being in S3.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Amazon.SecurityToken.Model;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using TbfServiceStub;
using Xunit;

namespace TelrinoTBF.Tests
{
    /// <summary>
    /// S3ApiWrapper against the S3 stand-in, which the AWS SDK reaches through the environment.
    /// </summary>
    public class S3Tests : IDisposable
    {
        private const int ChunkSize = 100000;

        private readonly S3Stub s3;
        private readonly S3Settings settings;
        private readonly byte[] bytes = Enumerable.Range(0, 250000).Select(i => (byte)(i * 13)).ToArray();
        private readonly string path = Path.GetTempFileName();

        public S3Tests()
        {
            s3 = new S3Stub(0);
            s3.Start();
            // These variables apply to the whole process, so each test's stub replaces the
            // endpoint left by the test before it.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", s3.BaseUrl);
            Environment.SetEnvironmentVariable("AWS_REGION", "us-east-1");
            settings = new S3Settings()
            {
                BucketName = "bucket",
                ChunkSize = ChunkSize,
                ConcurrentUploads = 2,
                Credentials = new Credentials() { AccessKeyId = "AKIDEXAMPLEKEY0001", SecretAccessKey = "secret", SessionToken = "token" }
            };
            File.WriteAllBytes(path, bytes);
        }

        public void Dispose()
        {
            s3.Dispose();
        }

        [Fact]
        public void MultipartUploadLeavesTheFileInS3()
        {
            S3ApiWrapper upload = S3ApiWrapper.CreateS3ApiWrapperClient(settings, "new-file", path);
            long reported = 0;
            for (int part = 1; part <= 3; part++)
            {
                // Each part starts at (part − 1) × 100000, computed as a long: 0, 100000 and
                // 200000.
                upload.UploadPart(part, (part - 1) * (long)ChunkSize, (s, e) => reported = Math.Max(reported, e.TransferredBytes));
            }
            Assert.Equal(3, upload.UploadedChunks);
            // The highest value reported is 100000, not 250000, so TransferredBytes counts within
            // one part, not across the upload.
            Assert.Equal(ChunkSize, reported);
            upload.CompleteUpload();
            // CompleteUpload joins the parts, so the object now equals the whole file.
            Assert.Equal(bytes, s3.GetObject("bucket", "new-file"));

            upload.DeleteObject();
            Assert.Null(s3.GetObject("bucket", "new-file"));
            upload.Dispose();
        }

        [Fact]
        public void ResumedUploadSkipsThePartsAlreadyThere()
        {
            S3ApiWrapper first = S3ApiWrapper.CreateS3ApiWrapperClient(settings, "resumed", path);
            first.UploadPart(1, 0, (s, e) => { });
            // Parts 1 and 3 are uploaded and part 2 is left out, so the resume below has a gap to
            // fill.
            first.UploadPart(3, 2L * ChunkSize, (s, e) => { });
            first.Dispose();

            // Passing the first upload's UploadId makes the new wrapper continue that upload and
            // find the parts already stored.
            S3ApiWrapper resumed = S3ApiWrapper.CreateS3ApiWrapperClient(settings, "resumed", path, first.UploadId);
            Assert.Equal(2, resumed.UploadedChunks);
            // The stored parts are 100000 bytes for part 1 and 250000 − 200000 = 50000 for part 3,
            // making 150000.
            Assert.Equal(ChunkSize + bytes.Length - 2L * ChunkSize, resumed.UploadedTotalBytes);

            int progressCalls = 0;
            for (int part = 1; part <= 3; part++)
            {
                resumed.UploadPart(part, (part - 1) * (long)ChunkSize, (s, e) => progressCalls++);
            }
            // The count ends at 3, not 5, so parts 1 and 3 are not counted again when all three
            // are asked for.
            Assert.Equal(3, resumed.UploadedChunks);
            Assert.True(progressCalls > 0);
            resumed.CompleteUpload();
            Assert.Equal(bytes, s3.GetObject("bucket", "resumed"));
            resumed.Dispose();
        }
    
        [Fact]
        public void TransferSentThroughS3BecomesAvailable()
        {
            // This service is given the S3 stub, so it can check S3 for the file; port 0 picks a
            // free port.
            using (TbfService service = new TbfService(StubData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubdata.xml")), 0, s3))
            {
                service.Start();
                TbfApiWrapper api = ServiceFixture.SignIn(service);
                TransferDetailResponse created = api.CreateTransferAndFiles(new CreateTransferRequest()
                {
                    TransferRequest = new TransferRequest() { Title = "s3" },
                    Files = new List<FileRequest>() { new FileRequest() { Name = "s3.bin", Size = bytes.Length } }
                }).Response;
                // The settings are taken from the create response, as a client would get them
                // after creating a transfer.
                S3Settings handedOut = new S3Settings() { BucketName = created.S3Bucket, Credentials = created.S3Credentials, ChunkSize = created.S3ChunkSize, ConcurrentUploads = created.S3ConcurrentUploads };
                Guid fileId = created.Files[0].FileId;

                // A file that is not in S3 yet keeps the transfer incomplete.
                api.FinalizeFile(created.TransferId, fileId);
                // FinalizeFile is called before any upload, and the transfer stays Incomplete
                // because the object is not in S3 yet.
                Assert.Equal(TransferStatus.Incomplete, api.FinalizeTransfer(created.TransferId, false, false).Response.TransferStatus);

                // The object key is the file's id, and the service later finds the upload under
                // that key.
                S3ApiWrapper upload = S3ApiWrapper.CreateS3ApiWrapperClient(handedOut, fileId.ToString(), path);
                upload.UploadPart(1, 0, (s, e) => { });
                upload.CompleteUpload();
                upload.Dispose();

                Assert.True(api.FinalizeFile(created.TransferId, fileId).Success);
                // After the upload the same two calls succeed and the transfer becomes Available.
                Assert.Equal(TransferStatus.Available, api.FinalizeTransfer(created.TransferId, false, false).Response.TransferStatus);
            }
        }
    }
}
