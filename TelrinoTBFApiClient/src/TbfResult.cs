/*
 * XML result envelope under a Result root, with a numeric code, a message and a list of items in
 * public fields; the single-item constructors wrap their argument in a one-element list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient
{
    [XmlRoot("Result", ElementName = "Result")]
    public class TbfResult<T>
    {
        public Int32 ErrorCode;
        public String Message;
        public List<T> Data;

        public TbfResult() { }

        /// <summary>
        /// Sets ErrorCode to 200, the numeric value of HttpStatusCode.OK, and leaves Message null.
        /// </summary>
        public TbfResult(List<T> data)
        {
            ErrorCode = 200;
            Data = data;
        }

        public TbfResult(T data) : this(new List<T>(){data}) { }

        /// <summary>
        /// With T as String, new TbfResult&lt;String&gt;(404, "x") binds here and not to the
        /// (Int32, T) overload, because C# prefers a concretely typed parameter over a type
        /// parameter; "x" goes into Message and Data stays null.
        /// </summary>
        public TbfResult(Int32 code, String message)
        {
            ErrorCode = code;
            Message = message;
        }

        public TbfResult(Int32 errorCode, List<T> data)
        {
            ErrorCode = errorCode;
            Data = data;
        }

        public TbfResult(Int32 errorCode, T data) : this(errorCode, new List<T>() { data }) { }

        public TbfResult(Int32 errorCode, String message, List<T> data)
        {
            ErrorCode = errorCode;
            Message = message;
            Data = data;
        }

        public TbfResult(Int32 errorCode, String message, T data) : this(errorCode, message, new List<T>() { data }) { }
    }
}
