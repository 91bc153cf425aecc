/*
 * Starts the app without a saved connection, checks the connection page's empty server entry and
 * disabled Connect button, then expects a send to the stopped UI thread to throw.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace Dashboards.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task WithNoSavedConnection_EndsOnTheConnectionPage()
        {
            using var app = await AppSession.Start();
            await app.See("== page ConnectionPage ==");
            Assert.Contains("CustomEntry Server: []", app.Screen());
            Assert.Contains("Connect: Connect.svg (disabled)", app.Screen());
            // A call onto the stopped UI thread fails rather than waiting for ever.
            app.Head.Stop();
            // WaitAsync raises a TimeoutException after ten seconds, which fails the test rather
            // than letting a hung send block the run.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Task.Run(() => DeviceHost.MainThread.Send(_ => { }, null)).WaitAsync(TimeSpan.FromSeconds(10)));
        }
    }
}
