namespace Brironix.CloudFactory.ClientAPI
{
    // Models the response to the Login request
    public class CloudFactoryAuth
    {
        /// <summary>
        /// Names match the token response fields; Json.NET matches them case-insensitively.
        /// </summary>
        public string Access_Token { get; set; }
        public string Id_Token { get; set; }
        public int Expires_In { get; set; }
    }
}
