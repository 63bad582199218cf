/*
 * Checks the settings pages end to end against a simulated cloud: hour format, temperature unit
 * and comfort temperature, language, the push notification switch, advanced settings and who may
 * open them. SignedIn seeds the cloud, signs in and waits on the heater page, and AnnaSignedIn
 * puts a standard user and one heater ahead of the caller's seed lines. Open and Back move between
 * pages and return the screen text once a new page is on top and no loading message shows. Each
 * test then checks Settings, GlobalResources, the push plugin's topics or the cloud's heaters,
 * which are read under Cloud.Sync.
 */
using System;
using System.Globalization;
using Acr.UserDialogs;
using ElveMex.Global;
using ElveMex.Resx;
using Plugin.FirebasePushNotification;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ElveMex.Tests
{
    public class SettingsTests
    {
        const string Anna = "anna@example.com";

        static readonly CultureInfo English = new CultureInfo("en");

        /// <summary>
        /// The cloud with the seed, the app signed in as email (password pw1) on the heater page once
        /// the first status is shown.
        /// </summary>
        static CloudApp SignedIn(string email, params string[] seed)
        {
            var session = new CloudApp(seed);
            session.SignIn(email, "pw1");
            CloudApp.HeaterPage();
            Host.Settle();
            return session;
        }

        /// <summary>
        /// Anna (not an advanced user) with her heater SN1, signed in.
        /// </summary>
        static CloudApp AnnaSignedIn(params string[] seed)
        {
            // Two slots are kept for the user line and the SN1 heater line; the caller's seed
            // lines follow them in order.
            var all = new string[seed.Length + 2];
            all[0] = "user=" + Anna + ":pw1";
            all[1] = "heater=SN1:Bagno:" + Anna;
            seed.CopyTo(all, 2);
            return SignedIn(Anna, all);
        }

        /// <summary>
        /// Taps a button of the top page's menu and waits for the page it opens.
        /// </summary>
        static string Open(AppSession phone, string menuButton)
        {
            // The current page is remembered so the wait can tell when a different one is on top.
            var top = Host.TopPage;
            var screen = phone.Do("tap MenuButton") + phone.Do("tap " + menuButton);
            // Also waits for the loading message to clear, so the returned screen is the settled
            // page; on failure the text of both taps is reported.
            Assert.True(Host.WaitUntil(() => Host.TopPage != top && UserDialogs.LoadingMessage == null), screen);
            Host.Settle();
            return phone.Do("show");
        }

        static string Back(AppSession phone)
        {
            var top = Host.TopPage;
            phone.Do("back");
            Assert.True(Host.WaitUntil(() => Host.TopPage != top && UserDialogs.LoadingMessage == null));
            Host.Settle();
            return phone.Do("show");
        }

        static int CloudTComfort(CloudApp session)
        {
            lock (session.Cloud.Sync)
            {
                return session.Cloud.Heaters["SN1"].TComfort;
            }
        }

        [Fact]
        public void HoursFormatChangesHowNotificationTimesShow()
        {
            using (var session = AnnaSignedIn("notifica=SN1:E01"))
            {
                var phone = session.Phone;
                long timestamp;
                lock (session.Cloud.Sync)
                {
                    // Read under Sync, then converted to local time the way the list shows it.
                    timestamp = session.Cloud.Heaters["SN1"].Notifications[0].Timestamp;
                }
                var time = DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;

                Open(phone, "ImpostazioniBtn");
                phone.Do("tap 12");
                // Tapping 12 stores HoursFormat 0.
                Assert.Equal(0, Settings.HoursFormat);
                Back(phone);
                // List rows follow the setting: 12-hour with AM/PM here, 24-hour after tapping 24.
                Assert.Contains(time.ToString("dd/MM/yyyy hh:mm tt") + " | E01", Open(phone, "NotificheBtn"));
                Back(phone);

                Open(phone, "ImpostazioniBtn");
                phone.Do("tap 24");
                Back(phone);
                Assert.Contains(time.ToString("dd/MM/yyyy HH:mm") + " | E01", Open(phone, "NotificheBtn"));
            }
        }

        [Fact]
        public void TheComfortTemperatureIsLoadedShownInTheUnitAndSaved()
        {
            // In program mode the heater page reads the program before it opens the settings.
            using (var session = AnnaSignedIn("tcomfort=SN1:45", "status=SN1:Cmd:17"))
            {
                var phone = session.Phone;
                var screen = Open(phone, "ImpostazioniBtn");
                // The seeded comfort temperature is shown in °C at first.
                Assert.Contains("Entry TComfortText \"45\"", screen);
                Assert.Contains("Label \"°C\"", screen);

                screen = phone.Do("tap F");
                Assert.Equal("F", Settings.MeasureUnit);
                Assert.Equal("F", GlobalResources.Current.MeasureUnitValue);
                // 45 °C shows as 113 °F in the entry.
                Assert.Contains("Entry TComfortText \"113\"", screen);
                Assert.Contains("Label \"°F\"", screen);

                // 122 °F is 50 °C: the server keeps it in °C, and the program sent to the heater has
                // its comfort hours (the lowest temperature, 40) at 50.
                phone.Do("type TComfortText 122");
                // The typed 122 °F arrives at the cloud as 50 °C.
                Assert.True(Host.WaitUntil(() => CloudTComfort(session) == 50));
                Assert.True(Host.WaitUntil(() =>
                {
                    lock (session.Cloud.Sync)
                    {
                        // Day 0's hours that were 40 now read 50, while the 60s in between stay.
                        return session.Cloud.Heaters["SN1"].DayPrg[0].StartsWith("505050505050606050");
                    }
                }));
                // Back in °C the entry shows the saved 50.
                Assert.Contains("Entry TComfortText \"50\"", phone.Do("tap C"));
            }
        }

        [Fact]
        public void LanguageChangesTheTextsAtOnceAndOnTheNextStart()
        {
            var italian = new CultureInfo("it");
            using (var session = AnnaSignedIn())
            {
                var phone = session.Phone;
                Assert.Contains("FlexPicker Languages \"ENGLISH\"", Open(phone, "ImpostazioniBtn"));
                // Texts change at once; the expected strings are read from the resources in
                // Italian to compare.
                var screen = phone.Do("select Languages ITALIANO");
                Assert.Contains($"TitleLabel \"{AppResources.ResourceManager.GetString("Settings", italian)}\"", screen);
                Assert.Contains($"Label \"{AppResources.ResourceManager.GetString("SettingsPage_language", italian)}\"", screen);
                Assert.Equal("it", Settings.Language);
                // The heater page shown after going back is in Italian too.
                Assert.Contains($"Label \"{AppResources.ResourceManager.GetString("manual_btn", italian)}\"", Back(phone));

                // The next request to the server says so.
                Assert.Contains("FlexPicker Languages \"ITALIANO\"", Open(phone, "ImpostazioniBtn"));
                Assert.True(Host.WaitUntil(() =>
                {
                    lock (session.Cloud.Sync)
                    {
                        return session.Cloud.Users[Anna].Lang == "it";
                    }
                }));

                // After a restart the sign-in button is in Italian, so the language choice was
                // kept.
                phone.Restart();
                Assert.Contains($"Button SignInBtn \"{AppResources.ResourceManager.GetString("SignIn", italian)}\"", phone.Do("show"));
            }
        }

        [Fact]
        public void NotificationsNoKeepsSignInFromSubscribingTheHeaters()
        {
            try
            {
                using (var session = AnnaSignedIn())
                {
                    var phone = session.Phone;
                    // Signing in subscribes the heater's topic, its serial plus the language, here
                    // SN1-en.
                    Assert.Equal(new[] { "SN1-en" }, CrossFirebasePushNotification.Current.SubscribedTopics);
                    Open(phone, "ImpostazioniBtn");
                    // Turning notifications off drops the subscription at once.
                    phone.Do("tap No");
                    Assert.False(Settings.NotificationEnabled);
                    Assert.Empty(CrossFirebasePushNotification.Current.SubscribedTopics);

                    phone.Restart();
                    session.SignIn(Anna, "pw1");
                    // With the setting off, a fresh sign-in subscribes nothing.
                    Assert.Empty(CrossFirebasePushNotification.Current.SubscribedTopics);

                    Open(phone, "ImpostazioniBtn");
                    phone.Do("tap Yes");
                    Assert.True(Settings.NotificationEnabled);
                    phone.Restart();
                    session.SignIn(Anna, "pw1");
                    // Turned back on, the next sign-in subscribes the heater again.
                    Assert.Equal(new[] { "SN1-en" }, CrossFirebasePushNotification.Current.SubscribedTopics);
                }
            }
            finally
            {
                // Topics live on the plugin's shared instance, so they are cleared even when an
                // assertion fails.
                CrossFirebasePushNotification.Current.UnsubscribeAll();
            }
        }

        [Fact]
        public void AdvancedSettingsAreKeptAndUsed()
        {
            // A user with two heaters, SN2 seeded as silent, who is given the advanced settings
            // entry.
            using (var session = SignedIn("tec@elvemex.example", "user=tec@elvemex.example:pw1", "heater=SN1:Bagno:tec@elvemex.example", "heater=SN2:Cucina:tec@elvemex.example", "silent=SN2"))
            {
                var phone = session.Phone;
                var screen = Open(phone, "AdvancedSettingsBtn");
                Assert.IsType<AdvancedSettingsPage>(Host.TopPage);
                Assert.Contains("Entry CommandTimeoutEntry \"20\"", screen);
                // The typed value is stored at once as the command timeout.
                phone.Do("type CommandTimeoutEntry 2");
                Assert.Equal(2, Settings.CommandTimeout);

                Open(phone, "ImpostazioniBtn");
                Assert.IsType<SettingsPage>(Host.TopPage);
                // Two Backs leave settings and then advanced settings, back to the heater page.
                Back(phone);
                Back(phone);

                // The silent heater's no-response message comes after 2 seconds, not 20.
                var noResponse = AppResources.ResourceManager.GetString("gestioneTermostatoCS_noResponse", English);
                phone.Do("select termostatiPicker Cucina");
                Assert.True(Host.WaitUntil(() => Host.Find(noResponse) != null, 10000));
            }
        }

        [Fact]
        public void TheAdvancedMenuEntryIsOnlyForAdvancedUsers()
        {
            using (var session = AnnaSignedIn())
            {
                var screen = session.Phone.Do("tap MenuButton");
                Assert.Contains("ImpostazioniBtn", screen);
                // A standard user's menu has the settings entry but not the advanced one.
                Assert.DoesNotContain("AdvancedSettingsBtn", screen);
            }
        }

        [Fact]
        public void TheComfortTemperatureIsClampedAndTheDemoHeaterKeepsItLocally()
        {
            using (var phone = new AppSession())
            {
                // The demo dial is at 35 °C, so the comfort temperature stays below it; it starts at 40.
                phone.Do("tap demomode");
                Assert.True(Host.WaitUntil(() => Host.TopPage is GestioneTermostato));
                Host.Settle();
                Assert.Contains("Entry TComfortText \"40\"", Open(phone, "ImpostazioniBtn"));

                // 5 is raised to 20, the lowest value accepted, and 150 is lowered to 34.
                Assert.Contains("Entry TComfortText \"20\"", phone.Do("type TComfortText 5"));
                Assert.Equal(20, Settings.TComfortDemo);
                Assert.Contains("Entry TComfortText \"34\"", phone.Do("type TComfortText 150"));
                Assert.Equal(34, Settings.TComfortDemo);
                Assert.Contains("Entry TComfortText \"25\"", phone.Do("type TComfortText 25"));

                phone.Do("tap F");
                // In °F the same bounds apply after conversion: 50 °F is 10 °C, raised to 20 °C,
                // shown as 68; 200 °F is about 93 °C, lowered to 34 °C, shown as 93.
                Assert.Contains("Entry TComfortText \"68\"", phone.Do("type TComfortText 50"));
                Assert.Contains("Entry TComfortText \"93\"", phone.Do("type TComfortText 200"));
                // The stored demo value stays in °C.
                Assert.Equal(34, Settings.TComfortDemo);
                phone.Do("tap C");

                // Kept for the next time the page opens.
                Back(phone);
                Assert.Contains("Entry TComfortText \"34\"", Open(phone, "ImpostazioniBtn"));
            }
        }

        [Fact]
        public void AComfortTemperatureTheServerRefusesIsNotKept()
        {
            using (var session = AnnaSignedIn("tcomfort=SN1:45", "status=SN1:Cmd:17"))
            {
                var phone = session.Phone;
                Open(phone, "ImpostazioniBtn");
                lock (session.Cloud.Sync)
                {
                    // With no owner on the heater, the next comfort update is refused.
                    session.Cloud.Heaters["SN1"].Owner = null;
                }
                phone.Do("type TComfortText 30");
                Assert.True(Host.WaitUntil(() => Host.Dialogs.Count > 0));
                Assert.Contains(AppResources.ResourceManager.GetString("gestioneTermostatoCS_noResponse", English), Host.Dialogs[0].Message);
                // Once the error is closed, the entry goes back to 45, and the cloud still holds
                // 45.
                Assert.Contains("Entry TComfortText \"45\"", phone.Do("answer " + AppResources.ResourceManager.GetString("close_msg", English)));
                Assert.Equal(45, CloudTComfort(session));
            }
        }
    }
}
