/*
 * One process-wide switch; when true, DefaultApiUrl.Value gives the staging address.
 */
namespace Brironix.ERPAnalyser.Core
{
    public static class APISettings
    {
        public static bool UseStaging { get; set; }
    }
}
