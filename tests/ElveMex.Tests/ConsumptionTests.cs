/*
 * Tests the consumption screens: the power and rate entry page, the notices that lead to it, and
 * the chart of consumption by day, month and year, shown as energy or as cost. OnHeaterPage, Menu
 * and the parameterless Alert come from NotificationTests through the static import; Host.Answer
 * then closes each alert. Bars measures the bars on the chart's last drawn snapshot by colour, so
 * heights can be compared without knowing the chart's layout. Cloud heater fields are read under
 * Cloud.Sync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ElveMex.Resx;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static ElveMex.Tests.NotificationTests;

namespace ElveMex.Tests
{
    public class ConsumptionTests
    {
        const string Anna = "user=anna@example.com:pw1";
        const string Garage = "heater=SN9:Garage:anna@example.com";

        /// <summary>
        /// The heights of the bars drawn on the chart, left to right: runs of columns holding the
        /// bars' red-to-blue colours (text and grid lines are grey).
        /// </summary>
        static List<int> Bars()
        {
            // The snapshot is taken on the UI thread, where the chart view lives.
            using (var bitmap = Host.Invoke(() => SKBitmap.FromImage(Host.Find<ChartView>("chartView").LastSnapshot)))
            {
                var bars = new List<int>();
                var height = 0;
                // The loop runs one column past the right edge. That extra column counts no
                // coloured pixels, so a bar touching the edge is still closed and added.
                for (var x = 0; x <= bitmap.Width; x++)
                {
                    var colored = 0;
                    // The x < Width guard skips pixel reads on the extra column.
                    for (var y = 0; x < bitmap.Width && y < bitmap.Height; y++)
                    {
                        var c = bitmap.GetPixel(x, y);
                        // A pixel counts when it is visible and its red or blue channel beats
                        // green by more than 40. Grey (128,128,128) gives 0 and is skipped, while
                        // (230,40,40) gives 190 and counts.
                        colored += c.Alpha > 0 && Math.Max(c.Red, c.Blue) - c.Green > 40 ? 1 : 0;
                    }
                    // A bar ends at the first column with no coloured pixels. Its height is the
                    // tallest coloured run across its columns.
                    if (colored == 0 && height > 0)
                    {
                        bars.Add(height);
                    }
                    height = colored == 0 ? 0 : Math.Max(height, colored);
                }
                return bars;
            }
        }

        static string Total(double value, string format)
        {
            // The value is formatted in the current culture, then placed into the total template;
            // for example, 1.5 with "0.00" becomes "1.50" with a point as the decimal separator.
            return string.Format(AppResources.totale_msg, value.ToString(format));
        }

        [Fact]
        public void TariffsAreSetAndTheConsumptionIsDrawnByDayMonthAndYear()
        {
            var today = DateTime.Today;
            var yesterday = today.AddDays(-1);
            // Produces the hour keys of the seeded consumption lines, such as today at 7 as
            // "yyyy-MM-ddT07", using invariant digits.
            string Hour(DateTime day, int hour) => day.AddHours(hour).ToString("yyyy-MM-dd'T'HH", CultureInfo.InvariantCulture);
            using (var session = OnHeaterPage("anna@example.com", "pw1", Anna, Garage,
                $"consumo=SN9:{Hour(today, 7)}:0:60", $"consumo=SN9:{Hour(today, 10)}:30:0", $"consumo=SN9:{Hour(yesterday, 7)}:15:0"))
            {
                // With no power set, the notice and the tariffs page open.
                Menu(session, "ConsumiBtn");
                // No power has been set yet, so the notice opens first, and closing it leads to
                // the tariffs page.
                Assert.Equal(AppResources.avviso_impostazione_potenza, Alert());
                Assert.True(Host.Answer(AppResources.close_msg));
                Assert.True(Host.WaitUntil(() => Host.TopPage is ImpostaTariffe));

                session.Phone.Do("type Entry#1 2000");
                // The rate is typed with a decimal comma and reaches the cloud as "0.5".
                session.Phone.Do("type Entry#2 0,5");
                Assert.True(Host.WaitUntil(() =>
                {
                    // The cloud changes its records on its own threads, so they are read under its
                    // lock.
                    lock (session.Cloud.Sync)
                    {
                        return session.Cloud.Heaters["SN9"].Power == 2000 && session.Cloud.Heaters["SN9"].Rate == "0.5";
                    }
                }));

                // Back on Consumi: today by hour in kWh, with its one-time notice.
                session.Phone.Do("back");
                Assert.Equal(AppResources.info_consumi, Alert());
                Assert.True(Host.Answer(AppResources.close_msg));
                var screen = session.Phone.Do("show");
                Assert.Contains($"Label \"{today:dd/MM/yyyy}\"", screen);
                // At 2000 W the seed gives 3 kWh today, drawn as two bars whose heights are in a
                // 2:1 ratio within ±2 pixels.
                Assert.Contains(Total(3, "0.0"), screen);
                var bars = Bars();
                Assert.Equal(2, bars.Count);
                Assert.InRange(bars[0] - 2 * bars[1], -2, 2);

                // The previous day, and back to the last one.
                session.Phone.Do("tap <");
                Host.Settle();
                screen = session.Phone.Do("show");
                Assert.Contains($"Label \"{yesterday:dd/MM/yyyy}\"", screen);
                // Yesterday has one seeded hour, totalling 0.5 kWh.
                Assert.Contains(Total(0.5, "0.0"), screen);
                Assert.Single(Bars());
                session.Phone.Do("tap >");
                Host.Settle();
                Assert.Contains(Total(3, "0.0"), session.Phone.Do("show"));

                // The cost, then the month and the year.
                session.Phone.Do("tap Cost");
                // The cost is energy times rate: 3 × 0.5 = 1.5, shown with two decimals.
                Assert.Contains(Total(1.5, "0.00"), session.Phone.Do("show"));
                session.Phone.Do("select FlexPicker Month");
                Host.Settle();
                screen = session.Phone.Do("show");
                Assert.Contains($"Label \"{Host.Invoke(() => Utils.GetMonthName(today.Month))}\"", screen);
                // The month total adds yesterday only when it falls in the same month: (3 + 0.5) ×
                // 0.5 = 1.75, otherwise 1.5. The year check below works the same way.
                Assert.Contains(Total(yesterday.Month == today.Month ? 1.75 : 1.5, "0.00"), screen);
                Assert.NotEmpty(Bars());
                session.Phone.Do("select FlexPicker Year");
                Host.Settle();
                screen = session.Phone.Do("show");
                Assert.Contains($"Label \"{today.Year}\"", screen);
                Assert.Contains(Total(yesterday.Year == today.Year ? 1.75 : 1.5, "0.00"), screen);
                Assert.NotEmpty(Bars());
            }
        }

        [Fact]
        public void ZeroOrEmptyTariffsAreRefused()
        {
            using (var session = OnHeaterPage("anna@example.com", "pw1", Anna, Garage))
            {
                Menu(session, "ConsumiBtn");
                Assert.True(Host.Answer(AppResources.close_msg));
                Assert.True(Host.WaitUntil(() => Host.TopPage is ImpostaTariffe));
                // Zero and empty are each tried for power (Entry#1) and for rate (Entry#2), and
                // each raises its own error alert.
                foreach (var typed in new[] { "type Entry#1 0", "type Entry#1 ", "type Entry#2 0", "type Entry#2 " })
                {
                    session.Phone.Do(typed);
                    Assert.Equal(typed.StartsWith("type Entry#1") ? AppResources.wrong_power_msg : AppResources.wrong_rate_msg, Alert());
                    Assert.True(Host.Answer(AppResources.close_msg));
                }
                lock (session.Cloud.Sync)
                {
                    // No refused value reaches the cloud, so power stays 0 and rate stays "0".
                    Assert.Equal(0, session.Cloud.Heaters["SN9"].Power);
                    Assert.Equal("0", session.Cloud.Heaters["SN9"].Rate);
                }
            }
        }

        [Fact]
        public void TheCostNeedsARate()
        {
            // Power is seeded but no rate, so the page opens straight to its info notice and shows
            // an energy total of 0.
            using (var session = OnHeaterPage("anna@example.com", "pw1", Anna, Garage, "power=SN9:2000"))
            {
                Menu(session, "ConsumiBtn");
                Assert.Equal(AppResources.info_consumi, Alert());
                Assert.True(Host.Answer(AppResources.close_msg));
                Assert.Contains(Total(0, "0.0"), session.Phone.Do("show"));

                session.Phone.Do("tap Cost");
                // Asking for cost without a rate shows the rate notice and then opens the tariffs
                // page.
                Assert.Equal(AppResources.avviso_impostazione_tariffa, Alert());
                Assert.True(Host.Answer(AppResources.close_msg));
                Assert.True(Host.WaitUntil(() => Host.TopPage is ImpostaTariffe));
            }
        }

        [Fact]
        public void ChartsDrawWithoutEntriesAndWithoutLabels()
        {
            // The session brings up the app's statics; no cloud is needed because the charts are
            // drawn directly.
            using (new AppSession())
            using (var surface = SKSurface.Create(new SKImageInfo(300, 200)))
            {
                // An Arabic consumption chart whose first bar has no label.
                Settings.Language = "ar";
                var unnamed = new[] { new ChartEntry(2) { ValueLabel = "2.00" }, new ChartEntry(1) { Label = "1", ValueLabel = "1.00" } };
                // The test passes if drawing does not throw: an Arabic chart whose first entry has
                // no label, drawn on the UI thread.
                Host.Invoke(() => new TMWChartV2(true, "0.0") { Entries = unnamed }.Draw(surface.Canvas, 300, 200));

                // The plain chart is drawn with no entries, then with one entry that has no
                // labels.
                new TMWChart { Entries = new ChartEntry[0] }.Draw(surface.Canvas, 300, 200);
                new TMWChart { Entries = new[] { new ChartEntry(1) } }.Draw(surface.Canvas, 300, 200);
            }
        }
    }
}
