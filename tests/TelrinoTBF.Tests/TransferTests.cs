/*
 * Tests the transfer lifecycle through TbfApiWrapper against the shared service stub. The steps
 * covered are creating a transfer, adding a file, chunked uploads with resume, finalizing, and the
 * sent, received and by-id lists. Cancelling, expiring and hiding, added recipients, transfer
 * passwords and plan limits are tested as well. Request builds every create request, and Send
 * creates, uploads and finalizes a one-file transfer; DownloadTests also uses Send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using Xunit;

namespace TelrinoTBF.Tests
{
    [Collection("service")]
    public class TransferTests
    {
        private readonly ServiceFixture fixture;

        public TransferTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Files are named file0.bin, file1.bin and so on, one for each size given, and the
        /// password is also used as the confirmation.
        /// </summary>
        private static CreateTransferRequest Request(string title, string password, string[] recipients, params long[] sizes)
        {
            return new CreateTransferRequest()
            {
                TransferRequest = new TransferRequest() { Title = title, Password = password, ConfirmPassword = password },
                LocationId = 1,
                Recipients = recipients.Select(r => new RecipientRequest() { Email = r }).ToList(),
                Files = sizes.Select((size, i) => new FileRequest() { Name = "file" + i + ".bin", Size = size }).ToList()
            };
        }

        /// <summary>
        /// Creates a transfer of one file with these bytes, uploads it in one chunk and finalizes it.
        /// </summary>
        public static TransferDetailResponse Send(TbfApiWrapper api, byte[] bytes, string password = null, params string[] recipients)
        {
            TransferDetailResponse created = api.CreateTransferAndFiles(Request("sent", password, recipients, bytes.Length)).Response;
            // Chunk bounds are zero-based and inclusive: 0 to Length − 1 with the total Length
            // sends the whole file in one call.
            api.UploadChunk(created.Files[0].ApiUploadUrl, bytes, 0, bytes.Length - 1, bytes.Length);
            return api.FinalizeTransfer(created.TransferId, false).Response;
        }

        [Fact]
        public void CreateTransferGivesEachFileAnUploadUrl()
        {
            ApiResponse<TransferDetailResponse> response = fixture.SignIn().CreateTransferAndFiles(Request("two files", null, new[] { "friend@example.com" }, 10, 20));
            Assert.True(response.Success);
            Assert.Equal(TransferStatus.Incomplete, response.Response.TransferStatus);
            // The transfer size is the sum of the file sizes: 10 + 20 = 30.
            Assert.Equal(30, response.Response.Size);
            // Two files give two different upload URLs, one for each file.
            Assert.Equal(2, response.Response.Files.Select(f => f.ApiUploadUrl).Distinct().Count());
        }

        [Fact]
        public void AddFileJoinsTheTransfer()
        {
            TbfApiWrapper api = fixture.SignIn();
            TransferDetailResponse created = api.CreateTransferAndFiles(Request("add", null, new string[0], 5)).Response;
            CreateFileResponse added = api.AddFile(created.TransferId, new CreateFileRequest() { FileRequest = new FileRequest() { Name = "more.bin", Size = 7 } }).Response;
            Assert.NotNull(added.ApiUploadUrl);
            // One file from creation plus the added one makes a count of 2.
            Assert.Equal(2, api.GetTransfers(new List<Guid>() { created.TransferId }).Response[0].FileCount);
        }

        [Fact]
        public void ChunkedUploadResumesFromTheBytesHeldAndFinalizes()
        {
            TbfApiWrapper api = fixture.SignIn();
            byte[] bytes = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            TransferDetailResponse created = api.CreateTransferAndFiles(Request("chunked", null, new string[0], bytes.Length)).Response;
            string url = created.Files[0].ApiUploadUrl;

            Assert.Equal(0, api.GetBytesUploaded(url, bytes.Length));
            // Bytes 0 to 999 inclusive are 1000 bytes, and a successful chunk returns "OK".
            Assert.Equal("OK", api.UploadChunk(url, bytes.Take(1000).ToArray(), 0, 999, bytes.Length));
            long resumeAt = api.GetBytesUploaded(url, bytes.Length);
            // The bytes held, 1000, are also the offset where the next chunk starts.
            Assert.Equal(1000, resumeAt);

            // Finalizing before every byte is there leaves the transfer incomplete.
            Assert.Equal(TransferStatus.Incomplete, api.FinalizeTransfer(created.TransferId, false).Response.TransferStatus);

            // The rest runs from index 1000 to 2999, which is 2000 bytes, so the file is complete.
            api.UploadChunk(url, bytes.Skip(1000).ToArray(), resumeAt, bytes.Length - 1, bytes.Length);
            TransferDetailResponse finalized = api.FinalizeTransfer(created.TransferId, false).Response;
            Assert.Equal(TransferStatus.Available, finalized.TransferStatus);
            // Only an available transfer is checked for a download URL here.
            Assert.NotNull(finalized.DownloadUrl);
        }

        [Fact]
        public void UploadChunkRefusesIndexesOutsideTheFile()
        {
            TbfApiWrapper api = fixture.SignIn();
            // With a total of 10 the last valid index is 9; a start after the end, or an end of
            // 10, both return null.
            Assert.Null(api.UploadChunk("http://127.0.0.1:1/upload", new byte[1], 5, 4, 10));
            Assert.Null(api.UploadChunk("http://127.0.0.1:1/upload", new byte[1], 10, 10, 10));
            // An empty upload URL reports 0 bytes held.
            Assert.Equal(0, api.GetBytesUploaded("", 10));
        }

        [Fact]
        public void SentReceivedAndByIdListsShowTheTransfer()
        {
            TransferDetailResponse sent = Send(fixture.SignIn(), new byte[] { 1, 2, 3 }, null, "friend@example.com");

            Assert.Contains(fixture.SignIn().GetSentTransfers().Response, t => t.TransferId == sent.TransferId);
            TbfApiWrapper friend = fixture.SignIn("friend@example.com", "friend-password");
            // The recipient sees the transfer in the received list, with their own address as
            // RecipientEmail.
            TransferDetailResponse received = friend.GetReceivedTransfers().Response.Single(t => t.TransferId == sent.TransferId);
            Assert.Equal("friend@example.com", received.RecipientEmail);
            // The transfer is in the sender's sent list but not in the recipient's.
            Assert.DoesNotContain(friend.GetSentTransfers().Response, t => t.TransferId == sent.TransferId);
            // One real id and one random id return a single transfer, so unknown ids are left out
            // of the result.
            Assert.Single(friend.GetTransfers(new List<Guid>() { sent.TransferId, Guid.NewGuid() }).Response);
        }

        [Fact]
        public void CancelExpireAndHideChangeTheTransfer()
        {
            TbfApiWrapper api = fixture.SignIn();
            TransferDetailResponse created = api.CreateTransferAndFiles(Request("cancel", null, new string[0], 4)).Response;
            // A transfer can be cancelled before anything is uploaded.
            Assert.Equal(TransferStatus.Cancelled, api.CancelTransfer(created.TransferId).Response.TransferStatus);

            TransferDetailResponse sent = Send(api, new byte[] { 9 });
            Assert.Equal(TransferStatus.Expired, api.ExpireTransfer(sent.TransferId).Response.TransferStatus);
            // Hiding sets ShowInHistory to false; the transfer's status is not checked here.
            Assert.False(api.HideTransfer(sent.TransferId).Response.ShowInHistory);
        }

        [Fact]
        public void AddedRecipientsReceiveTheTransfer()
        {
            TbfApiWrapper api = fixture.SignIn();
            TransferDetailResponse sent = Send(api, new byte[] { 4, 5 });
            TransferDetailResponse changed = api.AddRecipients(sent.TransferId, new CreateRecipientRequest() { Message = "hi", Recipients = new List<RecipientRequest>() { new RecipientRequest() { Email = "friend@example.com" } } }).Response;
            // The message given with the added recipients is stored on the recipient entry.
            Assert.Equal("hi", changed.TransferRecipients.Single().Message);
            Assert.Contains(fixture.SignIn("friend@example.com", "friend-password").GetReceivedTransfers().Response, t => t.TransferId == sent.TransferId);
        }

        [Fact]
        public void DownloadUrlNeedsTheTransferPassword()
        {
            TransferDetailResponse sent = Send(fixture.SignIn(), new byte[] { 7, 7 }, "secret", "friend@example.com");
            TbfApiWrapper friend = fixture.SignIn("friend@example.com", "friend-password");

            ErrorApiResponse<DownloadUrlFileResponse> refused = Assert.IsType<ErrorApiResponse<DownloadUrlFileResponse>>(friend.GetFileDownloadUrl(sent.Files[0].FileId, "wrong"));
            Assert.Equal(ResponseErrorCode.FileDownloadNotAuthorized, refused.ErrorCode);
            // A wrong password is refused as FileDownloadNotAuthorized, with the service's message
            // passed through as ErrorMessage.
            Assert.Equal("Incorrect transfer password.", refused.ErrorMessage);

            ApiResponse<DownloadUrlFileResponse> granted = friend.GetFileDownloadUrl(sent.Files[0].FileId, "secret");
            Assert.True(granted.Success);
            Assert.Equal(sent.Files[0].FileId, granted.Response.FileId);
        }

        [Fact]
        public void DownloadUrlOfAnUnfinishedTransferIsRefusedWithItsReason()
        {
            TbfApiWrapper api = fixture.SignIn();
            TransferDetailResponse created = api.CreateTransferAndFiles(Request("unfinished", null, new string[0], 4)).Response;
            // An empty password would be accepted here, since the transfer has none, so the
            // refusal comes from the transfer not being finalized.
            ErrorApiResponse<DownloadUrlFileResponse> refused = Assert.IsType<ErrorApiResponse<DownloadUrlFileResponse>>(api.GetFileDownloadUrl(created.Files[0].FileId, ""));
            Assert.Equal("The transfer is not available.", refused.ErrorMessage);
        }

        /// <summary>
        /// Each row gives a status, a file count and a size for each file; for example, 6 files of
        /// 2000000000 bytes ask for 12000000000 bytes in all.
        /// </summary>
        [Theory]
        [InlineData(TbfStatusCode.FileTooLarge, 1, 3000000000L)]
        [InlineData(TbfStatusCode.TransferTooLarge, 101, 1L)]
        [InlineData(TbfStatusCode.AccountOverQuota, 6, 2000000000L)]
        [InlineData(TbfStatusCode.TooManyRecipients, 1, 1L)]
        [InlineData(TbfStatusCode.PasswordConfirmMismatch, 1, 1L)]
        public void PlanLimitsRefuseATransferWithTheirStatus(string status, int files, long size)
        {
            CreateTransferRequest request = Request("limits", null, new string[0], Enumerable.Repeat(size, files).ToArray());
            if (status == TbfStatusCode.TooManyRecipients)
            {
                // Twenty-one recipients are added for the too-many-recipients row.
                request.Recipients = Enumerable.Range(0, 21).Select(i => new RecipientRequest() { Email = i + "@example.com" }).ToList();
            }
            if (status == TbfStatusCode.PasswordConfirmMismatch)
            {
                // A password that differs from its confirmation gives the mismatch status before
                // any size limit matters, since the sizes here are 1 byte.
                request.TransferRequest.Password = "a";
                request.TransferRequest.ConfirmPassword = "b";
            }
            ApiResponse<TransferDetailResponse> response = fixture.SignIn().CreateTransferAndFiles(request);
            Assert.Null(response.Response);
            // A refused create has no data, and the limit is reported through StatusCode.
            Assert.Equal(status, response.StatusCode);
        }
    }
}
