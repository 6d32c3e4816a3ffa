/*
 * Tests login and the way TbfApiWrapper sorts failures, against the shared service stub. A good
 * login returns a token and the confirmation code that the stub data holds for the account. A raw
 * TbfApiRequest whose body is written to its stream gets the same reply. A wrong password, a call
 * without a token and a server that cannot be reached each end in their own kind of response.
 */
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using Xunit;

namespace TelrinoTBF.Tests
{
    [Collection("service")]
    public class LoginTests
    {
        private readonly ServiceFixture fixture;

        public LoginTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void LoginGivesTokenAndConfirmationCode()
        {
            // Empty TbfCredentials means no token, which is how the client stands before it logs
            // in.
            TbfApiWrapper api = new TbfApiWrapper(new TbfCredentials(), fixture.Service.BaseUrl);
            ApiResponse<ApiTokenResponse> response = api.Login(new LoginRequest() { Email = "demo@example.com", Password = "demo-password" });
            Assert.True(response.Success);
            Assert.NotEqual(System.Guid.Empty, response.Response.ApiTokenId);
            Assert.Equal(System.Guid.Parse("0f6b9c1e-3d2a-4c57-9e61-2b7d8a4f5c01"), response.Response.UserConfirmationCode);

            // The same login with its body written to the request stream instead of set first.
            TbfApiRequest streamed = new TbfApiRequest(fixture.Service.BaseUrl + "/auth/login", "POST");
            // The body is serialized with the same SerializerUtil as the wrapper and encoded as
            // UTF-8, so the stub gets the same XML as from api.Login.
            byte[] body = System.Text.Encoding.UTF8.GetBytes(Telrino.TBF.ApiClient.Utilities.SerializerUtil.SerializeGeneric(new LoginRequest() { Email = "demo@example.com", Password = "demo-password" }));
            streamed.GetRequestStream().Write(body, 0, body.Length);
            // Execute returns the reply as text, so the check looks for the token's XML element.
            Assert.Contains("<ApiTokenId>", streamed.Execute());
        }

        [Fact]
        public void WrongPasswordIsRefusedWith103()
        {
            TbfApiWrapper api = new TbfApiWrapper(new TbfCredentials(), fixture.Service.BaseUrl);
            ErrorApiResponse<ApiTokenResponse> response = Assert.IsType<ErrorApiResponse<ApiTokenResponse>>(
                api.Login(new LoginRequest() { Email = "demo@example.com", Password = "wrong" }));
            // Two separate fields are checked: ErrorCode gives the kind of failure, and StatusCode
            // carries the service's own status.
            Assert.Equal(ResponseErrorCode.BadRequest, response.ErrorCode);
            Assert.Equal(TbfStatusCode.EmailPasswordInvalid, response.StatusCode);
        }

        [Fact]
        public void CallsWithoutATokenGetNoData()
        {
            TbfApiWrapper api = new TbfApiWrapper(new TbfCredentials(), fixture.Service.BaseUrl);
            ApiResponse<PlanResponse> plan = api.GetCurrentPlan();
            // Without a token the call yields a response with no data rather than an exception.
            Assert.Null(plan.Response);
        }

        [Fact]
        public void UnreachableServerIsANetworkFailure()
        {
            TbfApiWrapper api = new TbfApiWrapper(new TbfCredentials(), "http://127.0.0.1:1");
            ErrorApiResponse<ApiTokenResponse> response = Assert.IsType<ErrorApiResponse<ApiTokenResponse>>(
                api.Login(new LoginRequest() { Email = "demo@example.com", Password = "demo-password" }));
            // Port 1 on the loopback address refuses the connection, which is reported as
            // NetworkFailure rather than as a bad request.
            Assert.Equal(ResponseErrorCode.NetworkFailure, response.ErrorCode);
        }
    }
}
