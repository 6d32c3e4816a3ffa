/*
 * Builds an API wrapper for each call from the shared profile's credentials and the configured web
 * API URL.
 */
using Telrino.TBF.ApiClient;
using Telrino.TBF.WinClientWPF.Properties;

namespace Telrino.TBF.WinClientWPF
{
    public static class ApiClientFactory
    {
        public static TbfApiWrapper GetApiWrapper()
        {
            // Reads credentials from the shared profile at call time, so each new wrapper uses
            // whatever credentials the profile holds then.
            Profile profile = Profile.Instance;
            TbfApiWrapper apiWrapper = new TbfApiWrapper(profile.Credentials, Settings.Default.WebApiUrl);
            return apiWrapper;
        }
    }
}
