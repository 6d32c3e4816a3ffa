using System;

namespace Telrino.TBF.ApiClient
{
    /// <summary>
    /// The request TbfApiWrapper sends: a TbfRequest whose HTTP verb is given as text, such as
    /// "POST", and whose body is set with SetMessageBody.
    /// </summary>
    public class TbfApiRequest : TbfRequest
    {
        public TbfApiRequest(Uri uri, string verb)
            : base(uri, (TbfRequestType)Enum.Parse(typeof(TbfRequestType), verb))
        {
        }

        public TbfApiRequest(string url, string verb) : this(new Uri(url), verb)
        {
        }

        public void SetMessageBody(string body)
        {
            SetRequestPayload(body);
        }

        public void SetMessageBody(byte[] body)
        {
            SetRequestPayload(body);
        }
    }
}
