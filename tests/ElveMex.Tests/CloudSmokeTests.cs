/*
 * Signs in the demo account against a cloud started with no seed lines, then waits up to 15
 * seconds until the heater page's average temperature equals the cloud's status for SN1.
 */
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ElveMex.Tests
{
    public class CloudSmokeTests
    {
        [Fact]
        public void SignInShowsTheSimulatedHeatersStatus()
        {
            using (var session = new CloudApp())
            {
                session.SignIn("demo@elvemex.example", "demo1234");
                Assert.True(Host.WaitUntil(() => Host.TopPage is GestioneTermostato));
                var page = (GestioneTermostato)Host.TopPage;
                Assert.True(Host.WaitUntil(() => page.StatusInfo != null && page.StatusInfo.T_Avg == session.Cloud.Heaters["SN1"].Status.T_Avg, 15000));
            }
        }
    }
}
