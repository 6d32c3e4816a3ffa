/*
 * Keeps one process-wide session object, created lazily under a lock. Login talks to the API
 * through a fresh wrapper and stores the token and confirmation code. GetCurrentPlan, GetUserInfo
 * and GetStorageSpace fill limits, upload defaults and storage totals through ApiClientFactory's
 * wrapper. Each leaves its fields unchanged when the service returns no response. Init resets
 * every field, both at construction and when called again, so callers find empty lists rather than
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.ApiClient.Utilities;
using Telrino.TBF.WinClientWPF.Models;
using Telrino.TBF.WinClientWPF.Properties;

namespace Telrino.TBF.WinClientWPF
{
    /// <summary>
    /// The signed-in session: the API token, the account's limits and upload defaults, and the
    /// transfers loaded for it.
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// volatile so a thread that reads a non-null _instance also sees the writes the
        /// constructor made.
        /// </summary>
        private static volatile Profile _instance;
        private static object _syncRoot = new Object();

        public static Profile Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner one, under
                // the lock, stops two threads that both saw null from building two profiles.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new Profile();
                    }
                }
                return _instance;
            }
        }

        private Profile()
        {
            // Init fills every list, so a new profile has no null collections.
            Init();
        }

        public TbfCredentials Credentials { get; set; }
        public Guid ConfirmationCode { get; set; }
        /// <summary>
        /// The service's status code of the last refused login.
        /// </summary>
        public string ErrorCode { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Files given on the command line, waiting for a new transfer.
        /// </summary>
        public List<string> FilePaths { get; set; }
        public UserConfiguration Data { get; set; }
        public List<LocalTransfer> QueuedTransfers { get; set; }
        public List<ServerTransfer> SentTransfers { get; set; }
        public List<ServerTransfer> ReceivedTransfers { get; set; }
        public List<RecipientResponse> Recipients { get; set; }
        public List<LocationResponse> Locations { get; set; }
        public int PreferredLocation { get; set; }

        public long StorageUsed { get; set; }
        public long StorageFree { get; set; }
        public long MaxUploadSize { get; set; }
        public int MaxFiles { get; set; }
        public int MaxRecipients { get; set; }
        public int ExpirationDays { get; set; }
        /// <summary>
        /// The plan lets transfers live only ExpirationDays, so every transfer must expire.
        /// </summary>
        public bool MustExpire { get; set; }

        public bool DownloadNotification { get; set; }
        public bool SendEmailFromMe { get; set; }
        public bool RequirePassword { get; set; }
        public string TransferPassword { get; set; }

        /// <summary>
        /// Clears the session, as on logout.
        /// </summary>
        public void Init()
        {
            Credentials = null;
            ConfirmationCode = Guid.Empty;
            ErrorCode = null;
            Email = null;
            Name = null;
            FilePaths = new List<string>();
            // An empty configuration, not null: the taskbar timer may still read it after logout.
            Data = new UserConfiguration(Guid.Empty);
            QueuedTransfers = new List<LocalTransfer>();
            SentTransfers = new List<ServerTransfer>();
            ReceivedTransfers = new List<ServerTransfer>();
            Recipients = new List<RecipientResponse>();
            Locations = new List<LocationResponse>();
            PreferredLocation = 0;
            StorageUsed = StorageFree = MaxUploadSize = 0;
            MaxFiles = MaxRecipients = ExpirationDays = 0;
            MustExpire = DownloadNotification = SendEmailFromMe = RequirePassword = false;
            TransferPassword = null;
        }

        /// <summary>
        /// On success the token becomes the session's credentials; on refusal ErrorCode holds the
        /// service's status code.
        /// </summary>
        public bool Login(string email, SecureString password)
        {
            // No token exists yet, so login uses its own wrapper with empty credentials and the
            // address from Settings.Default.WebApiUrl.
            var apiWrapper = new TbfApiWrapper(new TbfCredentials(), Settings.Default.WebApiUrl);
            var response = apiWrapper.Login(new LoginRequest { Email = email, Password = password.ToInsecureString() });
            // A failed status or a missing body both count as refusal, and the earlier Credentials
            // are left as they were.
            if (!response.Success || response.Response == null)
            {
                ErrorCode = response.StatusCode;
                return false;
            }
            // Cleared so a refusal from an earlier attempt does not linger after a success.
            ErrorCode = null;
            Credentials = new TbfCredentials(response.Response.ApiTokenId);
            ConfirmationCode = response.Response.UserConfirmationCode;
            Email = email;
            return true;
        }

        public void GetCurrentPlan()
        {
            // A null response leaves every limit at its previous value.
            var plan = ApiClientFactory.GetApiWrapper().GetCurrentPlan().Response;
            if (plan != null)
            {
                MaxUploadSize = plan.PlanMaxUploadSize;
                MaxFiles = plan.PlanMaxFiles;
                MaxRecipients = plan.PlanMaxRecipients;
                ExpirationDays = plan.PlanExpirationDays;
                // Derived from the days: a plan with 30 expiration days gives true, while 0 or a
                // negative value gives false.
                MustExpire = plan.PlanExpirationDays > 0;
            }
        }

        public void GetUserInfo()
        {
            var user = ApiClientFactory.GetApiWrapper().GetUserInfo().Response;
            if (user != null)
            {
                Name = user.Name;
                Email = user.Email;
                // Without upload settings, Name and Email still update and the four transfer
                // defaults keep their earlier values.
                if (user.UploadSettings != null)
                {
                    DownloadNotification = user.UploadSettings.DownloadNotification;
                    SendEmailFromMe = user.UploadSettings.SendEmailFromMe;
                    RequirePassword = user.UploadSettings.RequirePassword;
                    TransferPassword = user.UploadSettings.Password;
                }
            }
        }

        public void GetStorageSpace()
        {
            var storage = ApiClientFactory.GetApiWrapper().GetStorageSpace().Response;
            // With no response or no quota list, the previous totals stay.
            if (storage != null && storage.StorageQuotas != null)
            {
                // Used and free are totals over all quotas: quotas with 2 GB and 3 GB used give
                // StorageUsed of 5 GB, and an empty list gives 0.
                StorageUsed = storage.StorageQuotas.Sum(q => q.StorageUsed);
                StorageFree = storage.StorageQuotas.Sum(q => q.StorageFree);
            }
        }
    }
}
