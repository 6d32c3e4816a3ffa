// Stand-in for the file-transfer web service at WebApiUrl (stubs/): it serves every URL that
// TbfApiWrapper calls, in memory, speaking the XML that SerializerUtil writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Amazon.SecurityToken.Model;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.ApiClient.Utilities;

namespace TbfServiceStub
{
    /// <summary>
    /// Keeps sessions, transfers and files in memory and answers by method and path: downloads,
    /// versions.xml and the installer need no token, while the rest run under one lock, where login
    /// and crash reports skip the token check and others need a session token from Login. A file
    /// gets its bytes by Content-Range chunks sent to its upload URL or, with an S3Stub, from the
    /// object under its file id at finalize. Finalizing an Incomplete transfer whose files are all
    /// complete makes it Available, which shows it to recipients, counts it in storage and lets
    /// DownloadUrl give out a URL with the file's DownloadKey.
    /// </summary>
    public class StubFile
    {
        public FileDetailResponse Detail;
        public StubTransfer Transfer;
        public MemoryStream Bytes = new MemoryStream();
        public string DownloadKey = Guid.NewGuid().ToString("N");
    }

    public class StubTransfer
    {
        public StubAccount Owner;
        public string Password;
        public TransferDetailResponse Detail;
    }

    public class TbfService : StubHost
    {
        private const string S3Bucket = "tbf-stub";
        /// <summary>
        /// The installer stand-in offered with the Windows client version, beside the program.
        /// </summary>
        private const string InstallerName = "TelrinoTBFSetup.cmd";

        private readonly StubData data;
        private readonly S3Stub s3;
        private readonly object sync = new object();
        private readonly Dictionary<Guid, StubAccount> sessions = new Dictionary<Guid, StubAccount>();
        private readonly List<StubTransfer> transfers = new List<StubTransfer>();
        private readonly Dictionary<Guid, StubFile> files = new Dictionary<Guid, StubFile>();

        /// <summary>
        /// The crash data of every crash report filed, oldest first.
        /// </summary>
        public List<string> CrashReports { get; private set; }

        /// <summary>
        /// With an S3 stand-in, new transfers are handed S3 settings and their files go there.
        /// </summary>
        public TbfService(StubData data, int port, S3Stub s3 = null) : base(port)
        {
            this.data = data;
            this.s3 = s3;
            CrashReports = new List<string>();
        }

        protected override StubReply Fail(Exception e)
        {
            return Error(500, null, "Internal server error.");
        }

        protected override StubReply Handle(HttpListenerRequest request, byte[] body)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string method = request.HttpMethod;
            Match m;

            if (method == "GET" && (m = Regex.Match(path, "^/download/([0-9a-f-]+)/([0-9a-f]+)$")).Success)
            {
                return Download(request, Guid.Parse(m.Groups[1].Value), m.Groups[2].Value);
            }

            if (method == "GET" && path == "/versions.xml")
            {
                return new StubReply() { Body = Encoding.UTF8.GetBytes(new XElement("VersionInfo",
                    new XElement("Title", "TransferBigFiles Desktop Client"), new XElement("Version", data.WindowsClientVersion),
                    new XElement("ReleaseDate", System.Xml.XmlConvert.ToString(DateTime.Today, System.Xml.XmlDateTimeSerializationMode.RoundtripKind)), new XElement("Url", InstallerUrl)).ToString()) };
            }
            if (method == "GET" && path == "/installer/" + InstallerName)
            {
                return new StubReply() { ContentType = "application/octet-stream", Body = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, InstallerName)) };
            }

            lock (sync)
            {
                if (method == "POST" && path == "/auth/login")
                {
                    return Login(Read<LoginRequest>(body));
                }
                if (method == "POST" && path == "/crash")
                {
                    CrashReports.Add(Read<CreateCrashRequest>(body).CrashData);
                    return Ok(new List<string>());
                }

                StubAccount user;
                Guid token;
                if (!Guid.TryParse(request.Headers[TbfHeader.TbfApiToken], out token) || !sessions.TryGetValue(token, out user))
                {
                    return Error(401, TbfStatusCode.ApiTokenInvalid, "The API token is invalid.");
                }

                if ((m = Regex.Match(path, "^/upload/([0-9a-f-]+)$")).Success)
                {
                    return Upload(user, Guid.Parse(m.Groups[1].Value), request, body);
                }
                if (method == "POST" && path == "/transfers")
                {
                    return CreateTransfer(user, Read<CreateTransferRequest>(body));
                }
                if (method == "GET" && path == "/transfers")
                {
                    return ListTransfers(user, request.QueryString["qry"] ?? string.Empty);
                }
                if (method == "POST" && (m = Regex.Match(path, "^/transfers/([0-9a-f-]+)/(finalize|cancel|expire|hide|recipients|files)$")).Success)
                {
                    return ChangeTransfer(user, Guid.Parse(m.Groups[1].Value), m.Groups[2].Value, body);
                }
                if (method == "POST" && (m = Regex.Match(path, "^/transfers/([0-9a-f-]+)/files/([0-9a-f-]+)/finalize$")).Success)
                {
                    return FinalizeFile(user, Guid.Parse(m.Groups[1].Value), Guid.Parse(m.Groups[2].Value));
                }
                if (method == "POST" && (m = Regex.Match(path, "^/files/([0-9a-f-]+)/download$")).Success)
                {
                    return DownloadUrl(user, Guid.Parse(m.Groups[1].Value), Read<DownloadUrlFileRequest>(body).TransferPassword);
                }
                if (method == "GET")
                {
                    switch (path)
                    {
                        case "/locations":
                            return Ok(data.Locations);
                        case "/recipients":
                            return Ok(transfers.Where(t => t.Owner == user)
                                .SelectMany(t => t.Detail.TransferRecipients)
                                .Select(r => r.Email).Distinct(StringComparer.OrdinalIgnoreCase)
                                .Select(email => new RecipientResponse() { Email = email }).ToList());
                        case "/user":
                            return Ok(new List<UserDetailResponse>() { new UserDetailResponse() { Name = user.Name, Email = user.Email, UploadSettings = user.UploadSettings } });
                        case "/account/currentplan":
                            return Ok(new List<PlanResponse>() { user.Plan });
                        case "/account/storage":
                            long used = StorageUsed(user);
                            StorageQuotaResponse quota = new StorageQuotaResponse() { UploadDeviceType = UploadDeviceType.Windows, StorageSpace = user.Plan.PlanStorageSpace, StorageUsed = used, StorageFree = user.Plan.PlanStorageSpace - used };
                            return Ok(new List<StorageResponse>() { new StorageResponse() { StorageQuotas = new List<StorageQuotaResponse>() { quota } } });
                        case "/upgrade/windowsclientversion":
                            return Ok(new List<WindowsAppVersionResponse>() { new WindowsAppVersionResponse() { VersionNumber = data.WindowsClientVersion, UpgradeUrl = InstallerUrl } });
                        case "/upgrade/cliclientversion":
                            return Ok(new List<CLIClientVersionResponse>() { new CLIClientVersionResponse() { VersionNumber = data.CliClientVersion } });
                    }
                }
                return Error(404, null, "No such resource.");
            }
        }

        private string InstallerUrl
        {
            get { return BaseUrl + "/installer/" + InstallerName; }
        }

        private StubReply Login(LoginRequest login)
        {
            StubAccount account = data.Accounts.Find(a => string.Equals(a.Email, login.Email, StringComparison.OrdinalIgnoreCase) && a.Password == login.Password);
            if (account == null)
            {
                return Error(401, TbfStatusCode.EmailPasswordInvalid, "The email or password is invalid.");
            }
            Guid token = Guid.NewGuid();
            sessions[token] = account;
            return Ok(new List<ApiTokenResponse>() { new ApiTokenResponse() { ApiTokenId = token, UserConfirmationCode = account.ConfirmationCode } });
        }

        private StubReply CreateTransfer(StubAccount user, CreateTransferRequest create)
        {
            TransferRequest request = create.TransferRequest;
            List<FileRequest> fileRequests = create.Files ?? new List<FileRequest>();
            List<RecipientRequest> recipients = create.Recipients ?? new List<RecipientRequest>();

            if (request.Password != request.ConfirmPassword)
            {
                return Error(400, TbfStatusCode.PasswordConfirmMismatch, "The passwords do not match.");
            }
            StubReply refusal = CheckRecipients(user, recipients.Count) ?? CheckFiles(user, fileRequests, 0);
            if (refusal != null)
            {
                return refusal;
            }

            StubTransfer transfer = new StubTransfer()
            {
                Owner = user,
                Password = string.IsNullOrEmpty(request.Password) ? null : request.Password,
                Detail = new TransferDetailResponse()
                {
                    TransferId = Guid.NewGuid(),
                    Title = request.Title ?? string.Empty,
                    SenderName = request.SenderName ?? user.Name,
                    SenderEmail = request.SenderEmail ?? user.Email,
                    ExpirationDateTime = request.ExpirationDateTime,
                    TransferStatus = TransferStatus.Incomplete,
                    TransferType = TransferType.Regular,
                    CreatedDateTime = DateTime.Now,
                    ShowInHistory = true,
                    UploadDeviceType = UploadDeviceType.Windows,
                    UploadDeviceId = request.UploadDeviceId,
                    PasswordProtected = !string.IsNullOrEmpty(request.Password),
                    Files = new List<FileDetailResponse>(),
                    TransferRecipients = recipients.Select(r => new TransferRecipientResponse() { Email = r.Email, TransferRecipientStatus = TransferRecipientStatus.Active, Message = create.Message }).ToList()
                }
            };
            if (s3 != null)
            {
                transfer.Detail.S3Bucket = S3Bucket;
                transfer.Detail.S3Credentials = new Credentials()
                {
                    AccessKeyId = Guid.NewGuid().ToString("N"),
                    SecretAccessKey = Guid.NewGuid().ToString("N"),
                    SessionToken = Guid.NewGuid().ToString("N"),
                    Expiration = DateTime.UtcNow.AddHours(12)
                };
                transfer.Detail.S3ChunkSize = data.S3ChunkSize;
                transfer.Detail.S3ConcurrentUploads = data.S3ConcurrentUploads;
            }
            transfers.Add(transfer);
            fileRequests.ForEach(f => AddFile(transfer, f));
            return Ok(new List<TransferDetailResponse>() { View(transfer, user) });
        }

        private StubReply CheckRecipients(StubAccount user, int count)
        {
            if (user.Plan.PlanMaxRecipients > 0 && count > user.Plan.PlanMaxRecipients)
            {
                return Error(400, TbfStatusCode.TooManyRecipients, "Too many recipients.");
            }
            return null;
        }

        /// <summary>
        /// The plan's limits for files joining a transfer that already holds existingCount files.
        /// </summary>
        private StubReply CheckFiles(StubAccount user, List<FileRequest> fileRequests, int existingCount)
        {
            if (fileRequests.Exists(f => f.Size > user.Plan.PlanMaxUploadSize))
            {
                return Error(400, TbfStatusCode.FileTooLarge, "A file is too large.");
            }
            if (user.Plan.PlanMaxFiles > 0 && existingCount + fileRequests.Count > user.Plan.PlanMaxFiles)
            {
                return Error(400, TbfStatusCode.TransferTooLarge, "The transfer has too many files.");
            }
            if (StorageUsed(user) + fileRequests.Sum(f => f.Size) > user.Plan.PlanStorageSpace)
            {
                return Error(400, TbfStatusCode.AccountOverQuota, "The account is over its storage quota.");
            }
            return null;
        }

        private FileDetailResponse AddFile(StubTransfer transfer, FileRequest request)
        {
            StubFile file = new StubFile()
            {
                Transfer = transfer,
                Detail = new FileDetailResponse()
                {
                    FileId = Guid.NewGuid(),
                    Name = request.Name,
                    Description = request.Description,
                    Size = request.Size,
                    FileStatus = FileStatus.Incomplete,
                    CreatedDateTime = DateTime.Now
                }
            };
            file.Detail.ApiUploadUrl = BaseUrl + "/upload/" + file.Detail.FileId;
            files[file.Detail.FileId] = file;
            transfer.Detail.Files.Add(file.Detail);
            transfer.Detail.FileCount = transfer.Detail.Files.Count;
            transfer.Detail.Size = transfer.Detail.Files.Sum(f => f.Size);
            return file.Detail;
        }

        private StubReply ListTransfers(StubAccount user, string qry)
        {
            IEnumerable<StubTransfer> found;
            if (qry.StartsWith("TransferId:"))
            {
                HashSet<string> ids = new HashSet<string>(qry.Substring("TransferId:".Length).Split(','), StringComparer.OrdinalIgnoreCase);
                found = transfers.Where(t => ids.Contains(t.Detail.TransferId.ToString()) && (t.Owner == user || IsReceivedBy(t, user)));
            }
            else if (qry.Equals("TransferType:dropbox", StringComparison.OrdinalIgnoreCase))
            {
                found = transfers.Where(t => IsReceivedBy(t, user));
            }
            else
            {
                found = transfers.Where(t => t.Owner == user);
            }
            return Ok(found.Select(t => View(t, user)).ToList());
        }

        /// <summary>
        /// A transfer reaches its recipients once its upload is done.
        /// </summary>
        private static bool IsReceivedBy(StubTransfer transfer, StubAccount user)
        {
            return (transfer.Detail.TransferStatus == TransferStatus.Available || transfer.Detail.TransferStatus == TransferStatus.Expired)
                && transfer.Detail.TransferRecipients.Exists(r => string.Equals(r.Email, user.Email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The transfer as the user sees it: RecipientEmail is the user for a received transfer and
        /// the recipients for a sent one.
        /// </summary>
        private static TransferDetailResponse View(StubTransfer transfer, StubAccount user)
        {
            transfer.Detail.RecipientEmail = transfer.Owner == user
                ? string.Join(", ", transfer.Detail.TransferRecipients.Select(r => r.Email))
                : user.Email;
            return transfer.Detail;
        }

        private StubReply ChangeTransfer(StubAccount user, Guid id, string action, byte[] body)
        {
            StubTransfer transfer = transfers.Find(t => t.Detail.TransferId == id);
            if (transfer == null || (transfer.Owner != user && !(action == "hide" && IsReceivedBy(transfer, user))))
            {
                return Error(404, null, "No such transfer.");
            }
            TransferDetailResponse detail = transfer.Detail;
            switch (action)
            {
                case "finalize":
                    if (detail.TransferStatus == TransferStatus.Incomplete && detail.Files.TrueForAll(f => f.FileStatus == FileStatus.Complete))
                    {
                        detail.Files.ForEach(f => f.FileStatus = FileStatus.Available);
                        detail.TransferStatus = TransferStatus.Available;
                        detail.DownloadUrl = BaseUrl + "/transfer/" + detail.TransferId;
                    }
                    break;
                case "cancel":
                    detail.TransferStatus = TransferStatus.Cancelled;
                    break;
                case "expire":
                    if (detail.TransferStatus == TransferStatus.Available)
                    {
                        detail.TransferStatus = TransferStatus.Expired;
                    }
                    break;
                case "hide":
                    detail.ShowInHistory = false;
                    break;
                case "recipients":
                    CreateRecipientRequest add = Read<CreateRecipientRequest>(body);
                    StubReply tooMany = CheckRecipients(user, detail.TransferRecipients.Count + add.Recipients.Count);
                    if (tooMany != null)
                    {
                        return tooMany;
                    }
                    detail.TransferRecipients.AddRange(add.Recipients.Select(r => new TransferRecipientResponse() { Email = r.Email, TransferRecipientStatus = TransferRecipientStatus.Active, Message = add.Message }));
                    break;
                case "files":
                    FileRequest request = Read<CreateFileRequest>(body).FileRequest;
                    StubReply refused = CheckFiles(user, new List<FileRequest>() { request }, detail.Files.Count);
                    if (refused != null)
                    {
                        return refused;
                    }
                    FileDetailResponse file = AddFile(transfer, request);
                    return Ok(new List<CreateFileResponse>() { new CreateFileResponse() { FileId = file.FileId, Name = file.Name, Description = file.Description, FileStatus = file.FileStatus, Size = file.Size, CreatedDateTime = file.CreatedDateTime, ApiUploadUrl = file.ApiUploadUrl } });
            }
            return Ok(new List<TransferDetailResponse>() { View(transfer, user) });
        }

        /// <summary>
        /// PUT stores the bytes of a Content-Range "start-end/length" at start; POST with
        /// Content-Range 0-0/length only asks. Both answer a Range header "0-N" for the bytes held.
        /// </summary>
        private StubReply Upload(StubAccount user, Guid fileId, HttpListenerRequest request, byte[] body)
        {
            StubFile file;
            if (!files.TryGetValue(fileId, out file) || file.Transfer.Owner != user)
            {
                return Error(404, null, "No such file.");
            }
            Match range = Regex.Match(request.Headers[TbfHeader.ContentRangeHeader] ?? string.Empty, @"^(\d+)-(\d+)/(\d+)$");
            if (!range.Success)
            {
                return Error(400, null, "Content-Range is missing.");
            }
            if (request.HttpMethod == "PUT")
            {
                long start = long.Parse(range.Groups[1].Value);
                long length = long.Parse(range.Groups[3].Value);
                if (start > file.Bytes.Length)
                {
                    return Error(400, null, "The chunk leaves a gap.");
                }
                file.Bytes.SetLength(start);
                file.Bytes.Write(body, 0, body.Length);
                if (file.Bytes.Length == length)
                {
                    file.Detail.FileStatus = FileStatus.Complete;
                }
            }
            StubReply reply = Ok(new List<string>());
            if (file.Bytes.Length > 0)
            {
                reply.Headers[TbfHeader.RangeHeader] = string.Format(TbfHeader.RangeHeaderFormat, file.Bytes.Length - 1);
            }
            return reply;
        }

        /// <summary>
        /// A file sent to S3 is complete once its object is there whole; its bytes are taken over
        /// for downloads.
        /// </summary>
        private StubReply FinalizeFile(StubAccount user, Guid transferId, Guid fileId)
        {
            StubFile file;
            byte[] stored = s3 != null ? s3.GetObject(S3Bucket, fileId.ToString()) : null;
            if (!files.TryGetValue(fileId, out file) || file.Transfer.Owner != user || file.Transfer.Detail.TransferId != transferId)
            {
                return Error(404, null, "No such file.");
            }
            if (stored == null || stored.LongLength != file.Detail.Size)
            {
                return Error(400, null, "The file is not in storage.");
            }
            file.Bytes = new MemoryStream(stored);
            file.Detail.FileStatus = FileStatus.Complete;
            return Ok(new List<FinalizeFileResponse>() { new FinalizeFileResponse() });
        }

        private StubReply DownloadUrl(StubAccount user, Guid fileId, string password)
        {
            StubFile file;
            if (!files.TryGetValue(fileId, out file) || (file.Transfer.Owner != user && !IsReceivedBy(file.Transfer, user)))
            {
                return Error(404, null, "File not found.");
            }
            if (file.Transfer.Detail.TransferStatus != TransferStatus.Available)
            {
                return Error(403, null, "The transfer is not available.");
            }
            if (file.Transfer.Owner != user && file.Transfer.Password != null && file.Transfer.Password != password)
            {
                return Error(403, null, "Incorrect transfer password.");
            }
            return Ok(new List<DownloadUrlFileResponse>() { new DownloadUrlFileResponse() { FileId = fileId, DownloadUrl = BaseUrl + "/download/" + fileId + "/" + file.DownloadKey } });
        }

        /// <summary>
        /// Serves a file's bytes to whoever holds its download URL, from the byte a Range header
        /// "bytes=N-" names.
        /// </summary>
        private StubReply Download(HttpListenerRequest request, Guid fileId, string key)
        {
            byte[] bytes;
            lock (sync)
            {
                StubFile file;
                if (!files.TryGetValue(fileId, out file) || file.DownloadKey != key || file.Transfer.Detail.TransferStatus != TransferStatus.Available)
                {
                    return Error(404, null, "File not found.");
                }
                bytes = file.Bytes.ToArray();
            }
            StubReply reply = new StubReply() { ContentType = "application/octet-stream", Body = bytes };
            Match range = Regex.Match(request.Headers["Range"] ?? string.Empty, @"^bytes=(\d+)-$");
            if (range.Success)
            {
                long start = long.Parse(range.Groups[1].Value);
                if (start >= bytes.LongLength)
                {
                    return Error(416, null, "The range is beyond the file.");
                }
                reply.Status = 206;
                reply.Body = bytes.Skip((int)start).ToArray();
                reply.Headers["Content-Range"] = string.Format("bytes {0}-{1}/{2}", start, bytes.LongLength - 1, bytes.LongLength);
            }
            return reply;
        }

        /// <summary>
        /// Storage counts the transfers that are available to download.
        /// </summary>
        private long StorageUsed(StubAccount user)
        {
            return transfers.Where(t => t.Owner == user && t.Detail.TransferStatus == TransferStatus.Available).Sum(t => t.Detail.Size);
        }

        private static T Read<T>(byte[] body) where T : new()
        {
            return SerializerUtil.DeserializeGeneric<T>(Encoding.UTF8.GetString(body));
        }

        private static StubReply Ok<T>(List<T> items)
        {
            return new StubReply() { Body = Encoding.UTF8.GetBytes(SerializerUtil.SerializeGeneric(new TbfResult<T>(items))) };
        }

        /// <summary>
        /// An error reply carries the service's status code, when it has one, in X-Tbf-Status-Code
        /// and as the result's ErrorCode.
        /// </summary>
        private static StubReply Error(int httpStatus, string tbfStatus, string message)
        {
            StubReply reply = new StubReply()
            {
                Status = httpStatus,
                Description = message,
                Body = Encoding.UTF8.GetBytes(SerializerUtil.SerializeGeneric(new TbfResult<string>(tbfStatus != null ? int.Parse(tbfStatus) : httpStatus, message)))
            };
            if (tbfStatus != null)
            {
                reply.Headers[TbfHeader.TbfStatusCode] = tbfStatus;
            }
            return reply;
        }
    }
}
