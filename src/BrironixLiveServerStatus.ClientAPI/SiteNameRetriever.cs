/*
 * Looks up a site's display name from the sites API, logging in when needed and reusing the bearer
 * token until it nears expiry. The password is never stored: WithPassword is handed a callback and
 * must call it with the password, and the token request runs inside that callback. Auth and
 * AuthExpiry persist between SiteNameFor calls on the same instance.
 */
using Brironix.CloudFactory.Shared.ProxyClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Brironix.CloudFactory.ClientAPI
{
    public class SiteNameRetriever
    {
        private string Username { get; set; }
        private Action<Action<string>> WithPassword { get; set; }

        private CloudFactoryAuth Auth { get; set; }

        private DateTime AuthExpiry { get; set; }

        public SiteNameRetriever(string username, Action<Action<string>> withPassword)
        {
            this.Username = username;
            this.WithPassword = withPassword;
        }

        public string SiteNameFor(string siteId)
        {
            using (var client = new HttpClient())
            {
                client.BaseAddress = ProxyClient.TranslateUri(new Uri(DefaultApiUrl.Value));
                client.Timeout = TimeSpan.FromMinutes(5);

                // Logs in when there is no token or less than five minutes remain, so a token with
                // Expires_In 3600 is reused for about 55 minutes.
                if (this.Auth == null || this.AuthExpiry <= DateTime.UtcNow + TimeSpan.FromMinutes(5))
                {
                    Login(client);
                }
                // Depends on Login having set Auth, which happens only if WithPassword invoked its
                // callback.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Auth.Access_Token);

                var response = client.GetAsync($"api/sites/{siteId}").Result;
                // A non-success status throws HttpRequestException instead of returning a name.
                response.EnsureSuccessStatusCode();

                var apiSite = JsonConvert.DeserializeObject<APISite>(response.Content.ReadAsStringAsync().Result);
                return apiSite.Name;
            }
        }

        private void Login(HttpClient client)
        {
            this.WithPassword((password) =>
            {
                // The resource field is the untranslated default URL, while requests go to the
                // proxy-translated address.
                FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> {
                    { "grant_type", "password" },
                    { "username", this.Username },
                    { "password", password },
                    { "resource", DefaultApiUrl.Value },
                    { "scope", "offline_access openid"},
                });

                HttpResponseMessage response = client.PostAsync("connect/token", form).Result;
                string content = response.Content.ReadAsStringAsync().Result;
                
                if (response.IsSuccessStatusCode)
                {
                    this.Auth = JsonConvert.DeserializeObject<CloudFactoryAuth>(content);
                    // Expiry is counted in UTC from the moment the response is read, to match the
                    // check in SiteNameFor.
                    this.AuthExpiry = DateTime.UtcNow + TimeSpan.FromSeconds(this.Auth.Expires_In);
                }
                else
                {
                    throw new Exception($"Login Error:{content}");
                }
            });
        }
    }
}
