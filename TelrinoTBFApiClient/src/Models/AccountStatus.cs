/*
 * Named string constants for the four account states, so callers compare against one shared
 * spelling.
 */
namespace Telrino.TBF.ApiClient.Models
{
    public static class AccountStatus
    {
        public const string Active = "Active";
        public const string Cancelled = "Cancelled";
        public const string Suspended = "Suspended";
        public const string Incomplete = "Incomplete";
    }
}
