/*
 * Drives an Amazon S3 multipart upload of one local file, stored under the file id as the object
 * key. CreateS3ApiWrapperClient builds the client and either starts a new multipart upload or,
 * given an upload id, lists the parts already on S3. UploadPart then sends chunks, skipping part
 * numbers already present, and collects each response. CompleteUpload merges both lists into
 * sorted part ETags to assemble the object. Dispose releases the S3 client.
 */
using System;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using System.Collections.Generic;
using System.Linq;

namespace Telrino.TBF.ApiClient
{
    public class S3ApiWrapper
    {
        private AmazonS3Client s3Client;
        /// <summary>
        /// Responses for parts sent by this instance. Entries are added under a lock because
        /// UploadPart calls may overlap.
        /// </summary>
        private List<UploadPartResponse> uploadResponses;
        /// <summary>
        /// Parts found on S3 when resuming. Only GetUploadedParts fills this list.
        /// </summary>
        private List<PartDetail> uploadedParts;
        private string bucketName;
        private string fileId;
        private string filePath;
        private int chunkSize;

        private string uploadId;

        public string UploadId
        {
            get
            {
                return uploadId;
            }
        }

        public long UploadedTotalBytes
        {
            get
            {
                // Sums only the parts listed at resume, because entries in uploadResponses are not
                // counted here.
                return uploadedParts.Sum(part => part.Size);
            }
        }

        public int UploadedChunks
        {
            get
            {
                // Counts both resumed parts and parts sent in this session.
                return uploadedParts.Count + uploadResponses.Count;
            }
        }

        public S3ApiWrapper()
        {
            uploadedParts = new List<PartDetail>();
            uploadResponses = new List<UploadPartResponse>();
        }

        private void GetUploadedParts()
        {
            ListPartsRequest request = new ListPartsRequest()
            {
                BucketName = bucketName,
                Key = fileId,
                UploadId = uploadId
            };

            ListPartsResponse response = null;

            // Pages through ListParts: each page's NextPartNumberMarker becomes the next request's
            // marker until IsTruncated is false.
            do
            {
                response = s3Client.ListParts(request);
                uploadedParts.AddRange(response.Parts);
                request.PartNumberMarker = response.NextPartNumberMarker.ToString();

            } while(response.IsTruncated);

        }

        public void UploadPart(int partNumber, long filePosition, EventHandler<StreamTransferProgressArgs> uploadProgressEvent)
        {
            // A part number already in either list is skipped. For example, if a resume finds
            // parts 1–3, calls for parts 1 to 5 upload only 4 and 5.
            if (!uploadedParts.Exists(part => part.PartNumber == partNumber) &&
                !uploadResponses.Exists(response => response.PartNumber == partNumber))
            {
                // Reads chunkSize bytes of filePath starting at filePosition. With no timeout, a
                // slow large part is not cut off.
                var uploadRequest = new UploadPartRequest()
                {
                    BucketName = bucketName,
                    Key = fileId,
                    UploadId = uploadId,
                    PartSize = chunkSize,
                    FilePath = filePath,
                    PartNumber = partNumber,
                    FilePosition = filePosition,
                    Timeout = System.Threading.Timeout.InfiniteTimeSpan
                };

                uploadRequest.StreamTransferProgress += uploadProgressEvent;
                var res = s3Client.UploadPart(uploadRequest);

                // List<T> is not thread-safe, so adds from overlapping calls are serialized on the
                // wrapper.
                lock(this)
                {
                    uploadResponses.Add(res);
                }
            }
        }

        public void CompleteUpload()
        {
            // S3 needs every part's ETag to finish the upload, so parts from before the resume and
            // parts from this session are combined.
            var partETags = uploadedParts.Select(part => new PartETag() { ETag = part.ETag, PartNumber = part.PartNumber }).ToList();
            partETags.AddRange(uploadResponses.Select(response => new PartETag() { ETag = response.ETag, PartNumber = response.PartNumber }));
            // PartETag sorts by part number, which gives the ascending order S3 expects.
            partETags.Sort();

            var compRequest = new CompleteMultipartUploadRequest()
            {
                BucketName = bucketName,
                Key = fileId,
                UploadId = uploadId,
                PartETags = partETags
            };

            s3Client.CompleteMultipartUpload(compRequest);
        }

        public void DeleteObject()
        {
            // Removes the object stored under the file id key.
            var request = new DeleteObjectRequest()
            {
                BucketName = bucketName,
                Key = fileId
            };

            s3Client.DeleteObject(request);
        }

        public void Dispose()
        {
            s3Client.Dispose();
        }

        public static S3ApiWrapper CreateS3ApiWrapperClient(S3Settings s3Settings, string fileId, string filePath, string uploadId = null)
        {
            // Builds session credentials from the access key, secret and session token in
            // S3Settings.
            var credentials = new Amazon.Runtime.SessionAWSCredentials(s3Settings.Credentials.AccessKeyId, s3Settings.Credentials.SecretAccessKey, s3Settings.Credentials.SessionToken);

            S3ApiWrapper s3ApiWrapper = new S3ApiWrapper();
            s3ApiWrapper.fileId = fileId;
            s3ApiWrapper.filePath = filePath;
            s3ApiWrapper.bucketName = s3Settings.BucketName;
            s3ApiWrapper.chunkSize = s3Settings.ChunkSize;
            s3ApiWrapper.s3Client = new AmazonS3Client(credentials);

            // ReducedRedundancy in the settings selects the storage class. Otherwise the object is
            // stored as Standard.
            var initRequest = new InitiateMultipartUploadRequest()
            {
                BucketName = s3Settings.BucketName,
                Key = fileId,
                StorageClass = s3Settings.ReducedRedundancy ? S3StorageClass.ReducedRedundancy : S3StorageClass.Standard
            };

            try
            {
                //if were are resuming an upload that we don't have the upload id for, create a new multipart upload
                if (uploadId == null)
                {
                    s3ApiWrapper.uploadId = s3ApiWrapper.s3Client.InitiateMultipartUpload(initRequest).UploadId;
                }
                else
                {
                    s3ApiWrapper.uploadId = uploadId;
                    // Resuming reuses the given upload id and loads its existing parts so
                    // UploadPart can skip them.
                    s3ApiWrapper.GetUploadedParts();
                }
            }
            catch
            {
                // The caller never gets this wrapper, so its client is disposed here.
                s3ApiWrapper.Dispose();
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }

            return s3ApiWrapper;
        }
    }
}
