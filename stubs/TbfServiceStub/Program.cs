// Starts the service stand-in (stubs/), and with --s3-port the S3 stand-in beside it, on
// 127.0.0.1 until the process is stopped.
using System;
using System.IO;
using System.Threading;

namespace TbfServiceStub
{
    public static class Program
    {
        /// <summary>
        /// Arguments: [--port N] [--s3-port M] [--data stubdata.xml]. Port 0 picks a free one.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = 8080;
            int s3Port = -1;
            string dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubdata.xml");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--s3-port": s3Port = int.Parse(args[i + 1]); break;
                    case "--data": dataPath = args[i + 1]; break;
                    default: throw new ArgumentException("Unknown argument " + args[i]);
                }
            }

            S3Stub s3 = null;
            if (s3Port >= 0)
            {
                s3 = new S3Stub(s3Port);
                s3.Start();
                Console.WriteLine("S3 stand-in: " + s3.BaseUrl + " (set AWS_ENDPOINT_URL_S3=" + s3.BaseUrl + " and AWS_REGION=us-east-1 for the client)");
            }
            TbfService service = new TbfService(StubData.Load(dataPath), port, s3);
            service.Start();
            Console.WriteLine("Service stand-in: WebApiUrl=" + service.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
