using System.Threading.Tasks;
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
        }
    }
}
