/*
 * Named string constants for file states, each constant's value being the same text as its name.
 */
namespace Telrino.TBF.ApiClient.Models
{
    public static class FileStatus
    {
        public const string Available = "Available";
        public const string Deleted = "Deleted";

        public const string PendingDelete = "PendingDelete";
        public const string Incomplete = "Incomplete";
        public const string Complete = "Complete";
    }
}
