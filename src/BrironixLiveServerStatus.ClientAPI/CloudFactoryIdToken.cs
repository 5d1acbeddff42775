/*
 * Reads the claims of a login ID token. Parse decodes the payload segment from base64url and
 * deserializes it through the DataMember names. Initialize then turns the roles and sites claims,
 * which arrive as strings holding JSON arrays, into sorted lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace Brironix.CloudFactory.ClientAPI
{
    // Models the compacted (base-64-encoded) ID token returned during a successful login
    [DataContract]
    public class CloudFactoryIdToken
    {
        public static CloudFactoryIdToken Parse(string serializedToken)
        {
            // The payload is the second dot-separated segment; - and _ are mapped back to + and /
            // so that Convert can decode it.
            var base64 = PadBase64(serializedToken.Split('.')[1].Replace('-', '+').Replace('_', '/'));

            var deserialized = JsonConvert.DeserializeObject<CloudFactoryIdToken>(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));
            deserialized.Initialize();
            return deserialized;
        }

        private static string PadBase64(string base64)
        {
            // Pads the string to a multiple of four: length 10 gives (4 - 2) % 4 = 2 '='
            // characters, and length 12 gives 0.
            var difference = (4 - (base64.Length % 4)) % 4;
            return base64.PadRight(base64.Length + difference, '=');
        }

        [DataMember(Name = "admin")]
        public bool UserIsAdmin { get; private set; }

        [DataMember(Name = "emailAddress")]
        public string EmailAddress { get; private set; }

        [DataMember(Name = "roles")]
        private string RoleJson { get; set; }
        public IList<string> Roles { get; private set; }

        [DataMember(Name = "sites")]
        private string SiteJson { get; set; }
        public IList<string> SiteIDs { get; private set; }

        private CloudFactoryIdToken()
        {
        }

        private void Initialize()
        {
            // A missing claim becomes an empty list rather than null.
            this.Roles = JsonConvert.DeserializeObject<IList<string>>(this.RoleJson ?? "[]")
                .OrderBy(role => role)
                .ToList();

            this.SiteIDs = JsonConvert.DeserializeObject<IList<string>>(this.SiteJson ?? "[]")
                .OrderBy(siteID => siteID)
                .ToList();
        }
    }
}
