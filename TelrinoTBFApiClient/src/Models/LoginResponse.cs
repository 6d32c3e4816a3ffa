/*
 * Login result that nests the API token model and the user confirmation model.
 */
namespace Telrino.TBF.ApiClient.Models
{
    public class LoginResponse
    {
        public ApiTokenResponse ApiToken { get; set; }
        public UserConfirmationResponse User { get; set; }
    }
}
