using System;
using System.IO;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using TbfServiceStub;
using Xunit;

namespace TelrinoTBF.Tests
{
    /// <summary>
    /// One service stand-in for the tests, on a free port, with the shipped accounts.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public TbfService Service { get; private set; }

        public ServiceFixture()
        {
            Service = new TbfService(StubData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubdata.xml")), 0);
            Service.Start();
        }

        /// <summary>
        /// A wrapper signed in as the given account, as the client builds it after login.
        /// </summary>
        public TbfApiWrapper SignIn(string email = "demo@example.com", string password = "demo-password")
        {
            return SignIn(Service, email, password);
        }

        public static TbfApiWrapper SignIn(TbfService service, string email = "demo@example.com", string password = "demo-password")
        {
            TbfApiWrapper api = new TbfApiWrapper(new TbfCredentials(), service.BaseUrl);
            api.Credentials = new TbfCredentials(api.Login(new LoginRequest() { Email = email, Password = password }).Response.ApiTokenId);
            return api;
        }

        public void Dispose()
        {
            Service.Dispose();
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
