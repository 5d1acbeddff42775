using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace Brironix.CloudFactory.ClientAPI.Tests
{
    // Runs the reports API stand-in on a free 127.0.0.1 port
    public class ReportsApiFixture : IDisposable
    {
        private readonly WebApplication app;

        public ReportsApiFixture()
        {
            // Port 0 lets the system pick a free port. app.Urls shows the bound port only after
            // Start.
            app = ReportsApi.Program.Create(new[] { "--urls", "http://127.0.0.1:0" });
            app.Start();
            Address = app.Urls.First();
        }

        public string Address { get; }

        public void Dispose()
        {
            // Dispose is synchronous, so this blocks until the server has stopped.
            app.StopAsync().Wait();
        }
    }
}
