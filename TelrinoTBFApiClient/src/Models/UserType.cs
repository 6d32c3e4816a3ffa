/*
 * Named string constants for the four user types, each constant's value being its own name.
 */
namespace Telrino.TBF.ApiClient.Models
{
    public static class UserType
    {
        public const string General = "General";
        public const string Admin = "Admin";
        public const string Anonymous = "Anonymous";
        public const string DropBox = "DropBox";
    }
}
