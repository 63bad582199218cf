/*
 * Static helpers for a Xamarin.Forms app. They cover angle and circle maths for touch input,
 * temporary button disabling, navigation stack trimming, DateTime rounding, temperature conversion
 * tied to the global measure unit, localized month and weekday names, digit transliteration,
 * schedule payload checks and local time for a named zone. The helpers are independent of each
 * other apart from a few calls between them: PointOnCircleToAngle uses ToDegrees and IsInRange
 * uses Modulo. Shared state read here is Settings.Username, GlobalResources.Current.MeasureUnit
 * and the static digit table.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ElveMex.Components.Custom;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using ElveMex.Global;
using Teltarel.ZoneInfo;

namespace ElveMex
{
    public static class Utils
    {
        /// <summary>
        /// Indexed by digit value 0 to 9; GetArabicNumber looks up each decimal digit of its input
        /// here.
        /// </summary>
        static string[] arabicNumbers = { "٠", "١", "٢", "٣", "٤", "٥", "٦", "٧", "٨", "٩" };

        /// <summary>
        /// Metodo che permette di capire se l'utente è un utente avanzato
        /// </summary>
        /// <returns>true se è utente avanzato, false altrimenti</returns>
        public static bool IsAdvancedUser()
        {
            // The null-or-empty check short-circuits before ToLower, so a missing username gives
            // false. Otherwise the lowercased name must end with the domain suffix or equal the
            // single listed address.
            return !string.IsNullOrEmpty(Settings.Username) && (Settings.Username.ToLower().EndsWith("@elvemex.example") || Settings.Username.ToLower().Equals("user@sample-partner.example"));
        }

        /// <summary>
        /// Calcola l'angolo che giace tra il centreo cx,cy e il punto x,y
        /// </summary>
        public static double PointOnCircleToAngle(double cx, double cy, double x, double y)
        {
            //X-- Patch for non-consistent mobile device coordinate system
            double angle = ToDegrees(Math.Atan2(cy - y, cx - x)) % 360;
            // Atan2 takes the vector from the point towards the centre, so a point just right of
            // the centre gives 180 and one just left gives 0. The % operator keeps the sign, so
            // negative results are shifted by 360 into the 0 to 360 range.
            if (angle < 0)
                angle = angle + 360;
            //X--

            return angle;
        }

        /// <summary>
        /// Projects the point onto the circle along the ray from the centre through it. For centre
        /// (0,0), radius 10 and point (3,4): fullHyp is 5, giving (6,8). If the point equals the
        /// centre, fullHyp is 0 and both coordinates come out NaN.
        /// </summary>
        public static (double X, double Y) PointOnCircle(double circleX, double circleY, double radius, double pointX, double pointY)
        {
            double length = (pointX - circleX);
            double height = pointY - circleY;
            double fullHyp = Math.Sqrt(Math.Pow(length, 2) + Math.Pow(height, 2));

            double newLength = radius * (length / fullHyp);
            double newHeight = radius * (height / fullHyp);

            double X = circleX + newLength;
            double Y = circleY + newHeight;


            return (X, Y);
        }

        public static double ToDegrees(double radians)
        {
            // Multiplies by 180/π.
            return 57.29577951308232 * radians;

        }

        public static double ToRadians(double x)
        {
            // Multiplies by π/180.
            return 0.017453292519943295 * x;
        }


        /// <summary>
        /// Tests whether angle lies on the arc running upward from "from" to "to", wrapping through
        /// 0. All three values are first brought into [0,360).
        /// </summary>
        public static bool IsInRange(double from, double to, double angle)
        {
            double f = Modulo(from, 360);
            double t = Modulo(to, 360);
            double a = Modulo(angle, 360);

            if (f < 0) f += 360;
            if (t < 0) t += 360;
            if (a < 0) a += 360;

            // Equal ends after wrapping mean either a full circle (for example 0 to 360, where to
            // > from) or a single point that only the same angle matches.
            if (f == t)
            {
                if (to > from)
                {
                    return true;
                }
                else
                {
                    return a == f;
                }
            }
            else if (t < f)
            {
                // The arc crosses 0: from 350 to 10 includes 5 and 355 but not 180.
                return a <= t || f <= a;
            }
            else
            {
                return f <= a && a <= t;
            }
        }

        /// <summary>
        /// Returns the signed shortest turn from a to b in [-180,180], not an absolute value. For
        /// a=350, b=10: diff is -340, raised by 360 to 20.
        /// </summary>
        public static double AbsoluteDiff(double a, double b)
        {
            var diff = b - a;
            while (diff < -180)
                diff += 360;

            while (diff > 180)
                diff -= 360;

            return diff;
        }

        public static double Modulo(double a, double b)
        {
            // Floor-based, so the result takes the sign of b: Modulo(-30,360) is 330, where -30 %
            // 360 would be -30.
            return a - b * Math.Floor(a / b);
        }

        /// <summary>
        /// Disables the button for one second. The timer callback returns false, so it runs once,
        /// and it re-enables the button on the main thread. The two overloads below behave the
        /// same.
        /// </summary>
        public static void PreventMultiClick(this Button button)
        {
            button.IsEnabled = false;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                Device.BeginInvokeOnMainThread(() => button.IsEnabled = true);
                return false;
            });
        }

        public static void PreventMultiClick(ImageButton button)
        {
            button.IsEnabled = false;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                Device.BeginInvokeOnMainThread(() => button.IsEnabled = true);
                return false;
            });
        }

        public static void PreventMultiClick(OnOffButton button)
        {
            button.IsEnabled = false;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                Device.BeginInvokeOnMainThread(() => button.IsEnabled = true);
                return false;
            });
        }

        /// <summary>
        /// Removes every page between the top of the stack and destination, then pops the top, so
        /// destination ends up visible.
        /// </summary>
        public static async Task PopToPage(INavigation Navigation, Page destination)
        {
            // Do nothing if destination is null..
            if (destination == null) return;

            // Reversed so the top page comes first. The top page is dropped from the list because
            // PopAsync removes it last. Example: stack [A,B,C,D] with destination B is reversed to
            // [D,C,B,A]; C is removed and D popped, leaving [A,B].
            var pageList = Navigation.NavigationStack.ToList();
            pageList.Reverse();
            pageList.RemoveAt(0);

            var removeList = new List<Page>();

            // If destination is not in the stack, the loop never breaks and every page under the
            // top is queued for removal.
            foreach (var p in pageList)
            {
                if (p == destination)
                    break;

                removeList.Add(p);
            }

            foreach (var p in removeList)
            {
                Navigation.RemovePage(p);
            }

            await Navigation.PopAsync();
        }

        #region Rounding
        ///[ Round Functions
        /// <summary>
        /// Round Datetime to Day
        /// https://stackoverflow.com/questions/7029353/how-can-i-round-up-the-time-to-the-nearest-x-minutes
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static DateTime RoundToDay(this DateTime d)
        {
            // Times from 12:00 onward round up to the next midnight, so 14:00 becomes the
            // following day at 00:00. The constructor used gives Kind Unspecified in all four
            // rounding methods.
            DateTime newDate = new DateTime(d.Year, d.Month, d.Day, 0, 0, 0);
            if (d.Hour >= 12)
                newDate = newDate.AddDays(1);
            return newDate;
        }

        /// <summary>
        /// Round Datetime to Hour
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static DateTime RoundToHour(this DateTime d)
        {
            DateTime newDate = new DateTime(d.Year, d.Month, d.Day, d.Hour, 0, 0);
            // Only the minute decides: 10:30 becomes 11:00 and 10:29:59 becomes 10:00.
            if (d.Minute >= 30)
                newDate = newDate.AddHours(1);
            return newDate;
        }

        /// <summary>
        /// Round Datetime to Minute
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static DateTime RoundToMinute(this DateTime d)
        {
            DateTime newDate = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0);
            if (d.Second >= 30)
                newDate = newDate.AddMinutes(1);
            return newDate;
        }

        /// <summary>
        /// Round Datetime to Second
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static DateTime RoundToSecond(this DateTime d)
        {
            DateTime newDate = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second);
            if (d.Millisecond >= 500)
                newDate = newDate.AddSeconds(1);
            return newDate;
        }
        #endregion

        #region Temperature
        //https://www.rapidtables.com/convert/temperature/celsius-to-fahrenheit.html
        public static int FromCelsiusToFahrenheit(this double C)
        {
            // Convert.ToInt32 rounds half to even before 32 is added. For 21.5 °C, 38.7 rounds to
            // 39, giving 71.
            return Convert.ToInt32(C * 9 / 5) + 32;
        }

        public static int FromCelsiusToFahrenheit(this int C)
        {
            return FromCelsiusToFahrenheit((double)C);
        }

        public static int FromFahrenheitToCelsius(double F)
        {
            // For 70 °F, 38*5/9 = 21.11, which rounds to 21.
            return Convert.ToInt32((F - 32) * 5 / 9);
        }

        public static double ForceCelsiusValue(this double value)
        {
            // Any unit other than Celsius is treated as Fahrenheit. The int result is widened back
            // to double, so fractions are lost: 70.4 becomes 21.
            if (GlobalResources.Current.MeasureUnit != MeasureUnit.Celsius)
                return FromFahrenheitToCelsius(value);
            else return value;

        }
        #endregion

        /// <summary>
        /// Ritorna true se è presente una connessione internet, false altrimenti
        /// </summary>
        /// <returns></returns>
        public static bool CheckForInternetConnection()
        {
            // Only full Internet access counts; constrained or local-only access returns false.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                return true;
            return false;
        }

        public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            // The seconds are read as UTC. DateTimeOffset.DateTime returns that UTC clock time
            // with Kind Unspecified.
            return DateTimeOffset.FromUnixTimeSeconds(unixTimeStamp).DateTime;
        }

        public static string GetMonthShortName(int month)
        {
            string month_name = GetMonthName(month);
            // Takes the first three characters of the localized name; a name shorter than three
            // characters throws ArgumentOutOfRangeException.
            return month_name.Substring(0, 3);
        }
        public static string GetMonthName(int month)
        {
            string[] months = new string[12]
            {
                Resx.AppResources.gennaio_msg,
                Resx.AppResources.febbraio_msg,
                Resx.AppResources.marzo_msg,
                Resx.AppResources.aprile_msg,
                Resx.AppResources.maggio_msg,
                Resx.AppResources.giugno_msg,
                Resx.AppResources.luglio_msg,
                Resx.AppResources.agosto_msg,
                Resx.AppResources.settembre_msg,
                Resx.AppResources.ottobre_msg,
                Resx.AppResources.novembre_msg,
                Resx.AppResources.dicembre_msg,
            };

            // Months are 1 to 12; any other value throws IndexOutOfRangeException.
            var month_idx = month - 1;
            return months[month_idx];
        }
        public static string GetMonthNamePrev(int month)
        {
            // January wraps back to December; GetMonthNameNext likewise wraps December to January.
            if (month == 1)
                return GetMonthName(12);

            return GetMonthName(month - 1);
        }

        public static string GetMonthNameNext(int month)
        {
            if (month == 12)
                return GetMonthName(1);

            return GetMonthName(month + 1);
        }

        public static string GetDayOfTheWeek(string day)
        {
            Dictionary<DayOfWeek, string> daysDictionary = new Dictionary<DayOfWeek, string>
            {
                [DayOfWeek.Sunday] = Resx.AppResources.Dom_msg,
                [DayOfWeek.Monday] = Resx.AppResources.Lun_msg,
                [DayOfWeek.Tuesday] = Resx.AppResources.Mar_msg,
                [DayOfWeek.Wednesday] = Resx.AppResources.Mer_msg,
                [DayOfWeek.Thursday] = Resx.AppResources.Gio_msg,
                [DayOfWeek.Friday] = Resx.AppResources.Ven_msg,
                [DayOfWeek.Saturday] = Resx.AppResources.Sab_msg,
            };

            // The day must be exactly yyyy-MM-dd, for example "2020-03-01"; any other shape throws
            // FormatException.
            DateTime dateTime = DateTime.ParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture);

            // Trims the localized weekday to three characters and uppercases them using the
            // current culture.
            return daysDictionary[dateTime.DayOfWeek].Substring(0, 3).ToUpper();
        }

        public static string GetArabicNumber(int x)
        {
            var result = "";
            // Converts digit by digit, so 42 becomes table[4] followed by table[2]. A negative
            // number's minus sign makes int.Parse throw FormatException.
            foreach (var c in x.ToString())
            {
                result += arabicNumbers[int.Parse(c.ToString())];
            }
            return result;
        }

        public static bool checkProg(string payload)
        {
            // A payload is valid only when it deserializes to an object whose seven day fields, 0
            // to 6, are all non-empty. A JSON null yields a null object and so false.
            var prog = JsonConvert.DeserializeObject<Prog>(payload);
            return (prog != null &&
                !string.IsNullOrEmpty(prog.DayPrg_0) && !string.IsNullOrEmpty(prog.DayPrg_1) && !string.IsNullOrEmpty(prog.DayPrg_2) &&
                !string.IsNullOrEmpty(prog.DayPrg_3) && !string.IsNullOrEmpty(prog.DayPrg_4) && !string.IsNullOrEmpty(prog.DayPrg_5) && !string.IsNullOrEmpty(prog.DayPrg_6));
        }

        public static DateTime GetLocalNow(string zone)
        {
            // An empty zone or "ITALY" falls back to Europe/Rome.
            if (string.IsNullOrEmpty(zone) || zone.Equals("ITALY"))
                zone = "Europe/Rome";
            // Subregion names given without their continent get the America/ prefix, for example
            // "Indiana/Knox" becomes "America/Indiana/Knox".
            if (zone.StartsWith("Argentina") || zone.StartsWith("North_Dakota") || zone.StartsWith("Indiana") || zone.StartsWith("Kentucky"))
                zone = "America/" + zone;

            var zoneInfo = TzTimeInfo.GetZone(zone);
            // Converts the current UTC time into the zone's local wall-clock time.
            return zoneInfo.ToLocalTime(DateTime.UtcNow, false);
        }


    }
}
