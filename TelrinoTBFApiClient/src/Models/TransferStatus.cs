/*
 * Named string constants for the five transfer states, so code compares statuses by one shared
 * spelling.
 */
namespace Telrino.TBF.ApiClient.Models
{
    public static class TransferStatus
    {
        public const string Available = "Available";
        public const string Suspended = "Suspended";
        public const string Expired = "Expired";
        public const string Incomplete = "Incomplete";
        public const string Cancelled = "Cancelled";
    }
}
