/*
 * Wraps the outcome of an API call in one generic shape: ApiResponse<T> carries a Success flag,
 * the payload and a text status code. Each subclass sets that flag in the constructor every other
 * overload chains into, so Success is true or false by type alone.
 */
using System;
using System.Net;

namespace Telrino.TBF.ApiClient
{
    public class ApiResponse<T>   
    {
        public Boolean Success { get; set; }
        public T Response { get; set; }
        public String StatusCode { get; set; }
    }

    public class SuccessApiResponse<T> : ApiResponse<T>
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        
        public SuccessApiResponse() : this (HttpStatusCode.OK) { }

        /// <summary>
        /// Leaves Response at default(T) and StatusCode null; for example, new
        /// SuccessApiResponse&lt;Int32&gt;() gives Success true, Response 0, StatusCode null and
        /// HttpStatusCode OK.
        /// </summary>
        public SuccessApiResponse(HttpStatusCode httpStatusCode) : this(default(T), null, httpStatusCode) { }
        
        public SuccessApiResponse(T response, String tbfStatusCode) : this(response, tbfStatusCode, HttpStatusCode.OK) { }

        public SuccessApiResponse(T response, String tbfStatusCode, HttpStatusCode httpStatusCode)
        {
            Success = true;
            HttpStatusCode = httpStatusCode;
            Response = response;
            StatusCode = tbfStatusCode;
        }
    }

    public class ErrorApiResponse<T> : ApiResponse<T>
    {
        public ResponseErrorCode ErrorCode { get; set; }
        public String ErrorMessage { get; set; }

        /// <summary>
        /// Fills StatusCode and ErrorMessage with String.Empty rather than null, while the success
        /// path can leave StatusCode null.
        /// </summary>
        public ErrorApiResponse(ResponseErrorCode errorCode) : this(errorCode, String.Empty) { }
        
        public ErrorApiResponse(ResponseErrorCode errorCode, String statusCode) : this(errorCode, statusCode, String.Empty) { }
        
        public ErrorApiResponse(ResponseErrorCode errorCode, String statusCode, String errorMessage)
        {
            Success = false;
            Response = default(T);
            ErrorCode = errorCode;
            StatusCode = statusCode;
            ErrorMessage = errorMessage;
        }
    }
}
