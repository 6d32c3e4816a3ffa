/*
 * Runs one upload from the command line against the TBF web API. It logs in with empty credentials
 * and swaps in the returned token, then creates a transfer listing the one file. It sends the
 * file's bytes in fixed-size chunks, starting from what the server already holds, then finalizes
 * the transfer and prints each sent transfer. All steps share one TbfApiWrapper, so its
 * Credentials must be replaced after login and before any later call. Exit code 2 means wrong
 * arguments, 1 a refused login or transfer, and 0 success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;

namespace ApiClientExample
{
    /// <summary>
    /// Logs in, creates a transfer of one file, uploads it in chunks, finalizes it and lists the
    /// sent transfers. Arguments: WebApiUrl email password file.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 1 MiB per chunk; the last chunk is shorter unless the file length is a multiple of this.
        /// </summary>
        private const int ChunkSize = 1048576;

        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Usage: ApiClientExample.exe WebApiUrl email password file");
                return 2;
            }
            TbfApiWrapper api = new TbfApiWrapper(new TbfCredentials(), args[0]);

            ApiResponse<ApiTokenResponse> login = api.Login(new LoginRequest() { Email = args[1], Password = args[2] });
            if (!login.Success)
            {
                Console.WriteLine("Login refused, status " + login.StatusCode);
                return 1;
            }
            // Later calls authenticate with the token instead of the empty credentials used for
            // login.
            api.Credentials = new TbfCredentials(login.Response.ApiTokenId);

            FileInfo file = new FileInfo(args[3]);
            ApiResponse<TransferDetailResponse> created = api.CreateTransferAndFiles(new CreateTransferRequest()
            {
                TransferRequest = new TransferRequest() { Title = file.Name },
                LocationId = 1,
                Recipients = new List<RecipientRequest>(),
                Files = new List<FileRequest>() { new FileRequest() { Name = file.Name, Size = file.Length } }
            });
            if (created.Response == null)
            {
                Console.WriteLine("Transfer refused, status " + created.StatusCode);
                return 1;
            }
            TransferDetailResponse transfer = created.Response;
            // Only one file was requested, so its upload URL is the first entry.
            string uploadUrl = transfer.Files[0].ApiUploadUrl;

            // The whole file is read into memory once, and each chunk is copied out of that array.
            byte[] bytes = File.ReadAllBytes(file.FullName);
            // Starting from the count the server reports lets a rerun resume a partly uploaded
            // file; if that count already equals the length, no chunk is sent.
            for (long start = api.GetBytesUploaded(uploadUrl, bytes.LongLength); start < bytes.LongLength; start += ChunkSize)
            {
                // end is inclusive: a 2500000-byte file goes as 0-1048575, 1048576-2097151 and
                // 2097152-2499999.
                long end = Math.Min(start + ChunkSize, bytes.LongLength) - 1;
                // Inclusive bounds need the +1, e.g. 2499999 - 2097152 + 1 = 402848 bytes for the
                // last chunk above.
                byte[] chunk = new byte[end - start + 1];
                Array.Copy(bytes, start, chunk, 0, chunk.Length);
                Console.WriteLine("Chunk {0}-{1}: {2}", start, end, api.UploadChunk(uploadUrl, chunk, start, end, bytes.LongLength));
            }

            TransferDetailResponse finalized = api.FinalizeTransfer(transfer.TransferId, false).Response;
            Console.WriteLine("Transfer {0} is {1}: {2}", finalized.TransferId, finalized.TransferStatus, finalized.DownloadUrl);

            foreach (TransferDetailResponse sent in api.GetSentTransfers().Response)
            {
                Console.WriteLine("Sent: {0} ({1} files, {2} bytes, {3})", sent.Title, sent.FileCount, sent.Size, sent.TransferStatus);
            }
            return 0;
        }
    }
}
