/*
 * Data contract for one site from the sites API, mapping the JSON fields siteId, siteName and
 * region to read-only properties.
 */
using System.Runtime.Serialization;

namespace Brironix.CloudFactory.ClientAPI
{
    [DataContract]
    public class APISite
    {
        [DataMember(Name = "siteId")]
        public string Id { get; private set; }

        [DataMember(Name = "siteName")]
        public string Name { get; private set; }

        [DataMember(Name = "region")]
        public string Region { get; private set; }
    }
}
