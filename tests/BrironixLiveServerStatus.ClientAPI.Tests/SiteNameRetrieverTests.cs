using System;
using System.Net.Http;
using Xunit;

namespace Brironix.CloudFactory.ClientAPI.Tests
{
    public class SiteNameRetrieverTests : IClassFixture<ReportsApiFixture>, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this count starts at zero in every test.
        /// </summary>
        private int logins;
        private readonly SiteNameRetriever retriever;

        public SiteNameRetrieverTests(ReportsApiFixture api)
        {
            Environment.SetEnvironmentVariable("CLOUDFACTORY_PROXY", api.Address);
            retriever = new SiteNameRetriever("bob", withPassword =>
            {
                logins++;
                withPassword("builder-2");
            });
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CLOUDFACTORY_PROXY", null);
        }

        [Fact]
        public void SiteNameForLogsInOnceForTwoLookUps()
        {
            Assert.Equal("Leeds Works", retriever.SiteNameFor("7"));
            Assert.Equal("Ohio Plant", retriever.SiteNameFor("12"));
            Assert.Equal(1, logins);
        }

        [Fact]
        public void SiteNameForAnUnknownSiteThrows()
        {
            Assert.Throws<HttpRequestException>(() => retriever.SiteNameFor("99"));
        }
    }
}
