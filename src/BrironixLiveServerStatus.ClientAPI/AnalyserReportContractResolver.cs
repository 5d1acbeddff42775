using Newtonsoft.Json.Serialization;

namespace Brironix.ERPAnalyser.Core
{
    // Writes the report's property names in camelCase, as the reports API names them
    public class AnalyserReportContractResolver : CamelCasePropertyNamesContractResolver
    {
    }
}
