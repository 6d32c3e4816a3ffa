/*
 * Data models for transfers. Classes of string fields name the transfer kinds, upload device kinds
 * and recipient states. TransferResponse and TransferDetailResponse describe a transfer in summary
 * and in detail. CreateTransferRequest bundles a TransferRequest with recipients, a message and
 * file entries, and CreateTransferResponse answers with the transfer id and a list of
 * CreateFileResponse entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Amazon.SecurityToken.Model;

namespace Telrino.TBF.ApiClient.Models
{
    /// <summary>
    /// Transfer kinds as static string fields; TransferResponse keeps its kind as text in a
    /// property that shares this class's name, TransferType.
    /// </summary>
    public class TransferType
    {
        public static String Regular = "Regular";
        public static String Dropbox = "Dropbox";
    }

    /// <summary>
    /// Upload device kinds as static string fields, kept as text like the string UploadDeviceType
    /// properties on the transfer and quota models, with no enum involved.
    /// </summary>
    public class UploadDeviceType
    {
        public static String Web = "Web";
        public static String Mobile = "Mobile";
        public static String Windows = "Windows";
        public static String Mac = "Mac";
        public static String CommandLine = "CommandLine";
        public static String ChromePlugin = "ChromePlugin";
        
    }

    /// <summary>
    /// Recipient states as static string fields, the same kind of text that
    /// TransferRecipientResponse holds in TransferRecipientStatus.
    /// </summary>
    public class TransferRecipientStatus
    {
        public static String Active = "Active";
        public static String Disabled = "Disabled";
    }

    /// <summary>
    /// Transfer summary serialized as Transfer, the name TransferDetailResponse also uses;
    /// ExpirationDateTime may be null, while CreatedDateTime is not nullable and holds
    /// DateTime.MinValue when never set.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Transfer")]
    [XmlType(TypeName = "Transfer")]
    public class TransferResponse
    {
        public Guid TransferId { get; set; }
        public String Title { get; set; }
        public String SenderName { get; set; }
        public String SenderEmail { get; set; }
        public DateTime? ExpirationDateTime { get; set; }
        public Int32 FileCount { get; set; }
        public Int64 Size { get; set; }
        public String TransferStatus { get; set; }
        public String TransferType { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public Boolean ShowInHistory { get; set; }
        public String UploadDeviceType { get; set; }
        public String UploadDeviceId { get; set; }
        public String DownloadUrl { get; set; }
        public Boolean PasswordProtected { get; set; }
        public String S3Bucket { get; set; }
        public Boolean S3ReducedRedundancy { get; set; }
        /// <summary>
        /// Credentials is the AWS Security Token Service SDK type with an access key id, secret
        /// key, session token and expiration, so this model carries S3 access data next to the
        /// bucket name, chunk size and concurrency count.
        /// </summary>
        public Credentials S3Credentials { get; set; }
        public Int32 S3ChunkSize { get; set; }
        public Int32 S3ConcurrentUploads { get; set; }
    }

    /// <summary>
    /// Detailed transfer serialized as Transfer, holding every TransferResponse field plus
    /// RecipientEmail and lists of files and recipients; the two classes share no base class, so a
    /// field added to one does not appear in the other.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Transfer")]
    [XmlType(TypeName = "Transfer")]
    public class TransferDetailResponse
    {
        public Guid TransferId { get; set; }
        public String Title { get; set; }
        public String SenderName { get; set; }
        public String SenderEmail { get; set; }
        public DateTime? ExpirationDateTime { get; set; }
        public Int32 FileCount { get; set; }
        public Int64 Size { get; set; }
        public String TransferStatus { get; set; }
        public String TransferType { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public Boolean ShowInHistory { get; set; }
        public String UploadDeviceType { get; set; }
        public String UploadDeviceId { get; set; }
        public String DownloadUrl { get; set; }
        public Boolean PasswordProtected { get; set; }
        public String RecipientEmail { get; set; }
        public List<FileDetailResponse> Files { get; set; }
        public List<TransferRecipientResponse> TransferRecipients { get; set; }
        public String S3Bucket { get; set; }
        public Boolean S3ReducedRedundancy { get; set; }
        public Credentials S3Credentials { get; set; }
        public Int32 S3ChunkSize { get; set; }
        public Int32 S3ConcurrentUploads { get; set; }
    }

    /// <summary>
    /// Request to create a transfer, combining TransferRequest settings with a location id,
    /// recipient entries, a message and file entries; each list is null until assigned.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CreateTransferRequest
    {
        public TransferRequest TransferRequest { get; set; } 
        /// <summary>
        /// The int keyword is the same type as the Int32 used elsewhere; this value defaults to 0
        /// when not set.
        /// </summary>
        public int LocationId { get; set; }
        public List<RecipientRequest> Recipients { get; set; }
        public String Message { get; set; }
        public List<FileRequest> Files { get; set; } 
    }

    [Serializable]
    [DataContract]
    public class TransferRequest
    {
        public String Title { get; set; }
        public String SenderName { get; set; }
        public String SenderEmail { get; set; }
        /// <summary>
        /// Nullable, so a request can leave the expiry unset, and null stays distinct from every
        /// date.
        /// </summary>
        public DateTime? ExpirationDateTime { get; set; }
        public Boolean DownloadNotification { get; set; }
        public String Password { get; set; }
        public String ConfirmPassword { get; set; }
        public String UploadDeviceId { get; set; }
    }

    /// <summary>
    /// Single email entry; CreateTransferRequest and CreateRecipientRequest both hold lists of
    /// these.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RecipientRequest
    {
        public String Email { get; set; }
    }

    [Serializable]
    [DataContract(Name = "Recipient")]
    [XmlType(TypeName = "Recipient")]
    public class RecipientResponse
    {
        public String Email { get; set; }
    }

    /// <summary>
    /// Recipient entry listed by TransferDetailResponse that adds a status text and a message to
    /// the email, which is all RecipientResponse carries.
    /// </summary>
    [Serializable]
    [DataContract(Name = "TransferRecipient")]
    [XmlType(TypeName = "TransferRecipient")]
    public class TransferRecipientResponse
    {
        public String Email { get; set; }
        public String TransferRecipientStatus { get; set; }
        public String Message { get; set; }
    }

    /// <summary>
    /// Creation result holding the transfer id and a list of CreateFileResponse entries, each with
    /// its own ApiUploadUrl.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CreateTransferResponse
    {
        public Guid TransferId { get; set; }
        public List<CreateFileResponse> Files { get; set; }
    }

    /// <summary>
    /// Recipient request with a recipient list and a message, the same pair CreateTransferRequest
    /// carries next to its transfer settings.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CreateRecipientRequest
    {
        public List<RecipientRequest> Recipients { get; set; }
        public String Message { get; set; }
    }
}
