/*
 * Builds the reports API base URL, adding a -staging suffix to the host when
 * APISettings.UseStaging is set.
 */
using Brironix.ERPAnalyser.Core;

namespace Brironix.CloudFactory.ClientAPI
{
    public static class DefaultApiUrl
    {
        public static string Value
        {
            get
            {
                return $"https://reports-api{(APISettings.UseStaging ? "-staging" : "")}.example";
            }
        }
    }
}
