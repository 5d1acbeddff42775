using System;
using System.Buffers.Text;
using System.Diagnostics;
using System.IO;
using System.Text;
using ReportsApi;
using Xunit;

namespace Brironix.CloudFactory.ClientAPI.Tests
{
    public class AnalysisReportClientTests : IClassFixture<ReportsApiFixture>
    {
        private readonly ReportsApiFixture api;

        public AnalysisReportClientTests(ReportsApiFixture api)
        {
            this.api = api;
        }

        private AnalysisReportClient LoggedIn()
        {
            var client = new AnalysisReportClient(api.Address, 7, "ada", "lovelace-1");
            client.Login();
            return client;
        }

        [Fact]
        public void LoginKeepsTheTokens()
        {
            var client = LoggedIn();

            Assert.NotEmpty(client.auth.Access_Token);
            Assert.Equal(3600, client.auth.Expires_In);
        }

        [Fact]
        public void LoginWithAWrongPasswordThrows()
        {
            var client = new AnalysisReportClient(api.Address, 7, "ada", "wrong");

            var error = Assert.Throws<Exception>(() => client.Login());
            Assert.StartsWith("Login Error:", error.Message);
            Assert.Contains("invalid_grant", error.Message);
        }

        [Fact]
        public void IdTokenNamesTheUser()
        {
            var token = CloudFactoryIdToken.Parse(LoggedIn().auth.Id_Token);

            Assert.True(token.UserIsAdmin);
            Assert.Equal("ada@example.com", token.EmailAddress);
            Assert.Equal(new[] { "Admin", "Viewer" }, token.Roles);
            Assert.Equal(new[] { "12", "7" }, token.SiteIDs);
        }

        [Fact]
        public void IdTokenInUrlSafeBase64Parses()
        {
            // The claims segment is unpadded base64url, and the é checks that the payload is
            // decoded as UTF-8.
            var claims = """{"admin":false,"emailAddress":"chloé@example.com","roles":"[\"Viewer\"]","sites":"[\"7\"]"}""";

            var token = CloudFactoryIdToken.Parse($"e30.{Base64Url.EncodeToString(Encoding.UTF8.GetBytes(claims))}.");

            Assert.Equal("chloé@example.com", token.EmailAddress);
        }

        [Fact]
        public void CreateReportReturnsTheStoredReport()
        {
            var report = LoggedIn().CreateReport();

            Assert.Equal("Leeds Works", report.SiteName);
            Assert.Equal("ada", report.CreatedBy);
            // A number here shows the client sent siteId as the 7 given to its constructor.
            Assert.Equal(7, (int)Program.Reports[report.Id]["siteId"]);
        }

        [Fact]
        public void CreateReportWithARefusedTokenThrows()
        {
            var client = LoggedIn();
            client.auth.Access_Token = "expired";

            var error = Assert.Throws<Exception>(() => client.CreateReport());
            Assert.Contains("401", error.Message);
        }

        [Fact]
        public void UpdateReportReplacesTheStoredReport()
        {
            var client = LoggedIn();
            var report = client.CreateReport();
            report.ERPAnalyserVersion = "10.2";

            client.UpdateReport(report);

            Assert.Equal("10.2", (string)Program.Reports[report.Id]["erpAnalyserVersion"]);
            Assert.Equal("ada", (string)Program.Reports[report.Id]["createdBy"]);
        }

        [Fact]
        public void UpdateReportOfAnUnknownIdThrows()
        {
            var report = new AnalyserReportV10Document { Id = "unknown" };

            var error = Assert.Throws<Exception>(() => LoggedIn().UpdateReport(report));
            // This pins the message format: the status code in brackets, then the response body as
            // the server wrote it.
            Assert.Equal("Failed to upload the report (error code 404): No report with id 'unknown'", error.Message);
        }

        [Fact]
        public void UploadFileStoresItUnderTheCloudFolder()
        {
            var client = LoggedIn();
            var report = client.CreateReport();
            var file = Path.Combine(Path.GetTempPath(), "analysis.txt");
            File.WriteAllText(file, "analysis");

            // The folder is given with a backslash, and the expected path shows the client sends
            // forward slashes with the file name appended.
            var answer = client.UploadFile(file, @"reports\2026", report.Id);

            Assert.Contains("\"path\":\"reports/2026/analysis.txt\"", answer);
            Assert.Equal("analysis"u8.ToArray(), Program.Assets[report.Id + "/reports/2026/analysis.txt"]);
        }

        [Fact]
        public void UploadFileOfABadOrMissingFileReturnsEmpty()
        {
            var client = LoggedIn();
            // A missing file gives an empty string and traces nothing, while an empty path gives
            // an empty string and traces an ArgumentException. Trace.Listeners is global, so the
            // listener is removed in finally.
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                Assert.Equal("", client.UploadFile(Path.Combine(Path.GetTempPath(), "missing.txt"), "reports", "x"));
                Assert.Equal("", log.ToString());
                Assert.Equal("", client.UploadFile("", "reports", "x"));
                Assert.Contains("ArgumentException", log.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void UploadFileToAnUnknownReportThrows()
        {
            var file = Path.GetTempFileName();

            // Unlike UpdateReport's message, this failure is expected to carry the response's
            // StatusCode text.
            var error = Assert.Throws<Exception>(() => LoggedIn().UploadFile(file, "reports", "unknown"));
            Assert.Contains("StatusCode: 404", error.Message);
        }

        [Fact]
        public void DownloadSpeedtestSetsTheSpeed()
        {
            var client = LoggedIn();

            client.DownloadSpeedtest();

            Assert.True(client.DownloadSpeedMbps > 0);
        }
    }
}
