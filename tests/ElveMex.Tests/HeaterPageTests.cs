/*
 * End-to-end xUnit tests of the heater page against an in-process simulated cloud. SignedIn seeds
 * the cloud with one account, its two heaters and any extra seed lines, then signs in and opens
 * the page. Some tests change a heater's status under Cloud.Sync and poll the screen with
 * Host.WaitUntil until a refresh shows it. Others tap buttons and answer the confirmation dialogs,
 * then check the Cmd, T_SetPoint or Time_Back_Cmd values that reach the simulated heater.
 */
using System;
using System.Linq;
using ElveMex.Components.Custom;
using ElveMex.Resx;
using Teltarel.ZoneInfo;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ElveMex.Tests
{
    public class HeaterPageTests
    {
        /// <summary>
        /// Account seed line that SignedIn always puts first, so every session has this user and
        /// password.
        /// </summary>
        const string User = "user=anna@example.com:pw1";

        /// <summary>
        /// The cloud with anna's two heaters (and the given seed), signed in on the heater page once
        /// the first status is shown; settings are set before signing in.
        /// </summary>
        internal static CloudApp SignedIn(Action settings, params string[] seed)
        {
            // SN1 carries a fourth field, Asia/Tokyo, which is the zone the holiday test uses to
            // work out its expected minutes; SN2 has none.
            var all = new[] { User, "heater=SN1:Bagno:anna@example.com:Asia/Tokyo", "heater=SN2:Cucina:anna@example.com" };
            // Caller seed goes after the defaults, so it can add status, silent or other lines for
            // heaters that already exist.
            var session = new CloudApp(all.Concat(seed).ToArray());
            // Settings may be null; the null-conditional call then skips it.
            settings?.Invoke();
            session.SignIn("anna@example.com", "pw1");
            CloudApp.HeaterPage();
            Host.Settle();
            return session;
        }

        /// <summary>
        /// Live status record of SN1, the first heater and the one the page opens on; tests that
        /// write to it hold Cloud.Sync.
        /// </summary>
        internal static ElveMexCloud.HeaterStatus Heater(CloudApp session)
        {
            return session.Cloud.Heaters["SN1"].Status;
        }

        /// <summary>
        /// Reads the ON flag through Host.Invoke rather than directly on the test thread.
        /// </summary>
        static bool Lit(string name)
        {
            return Host.Invoke(() => Host.Find<OnOffButton>(name).ON);
        }

        /// <summary>
        /// The screen point of the dial's arc at a Utils angle (0 left, 90 top, 180 right).
        /// </summary>
        static string OnArc(CircularSlider slider, double angle)
        {
            // The dial is drawn in the smaller side, and the arc sits size/14 inside that circle's
            // edge.
            double size = Math.Min(slider.Width, slider.Height);
            double radius = size / 2 - size / 14;
            // Adding 180° puts Utils angle 0 at cos = -1, the left side, and 90 at sin = -1, above
            // the centre in y-down screen coordinates. For a 280×280 slider the radius is 140 - 20
            // = 120, so angle 90 gives "140 20" and angle 180 gives "260 140".
            double radians = (angle + 180) * Math.PI / 180;
            // Invariant formatting keeps a dot as the decimal mark, so the "touch" command parses
            // the same under any culture.
            return FormattableString.Invariant($"{slider.Width / 2 + radius * Math.Cos(radians):0.#} {slider.Height / 2 + radius * Math.Sin(radians):0.#}");
        }

        [Fact]
        public void ThePageShowsTheStatusAndRefreshesIt()
        {
            // A short refresh interval keeps each wait in the loop below brief.
            using (var session = SignedIn(() => Settings.TimeBeforeNextRefresh = 1, "status=SN1:T_Avg:37"))
            {
                var slider = session.Phone.Find<CircularSlider>("slider");
                var screen = session.Phone.Do("show");
                Assert.Contains("termostatiPicker \"Bagno\"", screen);
                Assert.Contains("OnOffBtn \"onoff_on.png\"", screen);
                Assert.Contains("ManualBtn \"manual_on.png\"", screen);
                Assert.Equal(37, slider.CurrentTemperature);
                Assert.Equal(55, slider.DesiredTemperature);
                // The page records the shown heater in settings; here it is SN1, the first one in
                // the list.
                Assert.Equal("SN1", Settings.TermostatoCorrente);

                // The heater changes on its own: each refresh shows it. Holiday comes before program,
                // program before eco; the power bit alone is manual.
                var modes = new[] { (19, "ProgramBtn"), (83, "HolidayBtn"), (3, "EcoBtn"), (1, "ManualBtn"), (8, null) };
                // Each step also sets T_Avg to 40 + i, so once the slider shows that temperature,
                // the refresh that carried the new Cmd has been shown.
                for (int i = 0; i < modes.Length; i++)
                {
                    // T_Avg and Cmd are written together under the lock, so a refresh sees both of
                    // them or neither.
                    lock (session.Cloud.Sync)
                    {
                        Heater(session).T_Avg = 40 + i;
                        Heater(session).Cmd = modes[i].Item1;
                    }
                    Assert.True(Host.WaitUntil(() => slider.CurrentTemperature == 40 + i));
                    foreach (var button in new[] { "ManualBtn", "ProgramBtn", "EcoBtn", "HolidayBtn" })
                    {
                        // Exactly one mode button may be lit. With Cmd 8 the expected name is
                        // null, so all four must be off.
                        Assert.Equal(button == modes[i].Item2, Lit(button));
                    }
                    // Cmd 8 lacks the bit of value 1 that the power test flips, so the power
                    // button must be off for it only.
                    Assert.Equal(modes[i].Item2 != null, Lit("OnOffBtn"));
                }
            }
        }

        [Fact]
        public void PowerFlipsOnlyTheOnBitWhenConfirmed()
        {
            // Cmd 17 is the on bit (1) plus 16; the test checks that only the 1 changes.
            using (var session = SignedIn(null, "status=SN1:Cmd:17"))
            {
                Assert.Contains(AppResources.turnoff_confirm, session.Phone.Tap("OnOffBtn"));
                session.Phone.Do("answer " + AppResources.no_msg);
                // Settling before the check gives a wrongly sent command time to reach the cloud.
                Host.Settle();
                Assert.Equal(17, Heater(session).Cmd);
                Assert.True(Lit("OnOffBtn"));

                session.Phone.Tap("OnOffBtn");
                session.Phone.Do("answer " + AppResources.yes_msg);
                // Confirmed power-off clears only the on bit: 17 becomes 16.
                Assert.True(Host.WaitUntil(() => Heater(session).Cmd == 16));
                var screen = session.Phone.Do("show");
                Assert.Contains("OnOffBtn \"onoff_off.png\"", screen);
                // While the heater is off, the mode buttons are dark and disabled.
                Assert.Contains("ProgramBtn \"program_off.png\" [tap] (disabled)", screen);

                session.Phone.Tap("OnOffBtn");
                session.Phone.Do("answer " + AppResources.yes_msg);
                // Turning it back on restores exactly 17, so the 16 survived the round trip.
                Assert.True(Host.WaitUntil(() => Heater(session).Cmd == 17));
                Assert.Contains("OnOffBtn \"onoff_on.png\"", session.Phone.Do("show"));
            }
        }

        [Fact]
        public void ManualSendsTheClampedSetpointAndTheDraggedOne()
        {
            // Starts in eco (Cmd 3) with a setpoint of 80, above what manual mode sends.
            using (var session = SignedIn(null, "status=SN1:Cmd:3", "status=SN1:T_SetPoint:80"))
            {
                session.Phone.Tap("ManualBtn");
                session.Phone.Do("answer " + AppResources.yes_msg);
                // Choosing manual sends Cmd 9, and the seeded 80 arrives as 70, the clamped
                // setpoint.
                Assert.True(Host.WaitUntil(() => Heater(session).Cmd == 9 && Heater(session).T_SetPoint == 70));
                Assert.True(Lit("ManualBtn"));

                // From the top of the dial (42 °C) to its right (61 °C), then declined: the dial goes back.
                var slider = session.Phone.Find<CircularSlider>("slider");
                var drag = "touch slider " + OnArc(slider, 90) + " " + OnArc(slider, 180);
                session.Phone.Do(drag);
                // The dial shows the dragged value at once, before the confirmation is answered.
                Assert.Equal(61, slider.DesiredTemperature);
                session.Phone.Do("answer " + AppResources.no_msg);
                // Declining puts the dial back on the 70 the heater still holds.
                Assert.Equal(70, slider.DesiredTemperature);

                session.Phone.Do(drag);
                session.Phone.Do("answer " + AppResources.yes_msg);
                Assert.True(Host.WaitUntil(() => Heater(session).T_SetPoint == 61));
                // Changing the setpoint leaves the mode alone.
                Assert.Equal(9, Heater(session).Cmd);
            }
        }

        [Fact]
        public void EcoAndHolidayReachTheHeater()
        {
            using (var session = SignedIn(null))
            {
                session.Phone.Tap("EcoBtn");
                session.Phone.Do("answer " + AppResources.yes_msg);
                Assert.True(Host.WaitUntil(() => Heater(session).Cmd == 3));
                Assert.True(Lit("EcoBtn"));

                // Declined: eco is lit again and the heater keeps it.
                var day = DateTime.Today.AddDays(3);
                session.Phone.Tap("HolidayBtn");
                // The holiday button lights as soon as it is tapped, before a date is picked.
                Assert.True(Lit("HolidayBtn"));
                session.Phone.Do("select HolidayPicker " + day.ToString("yyyy-MM-dd"));
                session.Phone.Do("answer " + AppResources.no_msg);
                Assert.True(Lit("EcoBtn"));
                Assert.False(Lit("HolidayBtn"));
                Assert.Equal(3, Heater(session).Cmd);

                session.Phone.Tap("HolidayBtn");
                session.Phone.Do("select HolidayPicker " + day.ToString("yyyy-MM-dd"));
                session.Phone.Do("answer " + AppResources.yes_msg);
                Assert.True(Host.WaitUntil(() => Heater(session).Cmd == 65));
                // Expected minutes from Tokyo's current local time to midnight of the picked day.
                // The value may trail by up to 2 minutes for the time between the page computing
                // it and this check; for example, 840 accepts anything from 838 to 840.
                double minutes = (day - Zones.Asia.Tokyo.ToLocalTime(DateTime.UtcNow, false)).TotalMinutes;
                Assert.InRange(Heater(session).Time_Back_Cmd, minutes - 2, minutes);
                // The page announces the holiday end with the date in dd/MM/yyyy form.
                Assert.Contains(string.Format(AppResources.gestioneTermostatoCS_stopHoliday, day.ToString("dd/MM/yyyy")), session.Phone.Do("show"));

                // With the broker gone the new date does not stand: the page says so and goes on.
                var page = (GestioneTermostato)Host.TopPage;
                session.Cloud.Stop();
                // Waiting for the page's client to report disconnected makes the next command fail
                // every time, with no race against the shutdown.
                Assert.True(Host.WaitUntil(() => !page.mqttClient.IsConnected));
                session.Phone.Tap("HolidayBtn");
                session.Phone.Do("select HolidayPicker " + day.AddDays(1).ToString("yyyy-MM-dd"));
                session.Phone.Do("answer " + AppResources.yes_msg);
                // The failure is reported with the timeoutWifi message rather than an exception.
                Assert.True(Host.WaitUntil(() => session.Phone.Do("show").Contains(AppResources.timeoutWifi)));
                Assert.DoesNotContain(string.Format(AppResources.gestioneTermostatoCS_stopHoliday, day.AddDays(1).ToString("dd/MM/yyyy")), session.Phone.Do("show"));
                // Host.Errors would hold any error escaping the page, so the broken connection
                // must leave it empty.
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void ErrorsShowTheToastAndSilenceDisablesTheControls()
        {
            // A command timeout of 1 lets the wait on SN2, which is marked silent and never
            // answers, end quickly. SN1's seeded error and state values drive the messages checked
            // below.
            using (var session = SignedIn(() => Settings.CommandTimeout = 1, "status=SN1:VolatileErrors:5", "status=SN1:NonVolatileErrors:1",
                "status=SN1:WaterHeaterSts:40", "silent=SN2"))
            {
                var screen = session.Phone.Do("show");
                Assert.Contains(AppResources.info_antibacterical, screen);
                Assert.Contains(AppResources.gestioneTermostatoCS_errorList, screen);
                Assert.Contains(AppResources.NTC1_CC, screen);
                Assert.Contains(AppResources.NTC2_CC, screen);
                Assert.Contains(AppResources.ERROR_OVERHEATING, screen);
                Assert.DoesNotContain(AppResources.NTC1_CA, screen);

                session.Phone.Do("select termostatiPicker Cucina");
                // The loading message clears once the request to the silent heater gives up; the
                // wait allows up to 5000.
                Assert.True(Host.WaitUntil(() => Acr.UserDialogs.UserDialogs.LoadingMessage == null, 5000));
                Host.Settle();
                screen = session.Phone.Do("show");
                // After switching to the silent heater, SN1's error list is gone and a no-response
                // note replaces it.
                Assert.Contains(AppResources.gestioneTermostatoCS_noResponse, screen);
                Assert.DoesNotContain(AppResources.NTC1_CC, screen);
                Assert.Contains("OnOffBtn \"onoff_off.png\" [tap] (disabled)", screen);
                Assert.Contains("ManualBtn \"manual_off.png\" [tap] (disabled)", screen);
            }
        }

        [Fact]
        public void ThePickerSwitchesHeater()
        {
            // SN2 is seeded with its own temperature and holiday Cmd, so its values can't be
            // mistaken for SN1's.
            using (var session = SignedIn(null, "status=SN2:T_Avg:61", "status=SN2:Cmd:65"))
            {
                session.Phone.Do("select termostatiPicker Cucina");
                var slider = session.Phone.Find<CircularSlider>("slider");
                Assert.True(Host.WaitUntil(() => slider.CurrentTemperature == 61 && Host.Find<OnOffButton>("HolidayBtn").ON));
                // The picker choice is stored in settings, which is what the second sign-in relies
                // on.
                Assert.Equal("SN2", Settings.TermostatoCorrente);
                Assert.Contains("termostatiPicker \"Cucina\"", session.Phone.Do("show"));

                // Back on Login and signed in again: a new page opens on the remembered heater and shows it.
                session.Phone.Do("back");
                // The new heater page takes the remembered SN2 from settings instead of the first
                // heater.
                session.SignIn("anna@example.com", "pw1");
                slider = session.Phone.Find<CircularSlider>("slider");
                // Also waits for the loading message to clear, so the screen read next is the
                // settled one.
                Assert.True(Host.WaitUntil(() => slider.CurrentTemperature == 61 && Acr.UserDialogs.UserDialogs.LoadingMessage == null));
                Assert.Contains("termostatiPicker \"Cucina\"", session.Phone.Do("show"));
            }
        }
    }
}
