/*
 * xUnit tests for the pages the heater page's menu opens: details, diagnostics, about and firmware
 * update, plus a CryptoUtils round trip. OnHeaterPage, Menu and Alert come from NotificationTests
 * through the static import. Each visit returns with Back, which waits until the heater page is on
 * top again, so the next step starts from it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using ElveMex.Resx;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static ElveMex.Tests.NotificationTests;

namespace ElveMex.Tests
{
    public class InfoTests
    {
        const string Serial = "ABCDEFGHIJKLMNOPQ";

        /// <summary>
        /// Pressing back alone isn't enough; the wait makes sure the given page is on top before
        /// the test goes on.
        /// </summary>
        static void Back(CloudApp session, Page page)
        {
            session.Phone.Do("back");
            Assert.True(Host.WaitUntil(() => Host.TopPage == page));
        }

        [Fact]
        public void DetailsDiagnosticsAndInfoShowTheStoredStatus()
        {
            using (var session = OnHeaterPage("x@example.com", "pw1", "user=x@example.com:pw1", $"heater={Serial}:Garage:x@example.com",
                $"status={Serial}:VolatileErrors:5", $"status={Serial}:NonVolatileErrors:34", $"status={Serial}:WaterHeaterSts:44"))
            {
                var heaterPage = Host.TopPage;
                // Firmware updates are for advanced users only.
                Assert.DoesNotContain("UpdateFirmwareBtn", session.Phone.Do("tap MenuButton"));
                session.Phone.Do("tap DettagliBtn");
                Assert.True(Host.WaitUntil(() => Host.TopPage is Dettagli));
                // The stored status is JSON saved in the app's properties under the serial plus
                // "_status", and it is read on the UI side through Host.Invoke.
                var status = JObject.Parse(Host.Invoke(() => (string)session.Phone.App.Properties[Serial + "_status"]));
                // Each row is a StackLayout of labels; the texts of its labels are collected in
                // order.
                var rows = Host.Invoke(() => Host.Find<StackLayout>("propertiesStack").Children
                    .Select(row => ((StackLayout)row).Children.Select(label => ((Label)label).Text).ToArray()).ToList());
                // One row per JSON property, in stored order, holding the name and then the value
                // text.
                Assert.Equal(status.Properties().Select(p => new[] { p.Name, p.Value.ToString() }), rows);
                Back(session, heaterPage);

                Menu(session, "DiagnosticaBtn");
                Assert.True(Host.WaitUntil(() => Host.TopPage is Diagnostica));
                // Checked boxes are taken from the screen dump in screen order, and Assert.Equal
                // compares that order too.
                var ticked = Regex.Matches(session.Phone.Do("show"), @"CheckBox (\S+) checked").Select(m => m.Groups[1].Value);
                Assert.Equal(new[]
                {
                    "EV_NTC1_CC_CHECKBOX", "EV_NTC2_CC_CHECKBOX", "ENV_ERROR_TAMBIENT_CHECKBOX", "ENV_NTC2_OVERHEATING_CHECKBOX",
                    "WHS_TAPPING_OVER_CHECKBOX", "WHS_ANTI_BACTERICAL_RUNNING_CHECKBOX", "WHS_WIFI_ACTIVE_CHECKBOX"
                }, ticked);
                Back(session, heaterPage);

                Menu(session, "AboutBtn");
                Assert.True(Host.WaitUntil(() => Host.TopPage is Info));
                var screen = session.Phone.Do("show");
                Assert.Contains($"Label \"{App.Version}\"", screen);
                Assert.Contains("Label \"1.4.2\"", screen);
                Assert.Contains("Label \"2.1.0\"", screen);
                // For this 17-letter serial, About shows a shortened form made of its letters 4–7
                // and 10–16.
                Assert.Contains("Label \"DEFGJKLMNOP\"", screen);
            }
        }

        [Fact]
        public void WithoutAStatusThereAreNoDetailsAndSomeSerialsShowWhole()
        {
            // SN8 never answers, so it has no stored status; the long TMEC serial is checked later
            // to show whole.
            using (var session = OnHeaterPage("x@example.com", "pw1", "user=x@example.com:pw1", "heater=SN8:Muto:x@example.com", "silent=SN8",
                "heater=TMEC0123456789ABCD:Bagno:x@example.com"))
            {
                var heaterPage = Host.TopPage;
                foreach (var button in new[] { "DettagliBtn", "DiagnosticaBtn" })
                {
                    Menu(session, button);
                    Assert.Equal(AppResources.gestioneTermostatoCS_noThermostat, Alert());
                    // Answer returns true only when a dialog with that button was there to close.
                    Assert.True(Host.Answer(AppResources.close_msg));
                    Assert.Same(heaterPage, Host.TopPage);
                }

                Menu(session, "AboutBtn");
                var screen = session.Phone.Do("show");
                // A short serial is shown whole, and with no status there are no version rows.
                Assert.Contains("Label \"SN8\"", screen);
                Assert.DoesNotContain(AppResources.versione_scaldacqua_msg, screen);
                Assert.DoesNotContain(AppResources.versione_wifi_msg, screen);
                Back(session, heaterPage);

                session.Phone.Do("select termostatiPicker Bagno");
                // Waits until the Bagno heater's status is stored before About is opened.
                Assert.True(Host.WaitUntil(() => session.Phone.App.Properties.ContainsKey("TMEC0123456789ABCD_status")));
                Menu(session, "AboutBtn");
                Assert.Contains("Label \"TMEC0123456789ABCD\"", session.Phone.Do("show"));
            }
        }

        [Fact]
        public void AFirmwareUpdateReachesTheHeater()
        {
            using (var session = OnHeaterPage("x@elvemex.example", "pw1", "user=x@elvemex.example:pw1", $"heater={Serial}:Garage:x@elvemex.example"))
            {
                Menu(session, "UpdateFirmwareBtn");
                Assert.True(Host.WaitUntil(() => Host.TopPage is UploadFirmware));
                // Fills all three fields and waits until the send button is enabled before tapping
                // it.
                void Send(string url, string port, string version)
                {
                    session.Phone.Do("type otaUrl " + url);
                    session.Phone.Do("type otaPort " + port);
                    session.Phone.Do("type otaVersion " + version);
                    Assert.True(Host.WaitUntil(() => Host.Find<Button>("aggiornaFirmwareBtn").IsEnabled));
                    session.Phone.Do("tap aggiornaFirmwareBtn");
                }

                // Every field is needed.
                Send("fw.bin", "443", "");
                // These Italian texts are literals in the page rather than resource lookups.
                Assert.Equal("Occorre specificare tutti i campi", Alert());
                Assert.True(Host.Answer("Chiudi"));

                Send("fw.bin", "443", "1.5.0");
                Assert.Equal("Comando di aggiornamento inviato correttamente", Alert());
                Assert.True(Host.Answer("Chiudi"));
                // Reads the last firmware record the cloud received, holding Cloud.Sync as the
                // other readers do.
                ElveMexCloud.OtaRecord Ota()
                {
                    lock (session.Cloud.Sync)
                    {
                        return session.Cloud.Heaters[Serial].LastOta;
                    }
                }
                Assert.True(Host.WaitUntil(() => Ota() != null));
                Assert.Equal(("https://firmware.example/fw.bin", "443", "1.5.0"), (Ota().Ota_Url, Ota().Ota_Port, Ota().Ota_SW_Version));

                // A full address is sent as it is.
                Send("https://updates.example/tmw/2.0.bin", "8443", "2.0.0");
                // The success alert must be closed before the next wait on the cloud.
                Assert.True(Host.Answer("Chiudi"));
                Assert.True(Host.WaitUntil(() => Ota().Ota_Url == "https://updates.example/tmw/2.0.bin"));

                // With the broker gone nothing is sent, and the page says so instead of stopping.
                session.Cloud.Stop();
                // The firmware page is on top here, so the heater page's client is reached through
                // GetInstance.
                Assert.True(Host.WaitUntil(() => !GestioneTermostato.GetInstance().mqttClient.IsConnected));
                Send("fw.bin", "443", "1.6.0");
                Assert.True(Host.WaitUntil(() => Host.Dialogs.Count > 0));
                // A send with no broker ends in a dialog titled "Error" instead of an unhandled
                // exception.
                Assert.Equal("Error", Host.Dialogs.Last().Title);
                Assert.Empty(Host.Errors);
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("password123")]
        [InlineData("Caffè ☕ Ελληνικά")]
        public void DecryptGivesBackTheEncryptedText(string text)
        {
            // The cases cover an empty string and non-ASCII text, which must survive encryption
            // unchanged.
            Assert.Equal(text, CryptoUtils.Decrypt(CryptoUtils.Encrypt(text)));
        }
    }
}
