/*
 * Wraps a single HTTP exchange with the service on top of WebRequest. The caller sets the payload,
 * content type, headers, credentials and proxy choice, may write a body through GetRequestStream,
 * then calls Execute. InitWebRequest builds the underlying request once, on the first
 * GetRequestStream or Execute, so any setting changed after that point no longer reaches the wire.
 * Execute sends the request, unwraps a gzip or deflate reply, reads the whole body into a string
 * and keeps the response so the status properties and headers stay readable until Dispose resets
 * everything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace Telrino.TBF.ApiClient
{
    /// <summary>
    /// Thrown by ZipHelper when asked for a compression level outside -1 and 0 to 9.
    /// </summary>
    public class ZipException : Exception
    {
        public ZipException(string Message) : base(Message)
        { }
    }

    public enum ProxyType 
    {
        Default,
        None,
        Custom
    }

    public enum TbfRequestType
    {
        GET,
        POST,
        PUT,
        DELETE
    }

    public enum ResponseErrorCode
    {
        None,
        BadRequest,
        FileDownloadNotAuthorized,
        NetworkFailure,
        UnexpectedServerError
    }

    /// <summary>
    /// Values for TbfCredentials.ApiVersion, which InitCredentials sends in the X-Tbf-Api-Version
    /// header.
    /// </summary>
    public static class TbfApiVersion
    {
        public const string ApiVersion1_0 = "1.0";
        public const string ApiVersion1_1 = "1.1";
        public const string ApiVersion1_2 = "1.2";
        public const string ApiVersion1_3 = "1.3";
    }

    /// <summary>
    /// Header and query parameter names and formats for the service; in this class the token, key,
    /// version and status code headers and the default content type are used.
    /// </summary>
    public static class TbfHeader
    {
        public const string ContentOverrideHeader = "X-Upload-Content-Type";
        public const string ContentLengthOverrideHeader = "X-Upload-Content-Length";
        public const string TransferIdHeader = "X-Tbf-Transfer-Id";

        public const string TbfDeveloperKey = "X-Tbf-Api-Key";
        public const string TbfApiToken = "X-Tbf-Api-Token";
        public const string TbfApiVersion = "X-Tbf-Api-Version";
        public const string TbfStatusCode = "X-Tbf-Status-Code";
        public const string TbfChunkSize = "X-Tbf-Chunk-Size";
        public const string TbfApiTokenQueryParam = "apitoken";
        public const string TbfApiKeyQueryParam = "apikey";
        public const string TbfApiVersionQueryParam = "apiversion";
        public const string TbfApiSendEmailFromMeQueryParam = "sendasme";

        public const string DefaultContentType = "application/xml;charset=utf-8";

        public const string ResumeIncompleteDescription = "Resume Incomplete";
        /// <summary>
        /// The status code paired with the Resume Incomplete description.
        /// </summary>
        public const int ResumeIncompleteCode = 308;
        public const string RangeHeader = "Range";
        /// <summary>
        /// Filled with the last byte index, so 1023 gives "0-1023".
        /// </summary>
        public const string RangeHeaderFormat = "0-{0}";
        public const string ContentRangeHeader = "Content-Range";
        /// <summary>
        /// Filled with first byte, last byte and total size, so 0, 1023 and 4096 give
        /// "0-1023/4096".
        /// </summary>
        public const string ContentRangeHeaderFormat = "{0}-{1}/{2}";
    }

    /// <summary>
    /// Service status codes as strings, for comparing against TbfRequest.TbfStatusCode.
    /// </summary>
    public static class TbfStatusCode
    {
        public const string AccountSuspended = "101";
        public const string AccountCancelled = "102";
        public const string EmailPasswordInvalid = "103";
        public const string ApiKeyInvalid = "104";
        public const string ApiTokenInvalid = "105";
        public const string UserInactive = "106";
        public const string AccountPlanInactive = "107";
        public const string AccountPlanDelinquent = "108";
        public const string UserNotConfirmed = "109";
        public const string UserSuspended = "110";
        public const string UserNoPassword = "111";

        public const string FileTooLarge = "201";
        public const string AccountOverQuota = "202";
        public const string TooManyRecipients = "203";
        public const string TransferTooLarge = "204";

        public const string PasswordConfirmMismatch = "301";
        public const string EmailAlreadyInUse = "302";
        public const string CouponInactiveNotFound = "303";
        public const string PlanRateInactiveNotFound = "304";
    }

    public class TbfRequest : IDisposable
    {
        /// <summary>
        /// Created once by InitWebRequest; null before that and again after Reset.
        /// </summary>
        private WebRequest webRequest;
        private WebResponse webResponse;
        private Uri uri;
        private TbfRequestType requestType;

        private Stream requestStream;
        private Stream responseStream;
        private StreamReader reader;

        private bool disposed;
        /// <summary>
        /// True when GetRequestStream ran before any payload was set, so InitPayload leaves
        /// ContentLength for the written body to decide.
        /// </summary>
        private bool callerWritesBody;

        private string responseFromServer;

        private Stopwatch stopwatch;

        /// <summary>
        /// Payload bytes from SetRequestPayload; InitPayload writes them into the request stream.
        /// </summary>
        private byte[] byteArray;

        private TbfCredentials credentials;

        private string contentType;
        /// <summary>
        /// Holds the payload's byte count until Execute gets a reply, then the reply's
        /// Content-Length, which HttpWebResponse reports as -1 when the header is absent.
        /// </summary>
        private long contentLength;

        private bool useSSL = false;

        private Dictionary<string, string> customHeaders;

        private string accept = TbfHeader.DefaultContentType;
        private bool compressResponse = true;
        private bool throwWebExceptions;
        private bool useDefaultProxy = true;
        private IWebProxy customProxy;

        public Uri Uri
        {
            get { return uri; }
        }

        public TbfCredentials Credentials
        {
            get { return credentials; }
            set { credentials = value; }
        }


        /// <summary>
        /// Setting null makes the getter fall back to the default XML content type.
        /// </summary>
        public string ContentType
        {
            get
            {
                if (contentType != null)
                {
                    return contentType;
                }
                else
                {
                    return TbfHeader.DefaultContentType;
                }
            }
            set { contentType = value; }
        }

        public long ContentLength
        {
            get { return contentLength; }
        }

        public bool UseSSL
        {
            get { return useSSL; }
            set { useSSL = value; }
        }

        /// <summary>
        /// Created empty on first read; its entries are copied onto the request only when it is
        /// built.
        /// </summary>
        public Dictionary<string, string> CustomHeaders
        {
            get
            {
                if (customHeaders == null)
                    customHeaders = new Dictionary<string, string>();

                return customHeaders;
            }
            set { customHeaders = value; }
        }

        /// <summary>
        /// A null value sends no Accept header.
        /// </summary>
        public string Accept
        {
            get { return accept; }
            set { accept = value; }
        }

        /// <summary>
        /// False sends no Accept-Encoding, so the reply comes back uncompressed.
        /// </summary>
        public bool CompressResponse
        {
            get { return compressResponse; }
            set { compressResponse = value; }
        }

        /// <summary>
        /// When true, an HTTP error reply throws its WebException out of Execute; the reply's
        /// status stays readable afterwards.
        /// </summary>
        public bool ThrowWebExceptions
        {
            get { return throwWebExceptions; }
            set { throwWebExceptions = value; }
        }

        /// <summary>
        /// When false, CustomProxy is used instead, and a null CustomProxy means no proxy.
        /// </summary>
        public bool UseDefaultProxy
        {
            get { return useDefaultProxy; }
            set { useDefaultProxy = value; }
        }

        public IWebProxy CustomProxy
        {
            get { return customProxy; }
            set { customProxy = value; }
        }

        /// <summary>
        /// The service's own status code from the reply's X-Tbf-Status-Code header, or null when
        /// the reply has none.
        /// </summary>
        public string TbfStatusCode
        {
            get { return webResponse != null ? webResponse.Headers[TbfHeader.TbfStatusCode] : null; }
        }

        /// <summary>
        /// Null until a response exists.
        /// </summary>
        public HttpStatusCode? HttpStatusCode
        {
            get
            {
                HttpWebResponse httpResponse = webResponse as HttpWebResponse;
                return httpResponse != null ? httpResponse.StatusCode : (HttpStatusCode?)null;
            }
        }

        public string HttpStatusDescription
        {
            get
            {
                HttpWebResponse httpResponse = webResponse as HttpWebResponse;
                return httpResponse != null ? httpResponse.StatusDescription : null;
            }
        }

        /// <summary>
        /// The status enum's name, so a 404 reply gives "NotFound"; null before a response exists.
        /// </summary>
        public string StatusCode
        {
            get
            {
                if (webResponse != null)
                    return (webResponse as HttpWebResponse).StatusCode.ToString();
                else
                    return null;
            }
        }

        /// <summary>
        /// Only records the target; no network request is created until GetRequestStream or
        /// Execute.
        /// </summary>
        public TbfRequest(Uri uri, TbfRequestType requestType)
        {
            this.uri = uri;
            this.requestType = requestType;
        }

        public TbfRequest(Uri uri, TbfRequestType requestType, string contentType)
        {
            this.uri = uri;
            this.requestType = requestType;
            this.ContentType = contentType;
        }

        /// <summary>
        /// Must run before the request is built, since InitPayload reads the bytes then.
        /// </summary>
        public void SetRequestPayload(string payload)
        {
            // Create POST data and convert it to a byte array.
            UTF8Encoding encoding = new UTF8Encoding();
            byteArray = encoding.GetBytes(payload);

            // Counts bytes, not characters: "é" is one character but two UTF-8 bytes.
            contentLength = byteArray.Length;
        }

        public void SetRequestPayload(byte[] payload)
        {
            byteArray = payload;

            contentLength = byteArray.Length;
        }

        /// <summary>
        /// Needs a response to exist; a header the reply lacks gives null.
        /// </summary>
        public string GetResponseHeader(string header)
        {
            string headerValue = webResponse.Headers.Get(header);
            return headerValue;
        }

        /// <summary>
        /// Diagnostic text of the built request; empty before InitWebRequest has run.
        /// </summary>
        public string GetRequestString()
        {
            if (webRequest == null)
                return String.Empty;

            StringBuilder tempStr = new StringBuilder();

            tempStr.AppendLine("URI: " + uri.ToString());
            tempStr.AppendLine("METHOD: " + requestType);
            tempStr.AppendLine();

            tempStr.AppendLine("HEADERS");

            foreach (string key in webRequest.Headers.AllKeys)
            {
                tempStr.AppendLine(key + "\t" + webRequest.Headers[key]);
            }

            tempStr.AppendLine();

            tempStr.AppendLine("CUSTOM HEADERS");

            // Custom headers appear here a second time, since InitWebRequest also copied them into
            // the request headers listed above.
            foreach (string key in this.CustomHeaders.Keys)
            {
                tempStr.AppendLine(key + "\t" + this.CustomHeaders[key]);
            }

            tempStr.AppendLine();

            return tempStr.ToString();

        }

        /// <summary>
        /// Diagnostic text of the reply, including the body Execute read; empty before any
        /// response.
        /// </summary>
        public string GetResponseString()
        {
            if (webResponse == null)
                return String.Empty;

            StringBuilder tempStr = new StringBuilder();

            tempStr.AppendLine("URI: " + uri.ToString());
            tempStr.AppendLine("STATUS CODE: " + StatusCode);
            tempStr.AppendLine("STATUS DESCR: " + (webResponse as HttpWebResponse).StatusDescription);
            tempStr.AppendLine();

            tempStr.AppendLine("HEADERS");

            foreach (string key in webResponse.Headers.AllKeys)
            {
                tempStr.AppendLine(key + "\t" + webResponse.Headers[key]);
            }

            tempStr.AppendLine();

            tempStr.AppendLine("RETURN DATA");

            tempStr.AppendLine(responseFromServer == null ? String.Empty : responseFromServer);

            return tempStr.ToString();
        }

        /// <summary>
        /// Builds the request first if needed. The caller must finish writing the body before
        /// Execute, which closes this stream. Without a payload set first, the caller writes the
        /// body and its length is taken from what was written.
        /// </summary>
        public virtual Stream GetRequestStream()
        {
            // Set before InitWebRequest because InitPayload, called from there, reads this flag.
            callerWritesBody = byteArray == null;
            InitWebRequest();

            requestStream = webRequest.GetRequestStream();

            return requestStream;
        }

        public virtual Stream GetResponseStream()
        {
            return responseStream;
        }

        protected virtual void InitWebRequest()
        {
            // Only the first call builds anything; later calls return at once, and with a null URI
            // nothing is built.
            if ((webRequest == null) && (uri != null))
            {
                if (this.UseSSL)
                {

                    // The rebuilt URI keeps only host, path and query, so any explicit port is
                    // dropped along with the old scheme.
                    if (!uri.Scheme.ToLower().Equals("https"))
                    {
                        uri = new Uri("https://" + uri.Host + uri.PathAndQuery);
                    }

                }

                webRequest = WebRequest.Create(uri);
                // Ten minutes, in milliseconds.
                webRequest.Timeout = 600000;
                webResponse = null;

                if (webRequest == null)
                {
                    throw new OutOfMemoryException("Could not create a new Webrequest");
                }
                else
                {
                    HttpWebRequest httpRequest = (webRequest as HttpWebRequest);

                    // Method, content type, Accept and custom headers are applied only when the
                    // request is HTTP.
                    if (httpRequest != null)
                    {
                        httpRequest.Method = requestType.ToString();
                        httpRequest.ContentType = this.ContentType;
                        if (this.Accept != null)
                        {
                            httpRequest.Accept = this.Accept;
                        }

                        if (customHeaders != null && customHeaders.Count > 0)
                        {
                            foreach (string key in this.CustomHeaders.Keys)
                            {
                                webRequest.Headers.Add(key, this.CustomHeaders[key]);
                            }
                        }
                    }

                    // With the default proxy chosen, the request's own proxy setting is left as it
                    // is.
                    if (!this.UseDefaultProxy)
                    {
                        webRequest.Proxy = this.CustomProxy;
                    }

                    // Advertises compression; Execute later wraps the reply in the matching
                    // decompression stream.
                    if (this.CompressResponse)
                    {
                        webRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");
                    }

                    // Headers come before the payload because once the request stream is open the
                    // headers can no longer be changed.
                    InitCredentials();

                    InitPayload();
                }
            }
        }

        protected void InitPayload()
        {
            // GetRequestStream re-enters InitWebRequest, which returns at once because webRequest
            // is already set, then opens the stream these bytes are written to.
            if (byteArray != null)
            {
                // Get the request stream.
                Stream dataStream = GetRequestStream();

                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);
            }
            else if (!callerWritesBody)
            {
                // With no body at all, the declared length is contentLength, which is 0 when no
                // payload was set.
                webRequest.ContentLength = contentLength;
            }
        }

        /// <summary>
        /// Adds a header for each of token, key and version that has a value; without credentials
        /// no header is added.
        /// </summary>
        protected virtual void InitCredentials()
        {
            if (this.Credentials != null && this.Credentials.ApiToken != Guid.Empty)
            {
                webRequest.Headers.Add(TbfHeader.TbfApiToken, Credentials.ApiToken.ToString());
            }

            if (this.Credentials != null && this.Credentials.ApiKey != Guid.Empty)
            {
                webRequest.Headers.Add(TbfHeader.TbfDeveloperKey, Credentials.ApiKey.ToString());
            }

            if (this.Credentials != null && !string.IsNullOrEmpty(this.Credentials.ApiVersion))
            {
                webRequest.Headers.Add(TbfHeader.TbfApiVersion, Credentials.ApiVersion);
            }
        }

        /// <summary>
        /// Returns the reply body, or null when no HTTP reply arrived. With ThrowWebExceptions
        /// false, an error reply's body is returned just like a success.
        /// </summary>
        public virtual string Execute()
        {
            stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                InitWebRequest();

                // Closing the stream ends the body before the reply is requested.
                if (requestStream != null)
                    requestStream.Close();

                webResponse = webRequest.GetResponse();
            }
            catch (WebException e)
            {
                // Display the exception.
                Console.WriteLine(e.Message);

                // The error reply, such as a 404, or null for failures where no reply came back.
                webResponse = e.Response;

                if (this.ThrowWebExceptions)
                {
                    throw;
                }
            }

            if (webResponse != null)
            {
                responseStream = webResponse.GetResponseStream();
            }

            HttpWebResponse httpResponse = webResponse as HttpWebResponse;

            if (httpResponse != null)
            {

                // Gzip is checked first, so a reply naming both is treated as gzip.
                if (httpResponse.ContentEncoding.ToLower().Contains("gzip"))
                {
                    responseStream = new GZipStream(responseStream, CompressionMode.Decompress);
                }
                else if (httpResponse.ContentEncoding.ToLower().Contains("deflate"))
                {
                    responseStream = new DeflateStream(responseStream, CompressionMode.Decompress);
                }

                contentLength = httpResponse.ContentLength;
                httpResponse = null;

                reader = new StreamReader(responseStream);
                // Reads the whole body into memory; afterwards GetResponseStream returns a stream
                // already read to its end.
                responseFromServer = reader.ReadToEnd();

                stopwatch.Stop();

                Console.WriteLine(String.Format("{0} ms", stopwatch.ElapsedMilliseconds));

                return responseFromServer;
            }

            return null;
        }



        /// <summary>
        /// Closes the reader and reply stream, then Reset closes the response, after which the
        /// status properties return null.
        /// </summary>
        public void Dispose()
        {
            if (reader != null)
            {
                reader.Close();
            }

            if (responseStream != null)
            {
                responseStream.Close();
            }

            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void  Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Reset();

                    disposed = true;
                }
            }
        }

        /// <summary>
        /// Clears the request and response so nothing of this exchange stays referenced.
        /// </summary>
        protected virtual void Reset()
        {
            requestStream = null;
            reader = null;
            webRequest = null;
            if (webResponse != null)
                webResponse.Close();
            webResponse = null;
        }
    }
}
