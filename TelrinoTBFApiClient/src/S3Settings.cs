/*
 * Settings read when creating an S3ApiWrapper: the bucket name, the storage class flag, STS
 * session credentials and the part size in bytes.
 */
using Amazon.SecurityToken.Model;

namespace Telrino.TBF.ApiClient
{
    public class S3Settings
    {
        public string BucketName { get; set; }
        public bool ReducedRedundancy { get; set; }
        public Credentials Credentials { get; set; }
        public int ChunkSize { get; set; }
        public int ConcurrentUploads { get; set; }
    }
}
