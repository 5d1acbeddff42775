/*
 * Talks to the analyser reports web API. It logs in with a password grant, then uses the stored
 * bearer token to create a report, upload file assets to it, save the finished document and time a
 * speed-test download. Login must run first, because every other request reads auth.Access_Token.
 * Each call builds its own HttpClient against the proxy-translated base address and blocks on
 * .Result. Upload and download timings feed UploadSpeedMbps and DownloadSpeedMbps.
 * AnalyserReportV10Document is the report body, and its ToString produces the JSON sent for both
 * create and update.
 */
using Brironix.CloudFactory.Shared.ProxyClient;
using Brironix.ERPAnalyser.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Brironix.CloudFactory.ClientAPI
{
    public class AnalysisReportClient
    {
        private string username;
        private string password;
        private int siteID;
        /// <summary>
        /// Proxy-translated form of the endpoint, used as the HttpClient base address for every
        /// request.
        /// </summary>
        private Uri baseAddress;
        /// <summary>
        /// The endpoint exactly as given, without translation, sent as the resource field of the
        /// token request.
        /// </summary>
        private string resource;
        /// <summary>
        /// Relative path of the reports API; the speedtest path and per-document asset paths are
        /// built under it.
        /// </summary>
        private string api = "api/analyserreports";
        /// <summary>
        /// Token response set by Login and read by every other request; it is null until Login
        /// succeeds.
        /// </summary>
        public CloudFactoryAuth auth;
        /// <summary>
        /// Running totals over every successful UploadFile call on this instance, in bytes and
        /// whole seconds, which feed UploadSpeedMbps.
        /// </summary>
        private long uploadedBytes;
        private int uploadDurationSeconds;

        public AnalysisReportClient(string endpoint, int siteid, string username, string password)
        {
            this.username = username;
            this.password = password;
            this.siteID = siteid;
            baseAddress = ProxyClient.TranslateUri(new Uri(endpoint));
            resource = endpoint;
        }

        public int UploadSpeedMbps
        {
            get
            {
                // Returns 0 until uploads have added up to at least one whole second. Bytes become
                // mebibits through 8/1024/1024 before the division by seconds, all in integer
                // math: 5,242,880 bytes over 2 s gives 41,943,040 bits, then 40 after the two
                // divisions, then 20.
                if (uploadDurationSeconds > 0)
                {
                    // Convert bytes to megabits per second
                    return (int)((uploadedBytes * 8 / 1024 / 1024) / uploadDurationSeconds);
                }
                return 0;
            }
        }

        /// <summary>
        /// Set by DownloadSpeedtest; it stays 0 until that method has run.
        /// </summary>
        public int DownloadSpeedMbps { get; set; }

        /// <summary>
        /// Exchanges the username and password for tokens through a password grant at connect/token
        /// and keeps the parsed response in auth. A failure status throws with the server's
        /// response body in the message.
        /// </summary>
        public void Login()
        {
            using (var client = new HttpClient())
            {
                client.BaseAddress = baseAddress;
                client.Timeout = TimeSpan.FromMinutes(10);

                FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> {
                    { "grant_type", "password" },
                    { "username", username },
                    { "password", password },
                    { "resource", resource },
                    { "scope", "offline_access openid"},
                });


                HttpResponseMessage response = client.PostAsync("connect/token", form).Result;
                string content = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    auth = JsonConvert.DeserializeObject<CloudFactoryAuth>(content);
                }
                else
                {
                    throw new Exception(string.Format("Login Error:{0}", content));
                }
            }
        }

        /// <summary>
        /// Asks the server to create an empty report for this site. Only SiteId is filled in before
        /// posting, and the document the server returns, with its id, replaces the local one.
        /// </summary>
        public AnalyserReportV10Document CreateReport()
        {
            AnalyserReportV10Document report;
            using (var client = new HttpClient())
            {
                client.BaseAddress = baseAddress;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", auth.Access_Token);
                client.Timeout = TimeSpan.FromMinutes(10);

                report = new AnalyserReportV10Document { SiteId = siteID };
                var content = new StringContent(report.ToString(), Encoding.UTF8, "application/json");


                HttpResponseMessage response = client.PostAsync(api, content).Result;
                string responseContent = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    report = JsonConvert.DeserializeObject<AnalyserReportV10Document>(responseContent);
                    // CreatedBy is set only on the local copy; the server receives it with the
                    // next UpdateReport.
                    report.CreatedBy = username;
                }
                else
                {
                    throw new Exception(String.Format("Error occured creating the report: {0}  {1}", response, responseContent));
                }
            }

            return report;
        }

        /// <summary>
        /// Times a GET of the speed-test payload and stores the rate in DownloadSpeedMbps. A
        /// non-success status throws before the rate is set.
        /// </summary>
        public void DownloadSpeedtest()
        {
            using (var client = new HttpClient())
            {
                client.BaseAddress = baseAddress;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", auth.Access_Token);
                client.Timeout = TimeSpan.FromMinutes(10);

                Stopwatch timer = new Stopwatch();
                timer.Start();
                HttpResponseMessage response = client.GetAsync(string.Format("{0}/speedtest", api)).Result;
                byte[] responseContent = response.Content.ReadAsByteArrayAsync().Result;
                // The timer stops only after the body has been read, so the time covers the whole
                // transfer. In the rate below, the long cast keeps bytes*8*1000 from overflowing
                // int, and Math.Max prevents division by zero ms: 2,097,152 bytes in 500 ms gives
                // 16,000 after the mebibit divisions, then 32.
                timer.Stop();

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(String.Format("Error occured downloading the speed test: {0}", response));
                }

                // Convert bytes per millisecond to megabits per second
                DownloadSpeedMbps = (int)((long)responseContent.Length * 8 * 1000 / 1024 / 1024 / Math.Max(timer.ElapsedMilliseconds, 1));
            }
        }

        /// <param name="newReport">Report to save, as returned from CreateReport</param>
        public void UpdateReport(AnalyserReportV10Document newReport)
        {
            // The whole document, serialized by ToString, replaces the stored report through a PUT
            // to the API root, with a 30-minute timeout.
            var content = new StringContent(newReport.ToString(), Encoding.UTF8, "application/json");

            using (var client = new HttpClient())
            {
                client.BaseAddress = baseAddress;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", auth.Access_Token);
                client.Timeout = TimeSpan.FromMinutes(30);
                HttpResponseMessage response = client.PutAsync(api, content).Result;
                // A failure always throws; the response body is added to the message only when it
                // is non-empty.
                if (!response.IsSuccessStatusCode)
                {
                    var statusCode = (int)response.StatusCode;
                    var reason = response.Content.ReadAsStringAsync().Result;
                    if (reason != "")
                    {
                        throw new Exception($"Failed to upload the report (error code {statusCode}): {reason}");
                    }
                    else
                    {
                        throw new Exception($"Failed to upload the report (error code {statusCode}).");
                    }
                }
            }
        }

        /// <summary>
        /// Uploads one local file as an asset of the given document and returns the server's
        /// response text. It returns an empty string when the file is missing or its path can't be
        /// read.
        /// </summary>
        public string UploadFile(string localFilename, string cloudFolder, string documentId)
        {
            string uploadStatus = "";

            bool fileExists = false;

            FileInfo file = null;
            // A bad path makes FileInfo throw; the exception goes to telemetry and the file is
            // treated as missing.
            try
            {
                file = new FileInfo(localFilename);
                fileExists = file.Exists;
            }
            catch (Exception ex)
            {
                TelemetryService.TrackHandledException(ex);
            }

            if (fileExists == false)
            {
                return "";
            }

            int attempt = 0;
            bool uploadComplete = false;
            // Allows up to three attempts. A non-success status on the first two retries without
            // any error, and the third throws. An exception from the request itself is not caught
            // and ends the loop.
            while (attempt < 3 && uploadComplete == false)
            {
                attempt++;

                using (var client = new HttpClient())
                {
                    client.BaseAddress = baseAddress;
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", auth.Access_Token);

                    // Each attempt reads the file again and builds a new client and multipart
                    // body.
                    byte[] fileBytes = File.ReadAllBytes(localFilename);
                    // The part is named file, and its filename is cloudFolder/name with
                    // backslashes turned into forward slashes, so folder a\b and file x.log give
                    // a/b/x.log.
                    var content = new MultipartFormDataContent
                        {
                            { new ByteArrayContent(fileBytes), "file", string.Format("{0}/{1}", cloudFolder.Replace(@"\", "/"), file.Name.Replace(@"\", "/")) }
                        };

                    Stopwatch timer = new Stopwatch();
                    timer.Start();
                    HttpResponseMessage response = client.PutAsync(string.Format("{0}/{1}/asset", api, documentId), content).Result;
                    string responseContent = response.Content.ReadAsStringAsync().Result;

                    if (response.IsSuccessStatusCode)
                    {
                        uploadComplete = true;
                        uploadStatus = responseContent;
                        timer.Stop();
                    
                        // Only successful attempts count toward the upload totals. Milliseconds
                        // are cut to whole seconds for each file, so 1,999 ms adds 1 and an upload
                        // under one second adds 0.
                        uploadedBytes += fileBytes.Length;
                        uploadDurationSeconds += (int)timer.ElapsedMilliseconds / 1000;
                    }
                    else if (attempt == 3)
                    {
                        throw new Exception(String.Format("Error occured uploading File: {0}  {1}", response, responseContent));
                    }
                }
            }

            return uploadStatus;
        }

    }

    /// <summary>
    /// Report body exchanged with the API; the object-typed sections hold arbitrary JSON.
    /// </summary>
    public class AnalyserReportV10Document
    {
        public string Id { get; set; }

        public string ERPAnalyserVersion { get; set; }

        public DateTime ERPAnalyserBuildDate { get; set; }

        public string ERPAnalyserType { get; set; }

        public string CreatedBy { get; set; }

        public int SiteId { get; set; }

        public string SiteName { get; set; }

        public int Version { get; set; }

        public DateTime AnalysisDate { get; set; }

        public object Environment { get; set; }

        public object Licenses { get; set; }

        public object Companies { get; set; }

        public object Other { get; set; }

        public object Custom { get; set; }

        public int Status { get; set; }

        /// <summary>
        /// Compact JSON built through AnalyserReportContractResolver. CreateReport and UpdateReport
        /// send this string as the request body, so changing it changes what the server receives.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.None,
                new JsonSerializerSettings 
                { 
                    ContractResolver = new AnalyserReportContractResolver() 
                });
        }

        /// <summary>
        /// The same serialization with indentation, for readable output.
        /// </summary>
        public string ToStringIndented()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented,
                new JsonSerializerSettings
                {
                    ContractResolver = new AnalyserReportContractResolver()
                });
        }

    }

}
