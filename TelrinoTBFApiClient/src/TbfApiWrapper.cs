/*
 * Wraps an XML-over-HTTP API for transfers, files, recipients, account data and client versions in
 * one class. Most methods fill a URL template with WebApiUrl, build a TbfApiRequest, attach the
 * shared Credentials, serialize any request model with SerializerUtil and pass the request to
 * ExecuteRequest. ExecuteRequest applies the proxy choice and posts a crash report on an HTTP 500
 * before returning the body. Callers then read the request's status fields, dispose it and
 * deserialize the body as a TbfResult whose Data list supplies the model. That model goes back
 * wrapped in SuccessApiResponse or ErrorApiResponse. Uploads work differently: GetBytesUploaded
 * and UploadChunk use Content-Range headers on an upload URL the caller supplies.
 */
namespace Telrino.TBF.ApiClient {
    using Models;
    using Utilities;
	using System;
	using System.Collections.Generic;
    using System.Reflection;
    using System.Net;

	/// <summary>
	/// All methods share the settable properties below, so changing Credentials, ProxySetting or
	/// CustomProxy affects every later call made on the same instance.
	/// </summary>
	public class TbfApiWrapper {
		/// <summary>
		/// Every template takes the base URL as {0}; the crash template's subject query is already
		/// percent-encoded, so it is used as is.
		/// </summary>
		public const string API_CRASH_REPORT = "{0}/crash?subject=Windows%20500%20error";
		public const string API_LOGIN = "{0}/auth/login";
		public const string API_CREATE_TRANSFER = "{0}/transfers";
		/// <summary>
		/// {1} is the transfer id, while {2} and {3} take the two bool flags from FinalizeTransfer,
		/// which format as True or False.
		/// </summary>
		public const string API_FINALIZE_TRANSFER = "{0}/transfers/{1}/finalize?showdetail=true&sendasme={2}&force=true&useStorageApi={3}";
		public const string API_CANCEL_TRANSFER = "{0}/transfers/{1}/cancel?showdetail=true";
		public const string API_ADD_RECIPIENTS = "{0}/transfers/{1}/recipients";
        /// <summary>
        /// GetSentTransfers uses the regular filter and GetReceivedTransfers the dropbox one; both
        /// ask for full detail.
        /// </summary>
        public const string API_GET_SENT_TRANSFERS = "{0}/transfers?showdetail=true&qry=TransferType:regular";
        public const string API_GET_RECEIVED_TRANSFERS = "{0}/transfers?showdetail=true&qry=TransferType:dropbox";
		/// <summary>
		/// {1} receives the comma-joined list of transfer ids built by GetTransfers.
		/// </summary>
		public const string API_GET_TRANSFERS_BY_IDS = "{0}/transfers?showdetail=true&qry=TransferId:{1}";
        public const string API_GET_FILE_DOWNLOAD_URL = "{0}/files/{1}/download";
        public const string API_EXPIRE_TRANSFER = "{0}/transfers/{1}/expire?showdetail=true";
        public const string API_HIDE_TRANSFER = "{0}/transfers/{1}/hide?showdetail=true";
		public const string API_ADD_FILE = "{0}/transfers/{1}/files";
        public const string API_GET_LOCATIONS = "{0}/locations";
        public const string API_GET_RECIPIENTS = "{0}/recipients";
        public const string API_GET_USER_DETAILS = "{0}/user?showdetail=true";
        public const string API_GET_CURRENT_ACCOUNT_PLAN = "{0}/account/currentplan";
        public const string API_GET_CURRENT_ACCOUNT_STORAGE = "{0}/account/storage";
        public const string API_GET_LATEST_CLIENT_VERSION = "{0}/upgrade/windowsclientversion";
		public const string API_GET_LATEST_CLI_CLIENT_VERSION = "{0}/upgrade/cliclientversion";

		/// <summary>
		/// {1} is the transfer id and {2} the file id; FinalizeFile sends this with no body through
		/// ExecutePostRequest.
		/// </summary>
		public const string API_FINALIZE_FILE = "{0}/transfers/{1}/files/{2}/finalize";

        #region Properties
        /// <summary>
        /// Attached to every request this class builds, including crash reports and upload
        /// requests.
        /// </summary>
        public TbfCredentials Credentials { get; set; }
		public string WebApiUrl { get; set; }
		/// <summary>
		/// Default leaves each request's own proxy settings alone, None turns off the default proxy
		/// and any custom one, and Custom swaps in CustomProxy.
		/// </summary>
		public ProxyType ProxySetting { get; set; }
		/// <summary>
		/// Read only when ProxySetting is Custom.
		/// </summary>
		public WebProxy CustomProxy { get; set; }
		/// <summary>
		/// Built once from the URL passed to the constructor, so setting WebApiUrl later does not
		/// change it.
		/// </summary>
		public Uri CrashUri { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// ProxySetting starts at Default and CustomProxy at null, so requests keep their own proxy
		/// choice until a caller changes these.
		/// </summary>
		public TbfApiWrapper(TbfCredentials credentials, string webApiUrl) {
			this.Credentials = credentials;
			this.WebApiUrl = webApiUrl;
			// The template must yield an absolute URI; a null or relative webApiUrl gives a string
			// starting with /crash, and the Uri constructor throws here.
			this.CrashUri = new Uri(string.Format(API_CRASH_REPORT, webApiUrl));
            this.ProxySetting = ProxyType.Default;
            this.CustomProxy = null;
        }
		#endregion
        
        /// <summary>
        /// Applies the wrapper's proxy choice to the request, sends it, and files a crash report
        /// when the server returns HTTP 500. The reply body is returned in every case, including
        /// the 500 reply. When no reply arrives the request is disposed here, since its callers
        /// then return at once.
        /// </summary>
        public string ExecuteRequest(TbfApiRequest request) {
            //configure proxy
            if (this.ProxySetting == ProxyType.None) {
                // None clears both the default-proxy flag and any custom proxy the request already
                // had.
                request.UseDefaultProxy = false;
                request.CustomProxy = null;         
            } else if (this.ProxySetting == ProxyType.Custom) {
                // CustomProxy is copied onto the request only in the Custom case; Default touches
                // neither field.
                request.UseDefaultProxy = false;
                request.CustomProxy = this.CustomProxy;
            }

			string response = request.Execute();
			if (response == null) {
				request.Dispose();
			}
			// A crash report needs a reply to exist, so a missing reply never triggers one; the
			// original request is not disposed here and its status stays readable for the caller.
			if (response != null && request.HttpStatusCode == HttpStatusCode.InternalServerError) {
				Assembly assembly = Assembly.GetExecutingAssembly();
				// The version reported is that of this assembly, read through reflection at the
				// time of the failure.
				Version version = assembly.GetName().Version;
				// The report URL is rebuilt from the current WebApiUrl rather than taken from
				// CrashUri.
				TbfApiRequest apiRequest = new TbfApiRequest(string.Format(API_CRASH_REPORT, this.WebApiUrl), "POST");
				apiRequest.Credentials = this.Credentials;
				//SendCrashMessage: this is the appropriate request to send.
				CreateCrashRequest crashMessage = new CreateCrashRequest() { CrashData = string.Format("URL: {0}\nVersion: {1}", request.Uri, version.ToString()) };
				string xmlCrashMessage = SerializerUtil.SerializeGeneric<CreateCrashRequest>(crashMessage);
				apiRequest.SetMessageBody(xmlCrashMessage);
				//Ignore the response from the server.  We are seldom assured that we can report the error, but we cannot stop our normal processing.
				apiRequest.Execute();
                apiRequest.Dispose();
			}
			return response;		
		}

		//Transfer Methods
		public ApiResponse<TransferResponse> CreateTransfer(CreateTransferRequest createTransferRequest) {		    
			// The POST body is the XML form of the CreateTransferRequest, and the first Data entry
			// of the reply becomes the result.
			Uri createTransferUri = new Uri(string.Format(API_CREATE_TRANSFER, this.WebApiUrl));
			TbfApiRequest createTransferApiRequest = new TbfApiRequest(createTransferUri, "POST");
			createTransferApiRequest.Credentials = this.Credentials;

			string xmlCreateTransferRequest = SerializerUtil.SerializeGeneric<CreateTransferRequest>(createTransferRequest);
			createTransferApiRequest.SetMessageBody(xmlCreateTransferRequest);

			// ExecuteRequest has already disposed the request when it returns null, so this early
			// return skips Dispose.
			string responseXml = this.ExecuteRequest(createTransferApiRequest);
			if(responseXml == null) {
				Console.WriteLine("Unable to reach server.");
                return new ErrorApiResponse<TransferResponse>(ResponseErrorCode.NetworkFailure);
			}
            // TbfStatusCode is read before Dispose and passed back in the success response, so
            // callers see the server's own status even when parsing fails.
            string statusCode = createTransferApiRequest.TbfStatusCode;
			TransferResponse transfer;
			try {
				TbfResult<TransferResponse> createTransferResponse = SerializerUtil.DeserializeGeneric<TbfResult<TransferResponse>>(responseXml);
				// An empty Data list throws here too, so a reply with no transfer ends as null
				// data inside a success response rather than as an error.
				transfer = createTransferResponse.Data[0];
			} catch (Exception e) {
                transfer = null;
			}
            createTransferApiRequest.Dispose();
            return new SuccessApiResponse<TransferResponse>(transfer, statusCode);
		}

        /// <summary>
        /// Same call and endpoint as CreateTransfer, but the reply is read as a
        /// TransferDetailResponse; the request is disposed before parsing, since only the body
        /// string is needed after that.
        /// </summary>
        public ApiResponse<TransferDetailResponse> CreateTransferAndFiles(CreateTransferRequest createTransferRequest) {
            Uri createTransferUri = new Uri(string.Format(API_CREATE_TRANSFER, this.WebApiUrl));
            TbfApiRequest createTransferApiRequest = new TbfApiRequest(createTransferUri, "POST");
            createTransferApiRequest.Credentials = this.Credentials;

            string xmlCreateTransferRequest = SerializerUtil.SerializeGeneric<CreateTransferRequest>(createTransferRequest);
            createTransferApiRequest.SetMessageBody(xmlCreateTransferRequest);

            string responseXml = this.ExecuteRequest(createTransferApiRequest);
            if (responseXml == null) {
                Console.WriteLine("Unable to reach server.");
                return new ErrorApiResponse<TransferDetailResponse>(ResponseErrorCode.NetworkFailure);
            }
            string statusCode = createTransferApiRequest.TbfStatusCode;
            createTransferApiRequest.Dispose();
            TransferDetailResponse transfer;
            try {
                TbfResult<TransferDetailResponse> createTransferResponse = SerializerUtil.DeserializeGeneric<TbfResult<TransferDetailResponse>>(responseXml);
                transfer = createTransferResponse.Data[0];
            } catch (Exception e) {
                transfer = null;
            }
            return new SuccessApiResponse<TransferDetailResponse>(transfer, statusCode);
        }

		/// <summary>
		/// Example: sendAsMe false with the default useStorageApi gives
		/// finalize?showdetail=true&amp;sendasme=False&amp;force=true&amp;useStorageApi=True,
		/// because bool.ToString yields capitalized words.
		/// </summary>
		public ApiResponse<TransferDetailResponse> FinalizeTransfer(Guid id,bool sendAsMe,bool useStorageApi = true) {
            //"{0}/transfers/{1}/finalize?showdetail=true&sendasme={2}&force=true&useStorageApi={3}";
            Uri finalizeTransferUri = new Uri(string.Format(API_FINALIZE_TRANSFER, this.WebApiUrl, id.ToString(),sendAsMe.ToString(),useStorageApi.ToString()));
			TbfApiRequest finalizeTransferApiRequest = new TbfApiRequest(finalizeTransferUri, "POST");
			finalizeTransferApiRequest.Credentials = this.Credentials;

			string responseXml = this.ExecuteRequest(finalizeTransferApiRequest);
			if(responseXml == null) {
				Console.WriteLine("Unable to reach server.");
                return new ErrorApiResponse<TransferDetailResponse>(ResponseErrorCode.NetworkFailure);
			}
            // On a null body ExecuteRequest already disposed the request, so disposal here only
            // runs on the reply path.
            finalizeTransferApiRequest.Dispose();
			TransferDetailResponse transfer;
			try {
				TbfResult<TransferDetailResponse> finalizeTransferResponse = SerializerUtil.DeserializeGeneric<TbfResult<TransferDetailResponse>>(responseXml);
				transfer = finalizeTransferResponse.Data[0];
			} catch (Exception e) {
				transfer = null;
			}
            // No status code is passed on, unlike CreateTransfer, so callers cannot see the
            // server's status; a parse failure yields null data.
            return new SuccessApiResponse<TransferDetailResponse>(transfer, null);
		}

		/// <summary>
		/// Posts to the cancel endpoint with no body and returns the updated transfer, or null data
		/// when the reply cannot be parsed.
		/// </summary>
		public ApiResponse<TransferDetailResponse> CancelTransfer(Guid id) {
			Uri cancelTransferUri = new Uri(string.Format(API_CANCEL_TRANSFER, this.WebApiUrl, id.ToString()));
			TbfApiRequest cancelTransferApiRequest = new TbfApiRequest(cancelTransferUri, "POST");
			cancelTransferApiRequest.Credentials = this.Credentials;

			string responseXml = this.ExecuteRequest(cancelTransferApiRequest);
			if(responseXml == null) {
				Console.WriteLine("Unable to reach server.");
                return new ErrorApiResponse<TransferDetailResponse>(ResponseErrorCode.NetworkFailure);
			}
			TransferDetailResponse transfer;
			try {
				TbfResult<TransferDetailResponse> cancelTransferResponse = SerializerUtil.DeserializeGeneric<TbfResult<TransferDetailResponse>>(responseXml);
				transfer = cancelTransferResponse.Data[0];
			} catch (Exception e) {
				transfer = null;
			}
            cancelTransferApiRequest.Dispose();
            return new SuccessApiResponse<TransferDetailResponse>(transfer, null);
		}

		/// <summary>
		/// The recipient model is serialized as the POST body; the reply is the whole transfer
		/// after the change, read from the first Data entry.
		/// </summary>
		public ApiResponse<TransferDetailResponse> AddRecipients(Guid transferId, CreateRecipientRequest createRecipientRequest) {
			Uri addRecipientsUri = new Uri(string.Format(API_ADD_RECIPIENTS, this.WebApiUrl, transferId.ToString()));
			TbfApiRequest addRecipientsApiRequest = new TbfApiRequest(addRecipientsUri, "POST");
			addRecipientsApiRequest.Credentials = this.Credentials;

			string xmlAddRecipientRequest = SerializerUtil.SerializeGeneric<CreateRecipientRequest>(createRecipientRequest);
			addRecipientsApiRequest.SetMessageBody(xmlAddRecipientRequest);

			string responseXml = this.ExecuteRequest(addRecipientsApiRequest);
			if(responseXml == null) {
				Console.WriteLine("Unable to reach server.");
                return new ErrorApiResponse<TransferDetailResponse>(ResponseErrorCode.NetworkFailure);
			}
			TransferDetailResponse transfer;
			try {
				TbfResult<TransferDetailResponse> addRecipientsResponse = SerializerUtil.DeserializeGeneric<TbfResult<TransferDetailResponse>>(responseXml);
				transfer = addRecipientsResponse.Data[0];
			} catch (Exception e) {
				transfer = null;
			}
            addRecipientsApiRequest.Dispose();
            return new SuccessApiResponse<TransferDetailResponse>(transfer, null);
		}

		/// <summary>
		/// Unlike the single-transfer calls, a reply that fails to parse becomes an
		/// UnexpectedServerError here instead of null data in a success response.
		/// </summary>
		public ApiResponse<List<TransferDetailResponse>> GetSentTransfers() {
			Uri getTransfersUri = new Uri(string.Format(API_GET_SENT_TRANSFERS, this.WebApiUrl));
			TbfApiRequest getTransfersApiRequest = new TbfApiRequest(getTransfersUri, "GET");
			getTransfersApiRequest.Credentials = this.Credentials;
			
			string responseXml = this.ExecuteRequest(getTransfersApiRequest);
			if(responseXml == null) {
				Console.WriteLine("Unable to reach server.");
				return new ErrorApiResponse<List<TransferDetailResponse>>(ResponseErrorCode.NetworkFailure);
			}
            // Disposed before parsing since only responseXml is needed from here on.
            getTransfersApiRequest.Dispose();
			List<TransferDetailResponse> transfers = new List<TransferDetailResponse>();
			try {
				TbfResult<TransferDetailResponse> transferResults = SerializerUtil.DeserializeGeneric<TbfResult<TransferDetailResponse>>(responseXml);
				// The Data list is returned as is: an empty server list gives an empty result, and
				// a null Data gives null inside the success response.
				transfers = transferResults.Data;
			} catch (Exception e) {
				return new ErrorApiResponse<List<TransferDetailResponse>>(ResponseErrorCode.UnexpectedServerError);
			}
			return new SuccessApiResponse<List<TransferDetailResponse>>(transfers, null);
		}

        /// <summary>
        /// Same flow as GetSentTransfers, with the qry filter set to the dropbox transfer type.
        /// </summary>
        public ApiResponse<List<TransferDetailResponse>> GetReceivedTransfers() {
            Uri getTransfersUri = new Uri(string.Format(API_GET_RECEIVED_TRANSFERS, this.WebApiUrl));
            TbfApiRequest getTransfersApiRequest = new TbfApiRequest(getTransfersUri, "GET");
            getTransfersApiRequest.Credentials = this.Credentials;

            string responseXml = this.ExecuteRequest(getTransfersApiRequest);
            if (responseXml == null) {
                Console.WriteLine("Unable to reach server.");
                return new ErrorApiResponse<List<TransferDetailResponse>>(ResponseErrorCode.NetworkFailure);
            }
            getTransfersApiRequest.Dispose();
            List<TransferDetailResponse> transfers = new List<TransferDetailResponse>();
            try {
                TbfResult<TransferDetailResponse> transferResults = SerializerUtil.DeserializeGeneric<TbfResult<TransferDetailResponse>>(responseXml);
                transfers = transferResults.Data;
            } catch (Exception e) {
                return new ErrorApiResponse<List<TransferDetailResponse>>(ResponseErrorCode.UnexpectedServerError);
            }
            return new SuccessApiResponse<List<TransferDetailResponse>>(transfers, null);
        }

        public ApiResponse<List<TransferDetailResponse>> GetTransfers(List<Guid> ids) {
            // Example: two ids give "id1,id2" with each Guid in its hyphenated form; an empty list
            // gives an empty filter value, and a null list throws before any request is made.
            string idsAsStr = string.Join(",", (ids.ConvertAll<string>((Guid g) => g.ToString())).ToArray());
            Uri getTransfersUri = new Uri(string.Format(API_GET_TRANSFERS_BY_IDS, this.WebApiUrl,idsAsStr));
			TbfApiRequest getTransfersApiRequest = new TbfApiRequest(getTransfersUri, "GET");
			getTransfersApiRequest.Credentials = this.Credentials;
			
			string responseXml = this.ExecuteRequest(getTransfersApiRequest);
			if(responseXml == null) {
				Console.WriteLine("Unable to reach server.");
				return new ErrorApiResponse<List<TransferDetailResponse>>(ResponseErrorCode.NetworkFailure);
			}
            getTransfersApiRequest.Dispose();
			List<TransferDetailResponse> transfers = new List<TransferDetailResponse>();
			try {
				TbfResult<TransferDetailResponse> transferResults = SerializerUtil.DeserializeGeneric<TbfResult<TransferDetailResponse>>(responseXml);
				transfers = transferResults.Data;
			} catch (Exception e) {
				return new ErrorApiResponse<List<TransferDetailResponse>>(ResponseErrorCode.UnexpectedServerError);
			}
			return new SuccessApiResponse<List<TransferDetailResponse>>(transfers, null);
		}

		/// <summary>
		/// Posts to the expire endpoint with no body; the first Data entry is the transfer after
		/// the change, or null when parsing fails.
		/// </summary>
		public ApiResponse<TransferDetailResponse> ExpireTransfer(Guid id) {
            Uri expireTransferUri = new Uri(string.Format(API_EXPIRE_TRANSFER, this.WebApiUrl, id.ToString()));
			TbfApiRequest expireTransferApiRequest = new TbfApiRequest(expireTransferUri, "POST");
			expireTransferApiRequest.Credentials = this.Credentials;

			string responseXml = this.ExecuteRequest(expireTransferApiRequest);
			if(responseXml == null) {
				Console.WriteLine("Unable to reach server.");
                return new ErrorApiResponse<TransferDetailResponse>(ResponseErrorCode.NetworkFailure);
			}
			TransferDetailResponse transfer;
			try {
				TbfResult<TransferDetailResponse> expireTransferResponse = SerializerUtil.DeserializeGeneric<TbfResult<TransferDetailResponse>>(responseXml);
				transfer = expireTransferResponse.Data[0];
			} catch (Exception e) {
				transfer = null;
			}
            expireTransferApiRequest.Dispose();
		    return new SuccessApiResponse<TransferDetailResponse>(transfer, null);
		}

        /// <summary>
        /// Same flow as ExpireTransfer against the hide endpoint.
        /// </summary>
        public ApiResponse<TransferDetailResponse> HideTransfer(Guid id) {
            Uri hideTransferUri = new Uri(string.Format(API_HIDE_TRANSFER, this.WebApiUrl, id.ToString()));
            TbfApiRequest hideTransferApiRequest = new TbfApiRequest(hideTransferUri, "POST");
            hideTransferApiRequest.Credentials = this.Credentials;

            string responseXml = this.ExecuteRequest(hideTransferApiRequest);
            if (responseXml == null) {
                Console.WriteLine("Unable to reach server.");
                return new ErrorApiResponse<TransferDetailResponse>(ResponseErrorCode.NetworkFailure);
            }
            TransferDetailResponse transfer;
            try {
                TbfResult<TransferDetailResponse> hideTransferResponse = SerializerUtil.DeserializeGeneric<TbfResult<TransferDetailResponse>>(responseXml);
                transfer = hideTransferResponse.Data[0];
            } catch (Exception e) {
                transfer = null;
            }
            hideTransferApiRequest.Dispose();
            return new SuccessApiResponse<TransferDetailResponse>(transfer, null);
        }

		//File Methods

		public ApiResponse<CreateFileResponse> AddFile(Guid id, CreateFileRequest createFileRequest) {
			// The CreateFileRequest is posted under the transfer id; the parsed CreateFileResponse
			// is null when the reply has no Data entry or cannot be parsed.
			Uri addFileUri = new Uri(string.Format(API_ADD_FILE, this.WebApiUrl, id.ToString()));
			TbfApiRequest addFileApiRequest = new TbfApiRequest(addFileUri, "POST");
			addFileApiRequest.Credentials = this.Credentials;

			string xmlCreateFileRequest = SerializerUtil.SerializeGeneric<CreateFileRequest>(createFileRequest);
			addFileApiRequest.SetMessageBody(xmlCreateFileRequest);

			string responseXml = this.ExecuteRequest(addFileApiRequest);
			if(responseXml == null) {
				Console.WriteLine("Unable to reach server.");
				return new ErrorApiResponse<CreateFileResponse>(ResponseErrorCode.NetworkFailure);
			}
            // Kept so callers see the server's status next to the parsed file data.
            string statusCode = addFileApiRequest.TbfStatusCode;
			CreateFileResponse createFileResponse = null;
			try {
				TbfResult<CreateFileResponse> createFileResult = SerializerUtil.DeserializeGeneric<TbfResult<CreateFileResponse>>(responseXml);
				createFileResponse = createFileResult.Data[0];
			} catch (Exception e) {
				createFileResponse = null;
			}
            addFileApiRequest.Dispose();
            return new SuccessApiResponse<CreateFileResponse>(createFileResponse, statusCode);
		}

		/// <summary>
		/// Asks the upload URL how much of the file the server already holds and returns the offset
		/// of the next byte to send; an empty URL or a reply with no Range header gives 0.
		/// </summary>
		public long GetBytesUploaded(string apiUploadURL,long fileLength) {
			long result = 0;

			if(apiUploadURL == null || apiUploadURL == String.Empty) {
				Console.WriteLine("GetBytesUploaded: Empty API Upload URL");
				return 0;
			}

			Uri uploadUri = new Uri(apiUploadURL);
			// The probe is a POST with Content-Range 0-0/fileLength, for example 0-0/1048576 for a
			// 1 MiB file.
			TbfApiRequest checkApiRequest = new TbfApiRequest(uploadUri, "POST");
			checkApiRequest.Credentials = this.Credentials;

			//Be sure to set the content-range for the file.  Easiest to set start to 0 for checking available data.
			checkApiRequest.CustomHeaders.Add("Content-Range",string.Format("{0}-{1}/{2}",0,0,fileLength));
			// The reply body is ignored; only the Range response header matters.
			this.ExecuteRequest(checkApiRequest);
			string rangeHeader = checkApiRequest.GetResponseHeader("Range");
			if(rangeHeader != null) {
				string[] ranges = rangeHeader.Split(new[] { "-" }, StringSplitOptions.None);
				// Example: a Range of 0-524287 splits into 0 and 524287, and the increment below
				// gives 524288. A header of 0-0 stays 0. A value without a hyphen or with a
				// non-number throws, and nothing here catches it.
				result = long.Parse(ranges[1]);
				if(result > 0)
					result++;
			}
            checkApiRequest.Dispose();
			return result;
		}

		/// <summary>
		/// Sends one slice of the file as a PUT. It returns the HTTP status name, such as OK, or
		/// null when the indexes are rejected or no reply arrives.
		/// </summary>
		public string UploadChunk(string apiUploadURL,byte[] fileBytes,long start,long end, long fileLength){
			//This checks for obviously wrong data.  
			if(start > end || start >= fileLength && fileLength > 0) {
				Console.WriteLine("*** Upload has strange start or end byte indexes: " + string.Format("{0}-{1}/{2}", start, end, fileLength));
				return null;
			}

			Uri uploadUri = new Uri(apiUploadURL);
			TbfApiRequest uploadApiRequest = new TbfApiRequest(uploadUri, "PUT");
			uploadApiRequest.Credentials = this.Credentials;
			// Accept and ContentType are cleared and response compression turned off, since the
			// body is raw file bytes rather than XML.
			uploadApiRequest.Accept = null;
            uploadApiRequest.CompressResponse = false;
            uploadApiRequest.SetMessageBody(fileBytes);
			uploadApiRequest.ContentType = null;
			// Example: start 0, end 1023 and fileLength 4096 give the header 0-1023/4096.
			uploadApiRequest.CustomHeaders.Add("Content-Range",string.Format("{0}-{1}/{2}",start,end,fileLength));

			string responseXml = this.ExecuteRequest(uploadApiRequest);
			if(responseXml == null) {
				Console.WriteLine("Unable to reach server.");
				return null;
			}

			try {
				// Any exception from reading or parsing the Range header is caught, so the
				// returned status depends only on the HTTP reply.
				string rangeHeader = uploadApiRequest.GetResponseHeader("Range");
				if(rangeHeader != null) {
					string[] ranges = rangeHeader.Split(new[] { "-" }, StringSplitOptions.None);
					long lastByteSent = long.Parse(ranges[1]);
				} else {
					Console.WriteLine("Range header doesn't exist.");
				}
			} catch(Exception e) {
			}

            // The status enum name is read before Dispose; a 500 reply, for example, gives
            // InternalServerError after ExecuteRequest has posted a crash report.
            string statusCode = uploadApiRequest.HttpStatusCode.ToString();
			uploadApiRequest.Dispose();
            return statusCode;
		}

		// This will return the download url for a given file id.  REQUIRES A USER TOKEN
		public ApiResponse<DownloadUrlFileResponse> GetFileDownloadUrl(Guid id, string password) {
			Uri getApiUrl = new Uri(string.Format(API_GET_FILE_DOWNLOAD_URL, this.WebApiUrl, id.ToString()));
			TbfApiRequest getApiDownloadUrl = new TbfApiRequest(getApiUrl,"POST");
            // Only this call asks for WebExceptions to be thrown, so HTTP errors such as a wrong
            // transfer password come back as FileDownloadNotAuthorized, with the status code and
            // description, instead of a null body.
            getApiDownloadUrl.ThrowWebExceptions = true;
			getApiDownloadUrl.Credentials = this.Credentials;

			//Send the download password
			DownloadUrlFileRequest downloadUrlRequest = new DownloadUrlFileRequest() {
				TransferPassword = password
			};
			string xmlDownloadUrlRequest = SerializerUtil.SerializeGeneric<DownloadUrlFileRequest>(downloadUrlRequest);
			getApiDownloadUrl.SetMessageBody(xmlDownloadUrlRequest);

            //Handle this as an error for the calling layer.
            string responseXml = null;
			try {
				// A WebException leaves ExecuteRequest before its 500 check, so no crash report is
				// sent for errors raised this way; exceptions of other types are not caught here.
				responseXml = ExecuteRequest(getApiDownloadUrl);
            }
            catch (WebException err) {   
                // The status is read before the request is disposed, which closes the reply.
                var error = new ErrorApiResponse<DownloadUrlFileResponse>(ResponseErrorCode.FileDownloadNotAuthorized, getApiDownloadUrl.HttpStatusCode.ToString(), getApiDownloadUrl.HttpStatusDescription);
                getApiDownloadUrl.Dispose();
                return error;
            }
            getApiDownloadUrl.Dispose();
			DownloadUrlFileResponse downloadUrlFileResponse = new DownloadUrlFileResponse();
			try {
				TbfResult<DownloadUrlFileResponse> downloadUrlFileResult = SerializerUtil.DeserializeGeneric<TbfResult<DownloadUrlFileResponse>>(responseXml);
				// The empty object made above is replaced here; on any failure the method returns
				// an error instead, so that empty object never reaches the caller.
				downloadUrlFileResponse = downloadUrlFileResult.Data[0];

			} catch(Exception e) {
                Console.WriteLine(e.Message);
                return new ErrorApiResponse<DownloadUrlFileResponse>(ResponseErrorCode.UnexpectedServerError);
			}
            return new SuccessApiResponse<DownloadUrlFileResponse>(downloadUrlFileResponse,null);
		}

		/// <summary>
		/// Only the presence of a reply is checked; the body is discarded, and a success always
		/// carries null data and no status.
		/// </summary>
		public ApiResponse<FinalizeFileResponse> FinalizeFile(Guid transferId,Guid fileId) {
			string responseXml = ExecutePostRequest(string.Format(API_FINALIZE_FILE, this.WebApiUrl, transferId.ToString(),fileId.ToString()));
			if(responseXml == null) {
				Console.WriteLine("Unable to reach server.");
                return new ErrorApiResponse<FinalizeFileResponse>(ResponseErrorCode.NetworkFailure);
			}
            return new SuccessApiResponse<FinalizeFileResponse>(null, null);
		}
		
		/// <summary>
		/// Helper for POSTs without a body: it attaches credentials, runs the request through
		/// ExecuteRequest, disposes it and returns the body string, or null when no reply arrived.
		/// </summary>
		private string ExecutePostRequest(string uri) {
			TbfApiRequest request = new TbfApiRequest(new Uri(uri),"POST");
			request.Credentials = this.Credentials;
			string response = ExecuteRequest(request);
            request.Dispose();
			return response;
		}

		//User/Auth Methods
		public ApiResponse<ApiTokenResponse> Login(LoginRequest loginRequest) {
            Uri loginUri = new Uri(string.Format(API_LOGIN, this.WebApiUrl));
			TbfApiRequest loginApiRequest = new TbfApiRequest(loginUri,"POST");
			loginApiRequest.Credentials = this.Credentials;
			string xmlLoginRequest = SerializerUtil.SerializeGeneric<LoginRequest>(loginRequest);
			loginApiRequest.SetMessageBody(xmlLoginRequest);
			string responseXml = this.ExecuteRequest(loginApiRequest);
			if(responseXml == null) {
				Console.WriteLine("Unable to reach server.");
                return new ErrorApiResponse<ApiTokenResponse>(ResponseErrorCode.NetworkFailure);
			}
            // A non-null TbfStatusCode means the server reported an error, so it is returned as
            // BadRequest with that code before the body is parsed.
            string statusCode = loginApiRequest.TbfStatusCode;
            loginApiRequest.Dispose();
            if (statusCode != null)
            {
                return new ErrorApiResponse<ApiTokenResponse>(ResponseErrorCode.BadRequest, statusCode);
            }
			ApiTokenResponse apiToken = null;
			try {
				TbfResult<ApiTokenResponse> apiTokenResult = SerializerUtil.DeserializeGeneric<TbfResult<ApiTokenResponse>>(responseXml);
				apiToken = apiTokenResult.Data[0];
			} catch(Exception e) {
                // statusCode is always null at this point, so a parse failure becomes a BadRequest
                // with no code.
                return new ErrorApiResponse<ApiTokenResponse>(ResponseErrorCode.BadRequest,statusCode);  
			}
            return new SuccessApiResponse<ApiTokenResponse>(apiToken, statusCode);
		}

        /// <summary>
        /// Copies every Data entry into a new list; a parse failure or a null Data list ends as an
        /// empty list in a success response.
        /// </summary>
        public ApiResponse<List<LocationResponse>> GetLocations()
        {
            Uri getLocationsUri = new Uri(string.Format(API_GET_LOCATIONS, this.WebApiUrl));
            TbfApiRequest getApiRequest = new TbfApiRequest(getLocationsUri, "GET");
            getApiRequest.Credentials = this.Credentials;

            string responseXml = this.ExecuteRequest(getApiRequest);
            if (responseXml == null)
            {
                Console.WriteLine("Unable to reach server.");
                return new ErrorApiResponse<List<LocationResponse>>(ResponseErrorCode.NetworkFailure);
            }
            getApiRequest.Dispose();

            List<LocationResponse> resultList = new List<LocationResponse>();
            try
            {
                TbfResult<LocationResponse> dataRes = SerializerUtil.DeserializeGeneric<TbfResult<LocationResponse>>(responseXml);
                foreach (LocationResponse l in dataRes.Data)
                {
                    resultList.Add(l);
                }
            }
            catch (Exception e)
            {
            }
            return new SuccessApiResponse<List<LocationResponse>>(resultList, null);
        }

        /// <summary>
        /// Calls Execute directly, so ProxySetting is not applied and no crash report is sent;
        /// disposing at once is fine because the body is already a string.
        /// </summary>
        public ApiResponse<List<RecipientResponse>> GetAllRecipients()
        {
            Uri getRecipientsUri = new Uri(string.Format(API_GET_RECIPIENTS, this.WebApiUrl));
            TbfApiRequest getApiRequest = new TbfApiRequest(getRecipientsUri,"GET");
            getApiRequest.Credentials = this.Credentials;
			string responseXml = getApiRequest.Execute();
            getApiRequest.Dispose();

		    //new list of unique recipients.
            List<RecipientResponse> rResultList = new List<RecipientResponse>();
		    try {
                // A null body makes StringReader throw, and the outer catch takes it, giving an
                // empty list.
                var stringReader = new System.IO.StringReader(responseXml);
                System.Xml.XmlReader xr = System.Xml.XmlReader.Create(stringReader);

                System.Xml.XPath.XPathDocument xd = new System.Xml.XPath.XPathDocument(xr);
                System.Xml.XPath.XPathNavigator nav = xd.CreateNavigator();
                // Reads only the Email text nodes under /Result/Data/Recipient rather than
                // deserializing whole recipient models.
                System.Xml.XPath.XPathExpression xpe = nav.Compile(@"/Result/Data/Recipient/Email");
                System.Xml.XPath.XPathNodeIterator xni = nav.Select(xpe);
                try {
                    while (xni.MoveNext()) {
                        System.Xml.XPath.XPathNavigator nav2 = xni.Current.Clone();
                        // Duplicates are dropped after trimming, with an ordinal, case-sensitive
                        // match: " x " and "x" give one entry, "X" and "x" give two. Each check
                        // scans the list, so cost grows with the square of the count.
                        if (!rResultList.Exists(rr => rr.Email == nav2.Value.Trim())) {
                            rResultList.Add(new RecipientResponse() { Email = nav2.Value.Trim() });
                        };
                    }
                }
                catch (Exception ex) {
                    // An error while walking the nodes keeps the entries collected so far.
                    Console.WriteLine(ex.Message);
                }
			} catch(Exception e) {
                //kind of eating this error
			}
            return new SuccessApiResponse<List<RecipientResponse>>(rResultList, null);
        }

		/// <summary>
		/// Dispose comes before the null check since only the body string is used afterwards; a
		/// parse failure or empty Data gives null data in a success response.
		/// </summary>
		public ApiResponse<UserDetailResponse> GetUserInfo() {
			Uri getUserInfo = new Uri(string.Format(API_GET_USER_DETAILS, this.WebApiUrl));
			TbfApiRequest getApiRequest = new TbfApiRequest(getUserInfo,"GET");
			getApiRequest.Credentials = this.Credentials;
			// Like GetAllRecipients, this bypasses ExecuteRequest.
			string responseXml = getApiRequest.Execute();
            getApiRequest.Dispose();
			if(responseXml == null) {
				Console.WriteLine("Unable to reach server.");
				return new ErrorApiResponse<UserDetailResponse>(ResponseErrorCode.NetworkFailure);
			}

			UserDetailResponse response = null;
			try {
				TbfResult<UserDetailResponse> dataRes = SerializerUtil.DeserializeGeneric<TbfResult<UserDetailResponse>>(responseXml);
				response = dataRes.Data[0];
			} catch(Exception e) {
			}

			return new SuccessApiResponse<UserDetailResponse>(response, null);
		}

        /// <summary>
        /// No reply gives NetworkFailure, while an unparsable reply gives a success with null data.
        /// </summary>
        public ApiResponse<PlanResponse> GetCurrentPlan() {
            Uri getUserPlan = new Uri(string.Format(API_GET_CURRENT_ACCOUNT_PLAN, this.WebApiUrl));
            TbfApiRequest getApiRequest = new TbfApiRequest(getUserPlan, "GET");
            getApiRequest.Credentials = this.Credentials;
            string responseXml = this.ExecuteRequest(getApiRequest);
            getApiRequest.Dispose();
            if (responseXml == null) {
                Console.WriteLine("Unable to reach server.");
                return new ErrorApiResponse<PlanResponse>(ResponseErrorCode.NetworkFailure);
            }

            PlanResponse response = null;
            try {
                TbfResult<PlanResponse> dataRes = SerializerUtil.DeserializeGeneric<TbfResult<PlanResponse>>(responseXml);
                response = dataRes.Data[0];
            } catch (Exception e) {
            }
            return new SuccessApiResponse<PlanResponse>(response, null);
        }

        /// <summary>
        /// Same flow as GetCurrentPlan for the account storage endpoint.
        /// </summary>
        public ApiResponse<StorageResponse> GetStorageSpace()
        {
            Uri storageSpace = new Uri(string.Format(API_GET_CURRENT_ACCOUNT_STORAGE, this.WebApiUrl));
            TbfApiRequest getApiRequest = new TbfApiRequest(storageSpace, "GET");
            getApiRequest.Credentials = this.Credentials;
            string responseXml = this.ExecuteRequest(getApiRequest);
            getApiRequest.Dispose();
            if (responseXml == null) {
                Console.WriteLine("Unable to reach server.");
                return new ErrorApiResponse<StorageResponse>(ResponseErrorCode.NetworkFailure);
            }

            StorageResponse response = null;
            try {
                TbfResult<StorageResponse> dataRes = SerializerUtil.DeserializeGeneric<TbfResult<StorageResponse>>(responseXml);
                response = dataRes.Data[0];
            } catch (Exception e) {
            }
            return new SuccessApiResponse<StorageResponse>(response, null);
        }

        /// <summary>
        /// Returns the model itself, not an ApiResponse, so no reply and an unparsable reply both
        /// end as null and callers cannot tell them apart.
        /// </summary>
        public WindowsAppVersionResponse GetCurrentVersionNumber() {
            Uri getCurrentVersionNumber = new Uri(string.Format(API_GET_LATEST_CLIENT_VERSION, this.WebApiUrl));
            TbfApiRequest getApiRequest = new TbfApiRequest(getCurrentVersionNumber, "GET");
            getApiRequest.Credentials = this.Credentials;
            string responseXml = this.ExecuteRequest(getApiRequest); 
            getApiRequest.Dispose();

			WindowsAppVersionResponse response = null;
            try {
                // A null body goes straight to the deserializer; any exception from it or from the
                // Data[0] read is caught and leaves response null.
                TbfResult<WindowsAppVersionResponse> dataRes = SerializerUtil.DeserializeGeneric<TbfResult<WindowsAppVersionResponse>>(responseXml);
				response = dataRes.Data[0];
            } catch (Exception e) {
            }
            return response;
        }

		/// <summary>
		/// Same flow as GetCurrentVersionNumber for the CLI client version endpoint, with the same
		/// null result on failure.
		/// </summary>
		public CLIClientVersionResponse GetCurrentCLIClientVersionNumber() {
			Uri getCurrentCLIVersionNumber = new Uri(string.Format(API_GET_LATEST_CLI_CLIENT_VERSION, this.WebApiUrl));
			TbfApiRequest getApiRequest = new TbfApiRequest(getCurrentCLIVersionNumber, "GET");
			getApiRequest.Credentials = this.Credentials;
			string responseXml = this.ExecuteRequest(getApiRequest);
			getApiRequest.Dispose();

			CLIClientVersionResponse response = null;
			try {
				TbfResult<CLIClientVersionResponse> dataRes = SerializerUtil.DeserializeGeneric<TbfResult<CLIClientVersionResponse>>(responseXml);
				response = dataRes.Data[0];
			} catch(Exception e) {
			}
			return response;
		}


    }
}
