/*
 * Named string constants for an account plan's state, one for each of three values.
 */
namespace Telrino.TBF.ApiClient.Models
{
    public static class AccountPlanStatus
    {
        public const string Active = "Active";
        public const string Delinquent = "Delinquent";
        public const string Inactive = "Inactive";
    }
}
