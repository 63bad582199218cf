/*
 * Checks the weekly program screens end to end: the summary of seven day charts, the day editor
 * with its hour ring, copying one day to others, saving to the simulated heater, and whether the
 * program comes from the cache or the heater. OpenProgram and TouchDay move from the heater page
 * to the summary and into one day. Segment turns an hour index into touch coordinates on the ring,
 * and Day builds the two-digits-per-hour day string the cloud stores.
 * Settings.TimeBeforeProgReload and the cloud's DayPrg, read and written under Cloud.Sync, are the
 * shared state the second test changes between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElveMex.Components.Custom;
using ElveMex.Resx;
using Microcharts.Forms;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ElveMex.Tests
{
    public class ProgramTests
    {
        static List<T> OnScreen<T>() where T : Element
        {
            // Reads the top page's controls on the UI thread through Host.Invoke and keeps only
            // those of type T.
            return Host.Invoke(() => Screen.Controls(Host.TopPage).Select(c => c.Element).OfType<T>().ToList());
        }

        /// <summary>
        /// Confirms the program mode and waits for the week's summary.
        /// </summary>
        static void OpenProgram(CloudApp session)
        {
            session.Phone.Tap("ProgramBtn");
            session.Phone.Do("answer " + AppResources.yes_msg);
            Assert.True(Host.WaitUntil(() => Host.TopPage is SummaryProgPage));
            Host.Settle();
        }

        /// <summary>
        /// A finger on the chart of a day.
        /// </summary>
        static void TouchDay(CloudApp session, int day)
        {
            // Charts are addressed from 1, so day 0 is ChartView#1; the point 10,10 is near the
            // chart's top-left corner.
            session.Phone.Do($"touch ChartView#{day + 1} 10 10");
            Assert.True(Host.WaitUntil(() => Host.TopPage is ProgPage));
            Host.Settle();
        }

        /// <summary>
        /// The middle of the ring segment of the n-th hour shown (from the top, clockwise).
        /// </summary>
        static string Segment(CalendarView view, int n, int count)
        {
            // The smaller side bounds the ring; the radius keeps 2 from the edge and then takes
            // 85% of that, e.g. a 300 by 400 view gives r = (150 − 2) × 0.85 = 125.8.
            double size = Math.Min(view.Width, view.Height);
            double r = (size / 2 - 2) * 0.85;
            // Angles start at −90°, the top, and each of count hours spans 360/count degrees; n +
            // 0.5 aims at the segment's middle, so n = 3 of 12 lies at −90 + 105 = 15°.
            double radians = (-90 + (n + 0.5) * 360.0 / count) * Math.PI / 180;
            // Written with the invariant culture, a dot as decimal separator and at most one
            // decimal, whatever the phone's culture.
            return FormattableString.Invariant($"{view.Width / 2 + r * Math.Cos(radians):0.#} {view.Height / 2 + r * Math.Sin(radians):0.#}");
        }

        static int Drawn(SKImage image)
        {
            using (var bitmap = SKBitmap.FromImage(image))
            {
                // Counts pixels with any opacity; the test takes more than 1000 such pixels as
                // proof that a chart was drawn.
                return bitmap.Pixels.Count(p => p.Alpha > 0);
            }
        }

        static string Day(params int[] on)
        {
            // Each of the 24 hours becomes two digits, 60 for listed hours and 40 for the rest, 48
            // characters in all; e.g. Day(1) is 40, then 60, then 22 more 40s.
            return string.Concat(Enumerable.Range(0, 24).Select(h => on.Contains(h) ? "60" : "40"));
        }

        [Fact]
        public void TheWeekIsEditedCopiedAndSaved()
        {
            using (var session = HeaterPageTests.SignedIn(null))
            {
                OpenProgram(session);
                var charts = OnScreen<ChartView>();
                Assert.Equal(7, charts.Count);
                Assert.All(charts, c => Assert.True(Drawn(c.LastSnapshot) > 1000));

                // The app hides the legend; the AM/PM switch shows once the settings choose 12 hours.
                TouchDay(session, 0);
                var screen = session.Phone.Do("show");
                Assert.DoesNotContain("HEATING PERMITTED", screen);
                Assert.DoesNotContain("Switch timeRange", screen);
                NotificationTests.Menu(session, "ImpostazioniBtn");
                session.Phone.Do("tap 12");
                session.Phone.Do("back");
                Host.Settle();
                Assert.Contains("Switch timeRange", session.Phone.Do("show"));

                // Monday: 3 o'clock on in the morning half, 18 o'clock off in the afternoon half.
                var calendar = session.Phone.Find<CalendarView>("calendarView");
                // Hour 3 of the twelve shown in the AM half.
                session.Phone.Do("touch calendarView " + Segment(calendar, 3, 12));
                session.Phone.Do("tap " + AppResources.PM_msg);
                // Switching to PM moves the range start to 12, so segment 6 now stands for hour
                // 18.
                Assert.Equal(12, calendar.Range.Start);
                session.Phone.Do("touch calendarView " + Segment(calendar, 6, 12));
                Assert.True(calendar.Hours[3]);
                // Hour 18 is on in the untouched day string, so this touch turned it off.
                Assert.False(calendar.Hours[18]);

                // Pasted onto Wednesday and Sunday.
                session.Phone.Do("tap " + AppResources.copy_msg);
                Host.Invoke(() =>
                {
                    var boxes = Screen.Controls(Host.TopPage).Select(c => c.Element).OfType<CheckBox>().ToList();
                    // Six boxes are the other days from Tuesday to Sunday, so index 1 is Wednesday
                    // and index 5 is Sunday, positions 2 and 6 of the saved week.
                    Assert.Equal(6, boxes.Count);
                    boxes[1].IsChecked = true;
                    boxes[5].IsChecked = true;
                });
                session.Phone.Do("tap " + AppResources.ok_msg);
                session.Phone.Do("tap " + AppResources.back_msg);
                Assert.True(Host.WaitUntil(() => Host.TopPage is SummaryProgPage));

                session.Phone.Tap(AppResources.save_msg);
                session.Phone.Do("answer " + AppResources.yes_msg);
                // Cmd 17 has bits 1 and 16 set, power and program; once it is seen, the write of
                // the week has reached the cloud and DayPrg can be compared.
                Assert.True(Host.WaitUntil(() => Host.TopPage is GestioneTermostato && HeaterPageTests.Heater(session).Cmd == 17));
                // edited differs from unchanged only by hour 3 on and hour 18 off.
                string edited = Day(3, 6, 7, 19, 20, 21), unchanged = Day(6, 7, 18, 19, 20, 21);
                lock (session.Cloud.Sync)
                {
                    // Monday, Wednesday and Sunday carry the edit; the other four days keep the
                    // seeded program.
                    Assert.Equal(new[] { edited, unchanged, edited, unchanged, unchanged, unchanged, edited }, session.Cloud.Heaters["SN1"].DayPrg);
                }
                Assert.True(session.Phone.Find<OnOffButton>("ProgramBtn").ON);
            }
        }

        [Fact]
        public void TheProgramComesFromTheFreshCacheElseFromTheHeater()
        {
            using (var session = HeaterPageTests.SignedIn(null))
            {
                OpenProgram(session);
                session.Phone.Do("tap " + AppResources.exit_msg);
                session.Phone.Do("answer " + AppResources.yes_msg);
                Assert.True(Host.WaitUntil(() => Host.TopPage is GestioneTermostato));

                // The heater's week becomes flat at 60 °C, above comfort: every hour is marked, once read.
                lock (session.Cloud.Sync)
                {
                    // Every hour becomes 60. The cached program is still fresh, so the next
                    // opening should not show this change.
                    Array.Fill(session.Cloud.Heaters["SN1"].DayPrg, Day(Enumerable.Range(0, 24).ToArray()));
                }
                OpenProgram(session);
                TouchDay(session, 0);
                // Hour 0 is still unmarked, so the day was drawn from the cache and not from the
                // changed heater.
                Assert.False(session.Phone.Find<CalendarView>("calendarView").Hours[0]);
                session.Phone.Do("tap " + AppResources.back_msg);
                session.Phone.Do("tap " + AppResources.exit_msg);
                session.Phone.Do("answer " + AppResources.yes_msg);

                // A reload time of 0 means no cached program counts as fresh, so the week is read
                // from the heater and every hour shows marked.
                Settings.TimeBeforeProgReload = 0;
                OpenProgram(session);
                TouchDay(session, 0);
                Assert.All(session.Phone.Find<CalendarView>("calendarView").Hours.Values, Assert.True);
                session.Phone.Do("tap " + AppResources.back_msg);
                session.Phone.Do("tap " + AppResources.exit_msg);
                session.Phone.Do("answer " + AppResources.yes_msg);

                // Declined with a fresh program, from eco: only the mode is sent, the program stays, and
                // the dial can be turned again.
                session.Phone.Tap("EcoBtn");
                session.Phone.Do("answer " + AppResources.yes_msg);
                // Waits until the eco command has reached the heater; the dial is then disabled.
                Assert.True(Host.WaitUntil(() => HeaterPageTests.Heater(session).Cmd == 3));
                Assert.False(session.Phone.Find<CircularSlider>("slider").IsEnabled);
                // Restores a reload time under which the program just read counts as fresh again.
                Settings.TimeBeforeProgReload = 300;
                lock (session.Cloud.Sync)
                {
                    // The heater's week changes to Day(1); the check after declining shows it was
                    // not overwritten.
                    Array.Fill(session.Cloud.Heaters["SN1"].DayPrg, Day(1));
                }
                session.Phone.Tap("ProgramBtn");
                session.Phone.Do("answer " + AppResources.no_msg);
                Assert.True(Host.WaitUntil(() => HeaterPageTests.Heater(session).Cmd == 17));
                // Declining sent only the program mode, so the heater's Day(1) week is still
                // there.
                Assert.Equal(Day(1), session.Cloud.Heaters["SN1"].DayPrg[0]);
                Assert.True(Host.TopPage is GestioneTermostato);
                Assert.True(session.Phone.Find<CircularSlider>("slider").IsEnabled);

                // Declined with no fresh program: it is read from the heater first, then the mode is sent.
                session.Phone.Tap("EcoBtn");
                session.Phone.Do("answer " + AppResources.yes_msg);
                Assert.True(Host.WaitUntil(() => HeaterPageTests.Heater(session).Cmd == 3));
                // Cache made stale before declining, so this path reads the program before the
                // mode command.
                Settings.TimeBeforeProgReload = 0;
                session.Phone.Tap("ProgramBtn");
                session.Phone.Do("answer " + AppResources.no_msg);
                Assert.True(Host.WaitUntil(() => HeaterPageTests.Heater(session).Cmd == 17));
            }
        }
    }
}
