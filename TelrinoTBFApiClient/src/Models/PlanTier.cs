/*
 * Named string constants for plan tiers, from Anonymous through Team, each constant's value being
 * the same text as its name.
 */
namespace Telrino.TBF.ApiClient.Models
{
    public static class PlanTier
    {
        public const string Anonymous = "Anonymous";
        public const string Free = "Free";
        public const string Basic = "Basic";
        public const string Pro = "Pro";
        public const string Business = "Business";
        public const string Corporate = "Corporate";
        public const string Team = "Team";
    }
}
