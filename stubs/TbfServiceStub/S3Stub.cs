// Stand-in for Amazon S3 (stubs/): the multipart-upload calls that S3ApiWrapper makes, path-style
// (/{bucket}/{key}), in memory. Signatures are not checked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace TbfServiceStub
{
    public class S3Stub : StubHost
    {
        private static readonly XNamespace S3 = "http://s3.amazonaws.com/doc/2006-03-01/";

        private class MultipartUpload
        {
            public string Bucket;
            public string Key;
            public SortedDictionary<int, byte[]> Parts = new SortedDictionary<int, byte[]>();
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, byte[]> objects = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, MultipartUpload> uploads = new Dictionary<string, MultipartUpload>();

        public S3Stub(int port) : base(port)
        {
        }

        /// <summary>
        /// The object's bytes, or null when there is none.
        /// </summary>
        public byte[] GetObject(string bucket, string key)
        {
            lock (sync)
            {
                byte[] bytes;
                return objects.TryGetValue(bucket + "/" + key, out bytes) ? bytes : null;
            }
        }

        protected override StubReply Fail(Exception e)
        {
            return ErrorReply(500, "InternalError", e.Message);
        }

        protected override StubReply Handle(HttpListenerRequest request, byte[] body)
        {
            string[] path = request.Url.AbsolutePath.TrimStart('/').Split(new[] { '/' }, 2);
            if (path.Length < 2)
            {
                return ErrorReply(400, "InvalidRequest", "A bucket and a key are needed.");
            }
            string bucket = path[0];
            string key = Uri.UnescapeDataString(path[1]);
            Dictionary<string, string> query = request.Url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : string.Empty);
            string method = request.HttpMethod;

            lock (sync)
            {
                // Real S3 treats DELETE with an uploadId as aborting that multipart upload; this
                // stub ignores uploadId, removes any stored object under the key and leaves the
                // upload open.
                if (method == "DELETE")
                {
                    objects.Remove(bucket + "/" + key);
                    return new StubReply() { Status = 204 };
                }
                if (method == "POST" && query.ContainsKey("uploads"))
                {
                    string newId = Guid.NewGuid().ToString("N");
                    uploads[newId] = new MultipartUpload() { Bucket = bucket, Key = key };
                    return XmlReply(new XElement(S3 + "InitiateMultipartUploadResult",
                        new XElement(S3 + "Bucket", bucket), new XElement(S3 + "Key", key), new XElement(S3 + "UploadId", newId)));
                }

                string uploadId;
                MultipartUpload upload;
                // Requests without a known uploadId end here, so a plain GET or PUT of an object
                // gives NoSuchUpload rather than reading or storing the object as S3 would.
                if (!query.TryGetValue("uploadId", out uploadId) || !uploads.TryGetValue(uploadId, out upload) || upload.Bucket != bucket || upload.Key != key)
                {
                    return ErrorReply(404, "NoSuchUpload", "The specified upload does not exist.");
                }

                if (method == "PUT" && query.ContainsKey("partNumber"))
                {
                    byte[] part = (request.Headers["X-Amz-Content-SHA256"] ?? string.Empty).StartsWith("STREAMING-") ? DecodeAwsChunked(body) : body;
                    upload.Parts[int.Parse(query["partNumber"])] = part;
                    StubReply reply = new StubReply();
                    reply.Headers["ETag"] = ETag(part);
                    return reply;
                }
                if (method == "GET")
                {
                    return ListParts(upload, uploadId, query);
                }
                if (method == "POST")
                {
                    // Unlike S3, part numbers are sorted rather than required in ascending order,
                    // listed ETags are not compared, and no minimum part size applies, so
                    // completions S3 rejects with InvalidPartOrder, InvalidPart or EntityTooSmall
                    // succeed here.
                    List<int> partNumbers = XElement.Parse(Encoding.UTF8.GetString(body)).Descendants()
                        .Where(e => e.Name.LocalName == "PartNumber").Select(e => int.Parse(e.Value)).OrderBy(n => n).ToList();
                    if (partNumbers.Count == 0 || partNumbers.Exists(n => !upload.Parts.ContainsKey(n)))
                    {
                        return ErrorReply(400, "InvalidPart", "One or more of the specified parts could not be found.");
                    }
                    byte[] whole = partNumbers.SelectMany(n => upload.Parts[n]).ToArray();
                    objects[bucket + "/" + key] = whole;
                    uploads.Remove(uploadId);
                    // The ETag is the MD5 of the whole object; S3 gives a multipart object the MD5
                    // of its parts' MD5s with a -N part-count suffix.
                    return XmlReply(new XElement(S3 + "CompleteMultipartUploadResult",
                        new XElement(S3 + "Location", BaseUrl + "/" + bucket + "/" + key), new XElement(S3 + "Bucket", bucket),
                        new XElement(S3 + "Key", key), new XElement(S3 + "ETag", ETag(whole))));
                }
                return ErrorReply(405, "MethodNotAllowed", "The method is not allowed here.");
            }
        }

        /// <summary>
        /// One page of parts after part-number-marker, at most max-parts long (1000 by default).
        /// </summary>
        private StubReply ListParts(MultipartUpload upload, string uploadId, Dictionary<string, string> query)
        {
            string value;
            int marker = query.TryGetValue("part-number-marker", out value) && value != string.Empty ? int.Parse(value) : 0;
            int maxParts = query.TryGetValue("max-parts", out value) ? int.Parse(value) : 1000;
            List<KeyValuePair<int, byte[]>> after = upload.Parts.Where(p => p.Key > marker).ToList();
            List<KeyValuePair<int, byte[]>> page = after.Take(maxParts).ToList();

            XElement result = new XElement(S3 + "ListPartsResult",
                new XElement(S3 + "Bucket", upload.Bucket), new XElement(S3 + "Key", upload.Key), new XElement(S3 + "UploadId", uploadId),
                new XElement(S3 + "PartNumberMarker", marker),
                new XElement(S3 + "NextPartNumberMarker", page.Count > 0 ? page.Last().Key : marker),
                new XElement(S3 + "MaxParts", maxParts),
                new XElement(S3 + "IsTruncated", after.Count > page.Count ? "true" : "false"));
            foreach (KeyValuePair<int, byte[]> part in page)
            {
                // LastModified is the time of the listing, not of the part's upload as in S3.
                result.Add(new XElement(S3 + "Part",
                    new XElement(S3 + "PartNumber", part.Key),
                    new XElement(S3 + "LastModified", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")),
                    new XElement(S3 + "ETag", ETag(part.Value)),
                    new XElement(S3 + "Size", part.Value.Length)));
            }
            return XmlReply(result);
        }

        /// <summary>
        /// A signed streaming body is a series of "size-in-hex;chunk-signature=...\r\n" lines, each
        /// followed by that many bytes and "\r\n", ending with a chunk of size 0 and any trailers.
        /// </summary>
        private static byte[] DecodeAwsChunked(byte[] body)
        {
            MemoryStream decoded = new MemoryStream();
            int position = 0;
            while (position < body.Length)
            {
                int lineEnd = position;
                while (lineEnd + 1 < body.Length && !(body[lineEnd] == '\r' && body[lineEnd + 1] == '\n'))
                {
                    lineEnd++;
                }
                string sizeLine = Encoding.ASCII.GetString(body, position, lineEnd - position);
                int size = Convert.ToInt32(sizeLine.Split(';')[0].Trim(), 16);
                if (size == 0)
                {
                    break;
                }
                position = lineEnd + 2;
                decoded.Write(body, position, size);
                position += size + 2;
            }
            return decoded.ToArray();
        }

        private static string ETag(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                return "\"" + BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", string.Empty).ToLowerInvariant() + "\"";
            }
        }

        private static StubReply XmlReply(XElement element)
        {
            return new StubReply() { Body = Encoding.UTF8.GetBytes(new XDocument(element).ToString()) };
        }

        private static StubReply ErrorReply(int status, string code, string message)
        {
            return new StubReply() { Status = status, Body = Encoding.UTF8.GetBytes(new XElement("Error", new XElement("Code", code), new XElement("Message", message)).ToString()) };
        }
    }
}
