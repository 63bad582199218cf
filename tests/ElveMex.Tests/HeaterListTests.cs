/*
 * Exercises adding a heater over the simulated Bluetooth, importing one by scanning a share QR
 * code, and renaming, sharing and removing heaters from the list page. Tests change process-wide
 * statics (PhoneBluetooth, Phone.WifiNetworks, Connectivity, the TZ variable) and restore them in
 * finally blocks. QrImage writes a PNG into the session's data folder, which the phone's "scan"
 * command reads. Decode reads a code back the same way the scanner view does. Rows pulls the list
 * rows out of the printed screen, so each test can compare names with the cloud's records.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Acr.UserDialogs;
using ElveMex.Resx;
using Plugin.BLE;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;
using Xunit;

namespace ElveMex.Tests
{
    /// <summary>
    /// Adding a heater over Bluetooth, importing one by QR code, and the heater list.
    /// </summary>
    public class HeaterListTests
    {
        // anna has no heater; bruno has one; the demo user has SN1 "Bagno" and SN2 "Cucina".
        static readonly string[] Seed = { "demo", "user=anna@example.com:pw1", "user=bruno@example.com:pw2", "heater=BR1:Garage:bruno@example.com" };

        /// <summary>
        /// The alert that opens, as "title: message", which the user then closes.
        /// </summary>
        static string Alert(AppSession phone)
        {
            // Waits up to 15 seconds, since the alert may follow a Bluetooth or cloud call.
            Assert.True(Host.WaitUntil(() => Host.Dialogs.Count > 0, 15000));
            var dialog = Host.Dialogs.Last();
            phone.Do("answer " + AppResources.close_msg);
            // Both title and message are returned, so an error alert is checked as the error title
            // followed by its text.
            return dialog.Title + ": " + dialog.Message;
        }

        static string Error(string message)
        {
            // Builds the expected text of an error alert, in the same "title: message" shape that
            // Alert returns.
            return AppResources.error_msg + ": " + message;
        }

        static string[] Rows(string screen)
        {
            // Keeps the printed lines that start with "row ", and from each takes the text after
            // the first quote with the quotes trimmed, so a line such as row "Bagno" gives Bagno.
            return screen.Split('\n').Where(l => l.Trim().StartsWith("row ")).Select(l => l.Substring(l.IndexOf('"')).Trim().Trim('"')).ToArray();
        }

        static string OpenList(CloudApp session, string email, string password)
        {
            session.SignIn(email, password);
            // Waits up to 20 seconds for the heater page before the menu is opened.
            CloudApp.HeaterPage(20000);
            session.Phone.Do("tap MenuButton");
            var screen = session.Phone.Do("tap ListaTermostatiBtn");
            Assert.IsType<ListaTermostati>(Host.TopPage);
            return screen;
        }

        /// <summary>
        /// A PNG of the QR code of text that the camera reads (ZXing's detector misses a few codes on
        /// some error-correction levels, so the first level it reads is taken).
        /// </summary>
        static string QrImage(AppSession phone, string text)
        {
            // The file sits in the data folder, so the session's Dispose deletes it.
            var path = Path.Combine(phone.DataFolder, Guid.NewGuid().ToString("N") + ".png");
            // The levels are tried from the lowest error correction up, and the loop stops at the
            // first image that decodes back to the same text.
            foreach (var level in new[] { "L", "M", "Q", "H" })
            {
                var options = new EncodingOptions { Width = 300, Height = 300 };
                options.Hints[EncodeHintType.ERROR_CORRECTION] = level;
                var matrix = new BarcodeWriterGeneric { Format = BarcodeFormat.QR_CODE, Options = options }.Encode(text);
                using (var bitmap = new SKBitmap(matrix.Width, matrix.Height))
                {
                    for (int y = 0; y < matrix.Height; y++)
                    {
                        for (int x = 0; x < matrix.Width; x++)
                        {
                            // Each matrix cell becomes one black or white pixel of the 300×300
                            // image that the options ask for.
                            bitmap.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
                        }
                    }
                    // Non-pure decoding mirrors how the scanner view reads a camera image.
                    if (Decode(bitmap, false) == text)
                    {
                        using (var file = File.Create(path))
                        {
                            bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
                        }
                        break;
                    }
                }
            }
            return path;
        }

        static string Decode(SKBitmap bitmap, bool pure)
        {
            using (var bgra = bitmap.Copy(SKColorType.Bgra8888))
            {
                // With pure set, ZXing treats the image as nothing but the barcode; this is used
                // for the share page's generated bitmap.
                var reader = new BarcodeReaderGeneric { Options = { PureBarcode = pure } };
                return reader.Decode(bgra.Bytes, bgra.Width, bgra.Height, RGBLuminanceSource.BitmapFormat.BGRA32)?.Text;
            }
        }

        static T Descendant<T>(Element element) where T : Element
        {
            // A depth-first search through the logical children that returns the first element of
            // type T, or null.
            return element as T ?? element.LogicalChildren.Select(Descendant<T>).FirstOrDefault(d => d != null);
        }

        [Fact]
        public void AddingAHeaterOverBluetoothAssignsItAndOpensItsPage()
        {
            // The simulated heater's serial and the extra Wi-Fi network are changed for this test
            // and put back in finally.
            var serial = PhoneBluetooth.Heater.Serial;
            Phone.WifiNetworks.Add("Office");
            PhoneBluetooth.Heater.Serial = "TW7";
            try
            {
                using (var session = new CloudApp(Seed))
                {
                    var phone = session.Phone;
                    session.SignIn("anna@example.com", "pw1");
                    Assert.IsType<AggiungiImportaTermostato>(Host.TopPage);
                    // The network picker lists the phone's networks, including the one just added.
                    Assert.Contains("Picker networks () items: HomeNetwork | Office", phone.Tap("new_device.png"));

                    // The zone search ignores case, and choosing a result shows its full name.
                    Assert.Equal(new[] { "America/Argentina/Buenos_Aires" }, Rows(phone.Do("type search bUEnos")));
                    Assert.Contains("Label paese \"America/Argentina/Buenos_Aires\"", phone.Do("tap Buenos_Aires"));
                    phone.Do("select networks Office");
                    phone.Do("type pwd secret");
                    phone.Do("type etichetta Casa");
                    // The add pages leave the stack on the main thread once the heater answers.
                    var main = Host.Invoke(() => Thread.CurrentThread);
                    var removedOffMain = false;
                    // Records whether any page leaves the stack on a thread other than the
                    // captured UI thread.
                    Host.App.MainPage.ChildRemoved += (s, e) => removedOffMain |= Thread.CurrentThread != main;
                    phone.Tap(AppResources.aggiungiTermostato_connTherm);

                    var page = CloudApp.HeaterPage(20000);
                    var heater = PhoneBluetooth.Heater;
                    // The heater gets the zone without its first segment,
                    // "Argentina/Buenos_Aires", along with the chosen network and password.
                    Assert.Equal(new[] { "Office", "secret", "Argentina/Buenos_Aires" }, new[] { heater.Ssid, heater.Password, heater.Country });
                    Assert.True(heater.Saved);
                    var assigned = session.Cloud.Heaters["TW7"];
                    Assert.Equal(new[] { "anna@example.com", "Casa", "Argentina/Buenos_Aires" }, new[] { assigned.Owner, assigned.Name, assigned.Country });
                    Assert.Contains("FlexPicker termostatiPicker \"Casa\" items: Casa", phone.Do("show"));
                    // The new heater answers: its status replaces the page's placeholder one.
                    Assert.True(Host.WaitUntil(() => page.StatusInfo.T_Avg == assigned.Status.T_Avg && page.StatusInfo.Country == "Argentina/Buenos_Aires", 15000));
                    // Once the add pages are gone, two pages remain on the navigation stack.
                    Assert.True(Host.WaitUntil(() => Host.Invoke(() => page.Navigation.NavigationStack.Count) == 2));
                    Assert.False(removedOffMain);
                }
            }
            finally
            {
                Phone.WifiNetworks.Remove("Office");
                PhoneBluetooth.Heater.Serial = serial;
            }
        }

        [Fact]
        public void AddingAHeaterNeedsEveryFieldBluetoothAndTheHeaterInRange()
        {
            var zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                // In a zone no zone name matches, the country starts empty.
                Environment.SetEnvironmentVariable("TZ", "Etc/UTC");
                // Clears the cached local zone so the new TZ value takes effect.
                TimeZoneInfo.ClearCachedData();
                using (var session = new CloudApp(Seed))
                {
                    var phone = session.Phone;
                    session.SignIn("anna@example.com", "pw1");
                    phone.Tap("new_device.png");

                    // A one-letter search lists nothing.
                    Assert.Empty(Rows(phone.Do("type search r")));
                    var found = Rows(phone.Do("type search et"));
                    Assert.Contains("America/Detroit", found);
                    // Every result contains "ET" ignoring case, yet the bare names CET and EET are
                    // not among them.
                    Assert.All(found, name => Assert.Contains("ET", name.ToUpperInvariant()));
                    Assert.DoesNotContain("CET", found);
                    Assert.DoesNotContain("EET", found);
                    Assert.Empty(Host.Invoke(() => phone.Find<Label>("paese").Text ?? ""));

                    var connect = AppResources.aggiungiTermostato_connTherm;
                    phone.Tap(connect);
                    // The fields are checked in this order: network, password, label, country.
                    // Each tap reports the first one that is missing.
                    Assert.Equal(Error(AppResources.aggiungiTermostato_ssid_msg), Alert(phone));
                    phone.Do("select networks 0");
                    phone.Tap(connect);
                    Assert.Equal(Error(AppResources.aggiungiTermostato_pwd_msg), Alert(phone));
                    phone.Do("type pwd secret");
                    phone.Tap(connect);
                    Assert.Equal(Error(AppResources.aggiungiTermostato_etichetta_msg), Alert(phone));
                    phone.Do("type etichetta Casa");
                    phone.Tap(connect);
                    Assert.Equal(Error(AppResources.aggiungiTermostato_country_msg), Alert(phone));
                    phone.Do("type search rome");
                    phone.Do("tap Europe/Rome");

                    PhoneBluetooth.IsOn = false;
                    phone.Tap(connect);
                    // With Bluetooth off, the app reports it before any scan starts.
                    Assert.Equal(Error(AppResources.ble_msg), Alert(phone));

                    PhoneBluetooth.IsOn = true;
                    PhoneBluetooth.HeaterInRange = false;
                    phone.Tap(connect);
                    // With no heater in range the scan ends with its message. The loading message
                    // is gone, the page stays, and no heater gets linked.
                    Assert.Equal(AppResources.aggiungiTermostato_scansioneTerminata + ": " + string.Format(AppResources.aggiungiTermostato_scansioneTerminata_msg, 3), Alert(phone));
                    Assert.Null(UserDialogs.LoadingMessage);
                    Assert.IsType<AggiungiTermostato>(Host.TopPage);
                    Assert.DoesNotContain(session.Cloud.Heaters.Values, h => h.IsLinked("anna@example.com"));
                }
            }
            finally
            {
                PhoneBluetooth.IsOn = true;
                PhoneBluetooth.HeaterInRange = true;
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void ScanningAShareCodeImportsTheHeaterAndAWrongOneShowsTheServersMessage()
        {
            using (var session = new CloudApp(Seed))
            {
                var phone = session.Phone;
                session.SignIn("anna@example.com", "pw1");
                phone.Tap("import_device.png");
                Assert.IsType<QRCodeScannerPage>(Host.TopPage);

                var code = ElveMexCloud.Cloud.ShareCode(session.Cloud.Users["bruno@example.com"], session.Cloud.Heaters["BR1"]);
                // Dropping the first character makes the code invalid. The server's message is
                // shown, and the camera keeps analyzing.
                phone.Do("scan " + QrImage(phone, code.Substring(1)));
                Assert.Equal(AppResources.error_msg + ": Invalid code", Alert(phone));
                Assert.True(Host.Invoke(() => Host.Find<ZXingScannerView>("zxing").IsAnalyzing));

                // Without internet the code is refused, and the camera goes on reading.
                try
                {
                    // Without internet the code is refused before it is sent, and the camera keeps
                    // reading.
                    Connectivity.NetworkAccess = NetworkAccess.None;
                    phone.Do("scan " + QrImage(phone, code));
                    Assert.Equal(Error(AppResources.internet_msg), Alert(phone));
                }
                finally
                {
                    Connectivity.NetworkAccess = NetworkAccess.Internet;
                }
                Assert.True(Host.Invoke(() => Host.Find<ZXingScannerView>("zxing").IsAnalyzing));

                // The valid code links the other user's heater to this account and opens its page.
                phone.Do("scan " + QrImage(phone, code));
                CloudApp.HeaterPage(20000);
                Assert.Contains("FlexPicker termostatiPicker \"Garage\" items: Garage", phone.Do("show"));
                Assert.True(session.Cloud.Heaters["BR1"].IsLinked("anna@example.com"));
            }
        }

        [Fact]
        public void TheListRenamesRemovesAndSharesHeaters()
        {
            using (var session = new CloudApp(Seed))
            {
                var phone = session.Phone;
                Assert.Equal(new[] { "Bagno", "Cucina" }, Rows(OpenList(session, "demo@elvemex.example", "demo1234")));

                // Tapping a row opens the rename prompt. The answer renames the heater both in the
                // list and on the cloud.
                phone.Do("tap Bagno");
                Assert.Equal(new[] { "Salone", "Cucina" }, Rows(phone.Do("answer Salone")));
                Assert.Equal("Salone", session.Cloud.Heaters["SN1"].Name);

                // "#2" picks the second match, which is the second heater's share button.
                phone.Tap("condividi.png#2");
                var view = Host.Invoke(() => Descendant<ZXingBarcodeImageView>(Host.TopPage));
                Assert.IsType<Condividi>(Host.TopPage);
                var demo = session.Cloud.Users["demo@elvemex.example"];
                // The share page's image decodes (in pure mode) to the same code the cloud issues
                // for that user and heater.
                Assert.Equal(ElveMexCloud.Cloud.ShareCode(demo, session.Cloud.Heaters["SN2"]), Decode(view.Bitmap, true));
                phone.Do("back");

                phone.Tap("cestino.png#2");
                // Yes removes the second heater from the list and unlinks it on the cloud. The
                // heater page picker then lists only the remaining one.
                Assert.Equal(new[] { "Salone" }, Rows(phone.Do("answer " + AppResources.yes_msg)));
                Assert.False(session.Cloud.Heaters["SN2"].IsLinked(demo.Email));
                Assert.Contains("FlexPicker termostatiPicker \"Salone\" items: Salone", phone.Do("back"));
            }
        }

        [Fact]
        public void RenamingChecksTheNameAndRemovingTheLastHeaterLeavesTheListPage()
        {
            using (var session = new CloudApp(Seed))
            {
                var phone = session.Phone;
                OpenList(session, "bruno@example.com", "pw2");

                // An unchanged or blank name does nothing; a long one is refused.
                foreach (var name in new[] { "Garage", AppResources.save_msg })
                {
                    phone.Do("tap Garage");
                    Assert.Equal(new[] { "Garage" }, Rows(phone.Do("answer " + name)));
                    Assert.Empty(Host.Dialogs);
                }
                phone.Do("tap Garage");
                // A 21-character name is refused with an error, and the cloud keeps the old name.
                phone.Do("answer " + new string('x', 21));
                Assert.Equal(Error(AppResources.rename_length_error), Alert(phone));
                Assert.Equal("Garage", session.Cloud.Heaters["BR1"].Name);

                // Removing is asked first; the last heater leaves the list page right above the first.
                phone.Tap("cestino.png");
                // No keeps the heater linked.
                phone.Do("answer " + AppResources.no_msg);
                Assert.True(session.Cloud.Heaters["BR1"].IsLinked("bruno@example.com"));
                phone.Tap("cestino.png");
                Assert.Empty(Rows(phone.Do("answer " + AppResources.yes_msg)));
                Assert.Null(session.Cloud.Heaters["BR1"].Owner);
                // Removing the only heater leaves the list page directly above Login.
                Assert.Equal(new[] { "Login", "ListaTermostati" }, Host.Invoke(() => Host.TopPage.Navigation.NavigationStack.Select(p => p.GetType().Name).ToArray()));
            }
        }
    }
}
