/*
 * Tests the static settings: report JSON naming, the API address chosen by APISettings.UseStaging,
 * and how the ProxySettings modes route ProxyClient.TranslateUri. These tests change process-wide
 * state, so each restores it in finally. The assembly attribute below turns off parallel runs so
 * that other classes, such as the one that sets CLOUDFACTORY_PROXY, never see that state
 * half-changed.
 */
using System;
using Brironix.CloudFactory.Shared.ProxyClient;
using Brironix.ERPAnalyser.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brironix.CloudFactory.ClientAPI.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ReportJsonUsesCamelCaseNames()
        {
            var report = new AnalyserReportV10Document { Id = "r1", ERPAnalyserVersion = "10.2", SiteId = 7 };

            var compact = report.ToString();
            var indented = report.ToStringIndented();

            // Both outputs must use camelCase names, with id before erpAnalyserVersion; the
            // compact one stays on one line and the indented one uses two-space indents.
            Assert.StartsWith("{\"id\":\"r1\",\"erpAnalyserVersion\":\"10.2\",", compact);
            Assert.Contains("\"siteId\":7,", compact);
            Assert.DoesNotContain("\n", compact);
            Assert.Contains("\n  \"erpAnalyserVersion\": \"10.2\",", indented);
        }

        [Fact]
        public void DefaultApiUrlFollowsUseStaging()
        {
            try
            {
                Assert.Equal("https://reports-api.example", DefaultApiUrl.Value);
                APISettings.UseStaging = true;
                Assert.Equal("https://reports-api-staging.example", DefaultApiUrl.Value);
            }
            finally
            {
                APISettings.UseStaging = false;
            }
        }

        [Fact]
        public void ProxySettingsChooseHowTranslateUriRoutes()
        {
            var uri = new Uri("https://reports-api.example/api/sites/3?x=1");
            var relayed = new Uri("http://127.0.0.1:5080/relay/api/sites/3?x=1");
            try
            {
                // With the variable unset, Default passes the URI through and AlwaysUseProxy
                // throws. With a relay that ends in a slash, Default and AlwaysUseProxy both
                // relay, and NeverUseProxy passes the URI through.
                Environment.SetEnvironmentVariable("CLOUDFACTORY_PROXY", null);
                ProxySettings.UseDefault();
                Assert.Equal(uri, ProxyClient.TranslateUri(uri));
                ProxySettings.AlwaysUseProxy();
                Assert.Throws<Exception>(() => ProxyClient.TranslateUri(uri));

                Environment.SetEnvironmentVariable("CLOUDFACTORY_PROXY", "http://127.0.0.1:5080/relay/");
                Assert.Equal(relayed, ProxyClient.TranslateUri(uri));
                ProxySettings.UseDefault();
                Assert.Equal(relayed, ProxyClient.TranslateUri(uri));
                ProxySettings.NeverUseProxy();
                Assert.Equal(uri, ProxyClient.TranslateUri(uri));
            }
            finally
            {
                ProxySettings.UseDefault();
                Environment.SetEnvironmentVariable("CLOUDFACTORY_PROXY", null);
            }
        }
    }
}
