/*
 * xUnit tests that sign in through the shared service fixture, call TbfApiWrapper against the stub
 * service and check the account data served, the storage sums and the crash report a server error
 * files.
 */
using System.Linq;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using Xunit;

namespace TelrinoTBF.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another and share the ServiceFixture given to
    /// the constructor, so counts read at a test's start are changed only by that test.
    /// </summary>
    [Collection("service")]
    public class AccountTests
    {
        private readonly ServiceFixture fixture;

        public AccountTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void LocationsUserPlanVersionsAndRecipientsAreServed()
        {
            TbfApiWrapper api = fixture.SignIn();
            Assert.Equal(new[] { 1, 2 }, api.GetLocations().Response.Select(l => l.LocationId));
            UserDetailResponse user = api.GetUserInfo().Response;
            Assert.Equal("Demo User", user.Name);
            Assert.True(user.UploadSettings.DownloadNotification);
            Assert.Equal(100, api.GetCurrentPlan().Response.PlanMaxFiles);
            Assert.Equal("1.0.0.0", api.GetCurrentVersionNumber().VersionNumber);
            Assert.Equal("1.0.0.0", api.GetCurrentCLIClientVersionNumber().VersionNumber);

            // Sending a transfer to this address puts it among the recipients, which the service
            // gathers from the user's transfers.
            TransferTests.Send(api, new byte[] { 1 }, null, "someone@example.com");
            Assert.Contains(api.GetAllRecipients().Response, r => r.Email == "someone@example.com");
        }

        [Fact]
        public void StorageFollowsTheAvailableTransfers()
        {
            TbfApiWrapper api = fixture.SignIn();
            StorageQuotaResponse before = api.GetStorageSpace().Response.StorageQuotas.Single();
            // Storage counts only Available transfers, so the 1000 bytes sent must raise used and
            // lower free by 1000, and expiring the transfer below brings used back.
            TransferDetailResponse sent = TransferTests.Send(api, new byte[1000]);
            StorageQuotaResponse after = api.GetStorageSpace().Response.StorageQuotas.Single();
            Assert.Equal(before.StorageUsed + 1000, after.StorageUsed);
            Assert.Equal(before.StorageFree - 1000, after.StorageFree);

            api.ExpireTransfer(sent.TransferId);
            Assert.Equal(before.StorageUsed, api.GetStorageSpace().Response.StorageQuotas.Single().StorageUsed);
        }

        [Fact]
        public void ServerErrorFilesACrashReport()
        {
            TbfApiWrapper api = fixture.SignIn();
            TbfApiRequest broken = new TbfApiRequest(fixture.Service.BaseUrl + "/transfers", "POST") { Credentials = api.Credentials };
            // The malformed body fails to deserialize, so the service answers HTTP 500, and the
            // test expects exactly one new crash report that mentions the URL.
            broken.SetMessageBody("<not xml");
            int before = fixture.Service.CrashReports.Count;

            Assert.NotNull(api.ExecuteRequest(broken));
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, broken.HttpStatusCode);
            Assert.Contains("/transfers", fixture.Service.CrashReports.Skip(before).Single());
        }
    }
}
