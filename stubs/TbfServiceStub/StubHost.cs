// Part of the service and S3 stand-ins (stubs/): a small HTTP host on a loopback address that
// hands every request to its subclass and writes the reply it returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TbfServiceStub
{
    /// <summary>
    /// Listens on loopback with HttpListener: Start runs a background accept loop that queues each
    /// request to the thread pool, reads its body whole, and passes it to Handle, or to Fail if
    /// Handle throws. The StubReply sets status, headers and body. Port 0 takes a free port found
    /// by briefly binding a TcpListener.
    /// </summary>
    public class StubReply
    {
        public int Status = 200;
        public string Description;
        public string ContentType = "application/xml;charset=utf-8";
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
    }

    public abstract class StubHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string BaseUrl { get; private set; }

        /// <summary>
        /// Port 0 picks a free port.
        /// </summary>
        protected StubHost(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            StubReply reply;
            try
            {
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                reply = Handle(context.Request, body.ToArray());
            }
            catch (Exception e)
            {
                reply = Fail(e);
            }

            try
            {
                HttpListenerResponse response = context.Response;
                response.StatusCode = reply.Status;
                if (reply.Description != null)
                {
                    response.StatusDescription = reply.Description;
                }
                response.ContentType = reply.ContentType;
                foreach (KeyValuePair<string, string> header in reply.Headers)
                {
                    response.Headers[header.Key] = header.Value;
                }
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // The client went away mid-reply, as a stopped download does.
            }
        }

        protected abstract StubReply Handle(HttpListenerRequest request, byte[] body);

        /// <summary>
        /// The reply when Handle itself fails: HTTP 500, as a server answers.
        /// </summary>
        protected abstract StubReply Fail(Exception e);

        public void Dispose()
        {
            listener.Close();
        }
    }
}
