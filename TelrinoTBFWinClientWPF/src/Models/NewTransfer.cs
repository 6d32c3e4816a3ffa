/*
 * Holds the details of a transfer with no logic of its own: title, sender, expiry, notification
 * flag, location, recipients, message, password pair, send-as-me flag and files; the attributes
 * let it be written by binary or XML serializers.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Telrino.TBF.ApiClient.Models;

namespace Telrino.TBF.WinClientWPF.Models
{
    [Serializable]
    [XmlType(TypeName = "NewTransfer")]
    public class NewTransfer
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string SenderName { get; set; }
        public string SenderEmail { get; set; }
        /// <summary>
        /// Nullable, so having no expiry stays distinct from any date.
        /// </summary>
        public DateTime? ExpirationDateTime { get; set; }
        public bool DownloadNotification { get; set; }
        public int LocationId { get; set; }
        public List<RecipientRequest> Recipients { get; set; }
        public string Message { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public bool SendAsMe { get; set; }
        public List<IncompleteTransferFile> Files { get; set; }
    }
}
