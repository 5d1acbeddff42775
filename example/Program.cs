/*
 * Runs the client through one session from the command line: sign in, print the ID token's claims,
 * create a report, upload the fourth argument's file to it, update it and time a download.
 * Arguments are read by position without checks, so fewer than four throws, and a non-numeric site
 * ID throws from int.Parse.
 */
using System;

namespace Brironix.CloudFactory.ClientAPI.Example
{
    // Calls the library as the ERP analyser does: Example USER PASSWORD SITEID FILE
    public class Program
    {
        public static void Main(string[] args)
        {
            string username = args[0];
            string password = args[1];
            string siteId = args[2];

            var client = new AnalysisReportClient(DefaultApiUrl.Value, int.Parse(siteId), username, password);
            client.Login();
            var token = CloudFactoryIdToken.Parse(client.auth.Id_Token);
            Console.WriteLine($"Signed in as {token.EmailAddress}, roles {string.Join(", ", token.Roles)}, sites {string.Join(", ", token.SiteIDs)}");

            var report = client.CreateReport();
            Console.WriteLine($"Created report {report.Id} for {report.SiteName}");

            Console.WriteLine($"Uploaded {client.UploadFile(args[3], "example", report.Id)} at {client.UploadSpeedMbps} Mbps");

            report.ERPAnalyserVersion = "1.0";
            client.UpdateReport(report);
            Console.WriteLine($"Updated report {report.Id}");

            client.DownloadSpeedtest();
            Console.WriteLine($"Download speed {client.DownloadSpeedMbps} Mbps");

            // The retriever calls this callback with a function that wants the password, and the
            // callback passes on the one from the command line.
            var sites = new SiteNameRetriever(username, withPassword => withPassword(password));
            Console.WriteLine($"Site {siteId} is {sites.SiteNameFor(siteId)}");
        }
    }
}
