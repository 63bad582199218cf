/*
 * Checks how the app starts: the first screen it shows, the language it picks, and what it stores.
 * The test drives an AppSession through text commands such as "show" and reads back a text
 * rendering of the page. It sets the process-wide default UI culture to act as the device
 * language. It then checks the login page's localized texts, the prefilled username and masked
 * password, the stored language, the push token and the portrait lock. It also checks that stored
 * values and App Properties survive a restart.
 */
using System.Collections.Generic;
using System.Globalization;
using ElveMex.Resx;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ElveMex.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppOpensOnLoginInTheDeviceLanguage()
        {
            // DefaultThreadCurrentUICulture is shared by the whole process, so the device language
            // is saved here and put back in the finally block.
            var deviceLanguage = CultureInfo.DefaultThreadCurrentUICulture;
            try
            {
                // A device language the app does not manage gives English, which is kept.
                CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("de-DE");
                // The session starts with these stored values, and the login page is expected to
                // show them.
                var settings = new Dictionary<string, object> { ["Username"] = "mario@example.com", ["Password"] = "secret" };
                using (var phone = new AppSession(settings))
                {
                    var screen = phone.Do("show");
                    var english = new CultureInfo("en");
                    Assert.StartsWith("--- Login ---", screen);
                    // Expected texts are read with an explicit "en" culture because the current UI
                    // culture is still de-DE.
                    Assert.Contains($"Label \"{AppResources.ResourceManager.GetString("SignIn", english)}\"", screen);
                    Assert.Contains("Entry username \"mario@example.com\"", screen);
                    // Six asterisks stand for the six characters of "secret", while the Entry
                    // itself must still hold the real text.
                    Assert.Contains("Entry password \"******\"", screen);
                    Assert.Equal("secret", phone.Find<Entry>("password").Text);
                    Assert.Contains($"Button SignInBtn \"{AppResources.ResourceManager.GetString("SignIn", english)}\"", screen);
                    Assert.Contains($"Button demomode \"{AppResources.ResourceManager.GetString("demo_msg", english)}\"", screen);
                    Assert.Contains($"Label \"{AppResources.ResourceManager.GetString("ForgotPassword", english)}\" [tap]", screen);
                    Assert.Contains($"Label \"{AppResources.ResourceManager.GetString("SignUp", english)}\" [tap]", screen);
                    Assert.Equal("en", Settings.Language);

                    // The push service's token is kept, and so is a new one.
                    Assert.NotEmpty(Settings.Token);
                    Assert.Equal(CrossFirebasePushNotification.Current.Token, Settings.Token);
                    // A refreshed token is expected to replace the stored one without a restart.
                    CrossFirebasePushNotification.Current.RefreshToken("token-2");
                    Assert.Equal("token-2", Settings.Token);

                    Assert.Equal(DeviceOrientations.Portrait, CrossDeviceOrientation.Current.LockedOrientation);

                    // After a restart the Properties are there, and the page fills in the settings again.
                    Host.Invoke(() => phone.App.Properties["kept"] = 42);
                    phone.Do("type username someone@example.com");
                    phone.Restart();
                    Assert.Equal(42, Host.Invoke(() => phone.App.Properties["kept"]));
                    Assert.Contains("Entry username \"mario@example.com\"", phone.Do("show"));
                }

                // A managed device language is used, and kept when the device's changes.
                CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("it-IT");
                // No settings are passed here, so the language comes only from the "it-IT"
                // culture, cut to "it".
                using (var phone = new AppSession())
                {
                    Assert.Equal("it", Settings.Language);
                    Assert.Contains($"Button SignInBtn \"{AppResources.ResourceManager.GetString("SignIn", new CultureInfo("it"))}\"", phone.Do("show"));
                    // The device language changes before the restart, yet the stored "it" must
                    // win.
                    CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("es-ES");
                    phone.Restart();
                    Assert.Equal("it", Settings.Language);
                }
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentUICulture = deviceLanguage;
            }
        }
    }
}
