/*
 * Drives the app's account flows end to end: sign-in routing, the alerts that stop a sign-in,
 * password reset, sign-up with consent, password change, demo mode and account removal. Each test
 * starts a CloudApp on the shared seed (the demo test uses a bare AppSession), acts through
 * AppSession's screen commands, and checks the top page, the alerts collected in Host.Dialogs, the
 * cloud's user and heater records, and Settings. Alert reads the newest open dialog, so a test
 * must answer each expected alert before awaiting the next one. Push topic subscriptions live on
 * the process-wide CrossFirebasePushNotification.Current, so every test that signs in unsubscribes
 * all of them in a finally block.
 */
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using ElveMex.Components.Custom;
using ElveMex.Resx;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ElveMex.Tests
{
    public class AccountTests
    {
        // anna has one heater, nohe none, must has to change the password; none is an advanced user.
        static readonly string[] Seed =
        {
            "user=anna@example.com:pw1", "heater=SN7:Casa:anna@example.com",
            "user=nohe@example.com:pw2", "user=must@example.com:pw3:mustchange"
        };

        /// <summary>
        /// The message of the alert that opens, which the user then closes or answers.
        /// </summary>
        static string Alert(AppSession phone, string answer = null)
        {
            // Alerts usually follow an asynchronous cloud call, so the wait is longer than
            // WaitUntil's default.
            Assert.True(Host.WaitUntil(() => Host.Dialogs.Count > 0, 15000));
            string message = Host.Dialogs.Last().Message;
            // Answering with the close text by default dismisses a plain alert; confirmation
            // alerts get the yes or no text passed in.
            phone.Do("answer " + (answer ?? AppResources.close_msg));
            return message;
        }

        /// <summary>
        /// Signs in from Login once its button takes taps again.
        /// </summary>
        static void SignIn(CloudApp session, string email, string password)
        {
            // A tap keeps the sign-in button disabled for about a second, so a second sign-in
            // right after a failed one would be dropped without this wait.
            Assert.True(Host.WaitUntil(() => Host.Find<Button>("SignInBtn")?.IsEnabled == true));
            session.SignIn(email, password);
        }

        static bool Lit(string name)
        {
            // Reads the toggle on the UI thread through Host.Invoke. There is no null check, so a
            // button that is not on the top page fails the test with an exception rather than
            // returning false.
            return Host.Invoke(() => Host.Find<OnOffButton>(name).ON);
        }

        [Fact]
        public void SignInOpensThePageThatFitsTheAccount()
        {
            // The finally block clears the subscribed topics even when an assertion fails, so
            // later tests start with none.
            try
            {
                using (var session = new CloudApp(Seed))
                {
                    var phone = session.Phone;
                    // The user with one heater goes straight to the heater page, which shows that
                    // heater's serial and its name in the picker.
                    SignIn(session, "anna@example.com", "pw1");
                    var page = CloudApp.HeaterPage();
                    Assert.Equal("SN7", Host.Invoke(() => page.Termostato.Seriale));
                    Assert.Contains("FlexPicker termostatiPicker \"Casa\"", phone.Do("show"));
                    // The topic is the serial joined to the app language, so a language of "it"
                    // gives "SN7-it"; exactly one topic is expected because the user owns exactly
                    // one heater.
                    Assert.Equal(new[] { "SN7-" + Settings.Language }, CrossFirebasePushNotification.Current.SubscribedTopics);

                    // The next start shows the kept credentials.
                    phone.Restart();
                    // The username and the password typed at the last sign-in are filled in on
                    // Login after the restart.
                    Assert.Contains("Entry username \"anna@example.com\"", phone.Do("show"));
                    Assert.Equal("pw1", phone.Find<Entry>("password").Text);

                    // The restart left Login on top, so a second account can sign in without
                    // signing out first. A user with no heater is sent to the add-or-import page,
                    // and back returns to Login.
                    SignIn(session, "nohe@example.com", "pw2");
                    Assert.True(Host.WaitUntil(() => Host.TopPage is AggiungiImportaTermostato));
                    phone.Do("back");
                    // A user flagged to change the password lands on CambiaPassword with the email
                    // already filled in.
                    SignIn(session, "must@example.com", "pw3");
                    Assert.True(Host.WaitUntil(() => Host.TopPage is CambiaPassword));
                    Assert.Equal("must@example.com", phone.Find<Entry>("username").Text);
                }
            }
            finally
            {
                CrossFirebasePushNotification.Current.UnsubscribeAll();
            }
        }

        [Fact]
        public void SignInShowsWhatKeepsItFromGoingOn()
        {
            try
            {
                using (var session = new CloudApp(Seed))
                {
                    var phone = session.Phone;
                    // Only the username is typed, so the empty password is caught locally before
                    // any request is sent.
                    phone.Do("type username anna@example.com");
                    phone.Tap("SignInBtn");
                    Assert.Equal(AppResources.loginCS_noCred, Alert(phone));
                    // The server's own text is shown for bad credentials. Login stays on top, and
                    // Settings.Username remains empty because a failed sign-in stores nothing.
                    SignIn(session, "anna@example.com", "wrong");
                    Assert.Equal("Wrong email or password", Alert(phone));
                    Assert.IsType<Login>(Host.TopPage);
                    Assert.Equal("", Settings.Username);

                    // With no network the tap is refused before it reaches the cloud. The fields
                    // still hold the credentials from the previous attempt.
                    Connectivity.NetworkAccess = NetworkAccess.None;
                    phone.Tap("SignInBtn");
                    Assert.Equal(AppResources.internet_msg, Alert(phone));
                    // Restored right away so the next sign-in reaches the cloud; the finally block
                    // restores it as well in case an earlier assertion throws.
                    Connectivity.NetworkAccess = NetworkAccess.Internet;

                    // With notifications off no topic is subscribed.
                    Settings.NotificationEnabled = false;
                    SignIn(session, "anna@example.com", "pw1");
                    // HeaterPage waits until the first status has loaded, which is after the point
                    // where topics would have been subscribed, so the empty check below is
                    // meaningful.
                    CloudApp.HeaterPage();
                    Assert.Empty(CrossFirebasePushNotification.Current.SubscribedTopics);
                }
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                CrossFirebasePushNotification.Current.UnsubscribeAll();
            }
        }

        [Fact]
        public void ForgotPasswordAsksForTheEmailAndConfirms()
        {
            using (var session = new CloudApp(Seed))
            {
                var phone = session.Phone;
                // The username is still empty here. The reset is confirmed first, and only then is
                // the missing email reported.
                phone.Do("tap " + AppResources.ForgotPassword);
                Assert.Equal(AppResources.loginCS_confirm_reset, Alert(phone, AppResources.yes_msg));
                Assert.Equal(AppResources.loginCS_noMail, Alert(phone));

                phone.Do("type username nohe@example.com");
                phone.Do("tap " + AppResources.ForgotPassword);
                // Answering no to the confirmation sends nothing, so the stored password is
                // unchanged.
                Alert(phone, AppResources.no_msg);
                Assert.Equal("pw2", session.Cloud.Users["nohe@example.com"].Password);

                phone.Do("tap " + AppResources.ForgotPassword);
                // After yes, the cloud accepts the reset, the app confirms by alert, and the user
                // is flagged to change the password at the next sign-in.
                Alert(phone, AppResources.yes_msg);
                Assert.Equal(AppResources.loginCS_mailPwd, Alert(phone));
                Assert.True(session.Cloud.Users["nohe@example.com"].MustChange);

                // An address the cloud does not know gets the server's message shown as it is.
                phone.Do("type username nobody@example.com");
                phone.Do("tap " + AppResources.ForgotPassword);
                Alert(phone, AppResources.yes_msg);
                Assert.Equal("Unknown email address", Alert(phone));
            }
        }

        [Fact]
        public void SignUpNeedsConsentAndThenSignsIn()
        {
            // Launcher.Opened is shared across tests, so only the entries added after this count
            // are checked and deleted.
            int opened = Launcher.Opened.Count;
            try
            {
                using (var session = new CloudApp(Seed))
                {
                    var phone = session.Phone;
                    phone.Do("tap " + AppResources.SignUp);
                    Assert.IsType<Registrazione>(Host.TopPage);
                    phone.Do("type username new@example.com");
                    phone.Do("type password np1");
                    // The confirmation deliberately differs from the password so the mismatch
                    // check can be exercised further down.
                    phone.Do("type conferma_password np2");

                    // Without the first consent the button is disabled and nothing is sent.
                    var button = phone.Find<DisablingButton>("SignUpBtn");
                    Assert.True(Host.Invoke(() => button.IsDisabled));
                    // The disabled look comes from the ButtonDisabledColor application resource,
                    // read on the UI thread like the button's colour.
                    Assert.Equal(Host.Invoke(() => Application.Current.Resources["ButtonDisabledColor"]), Host.Invoke(() => button.TextColor));
                    phone.Do("tap SignUpBtn");
                    // Settle lets any queued handler run, so an empty dialog list afterwards shows
                    // that the tap really did nothing.
                    Host.Settle();
                    Assert.Empty(Host.Dialogs);
                    // c1 is the first consent; ticking it alone enables the button.
                    phone.Do("tap c1");
                    Assert.False(Host.Invoke(() => button.IsDisabled));

                    phone.Do("tap SignUpBtn");
                    // The mismatch is caught in the app, so the user is never created on the
                    // cloud.
                    Assert.Equal(AppResources.loginCS_diffPwd, Alert(phone));
                    Assert.False(session.Cloud.Users.ContainsKey("new@example.com"));

                    phone.Do("type conferma_password np1");
                    phone.Do("tap SignUpBtn");
                    Assert.Equal(AppResources.registrazioneCS_regOK, Alert(phone));
                    Assert.True(Host.WaitUntil(() => Host.TopPage is Login));
                    // Of the three consents, only the first was ticked, and it is the only one
                    // stored as true.
                    Assert.Equal(new[] { true, false, false }, session.Cloud.Users["new@example.com"].Consents);

                    // The new account has no heater, so signing in leads to the add-or-import
                    // page.
                    SignIn(session, "new@example.com", "np1");
                    Assert.True(Host.WaitUntil(() => Host.TopPage is AggiungiImportaTermostato));

                    // The terms and the privacy notice are downloaded and opened.
                    phone.Do("back");
                    phone.Do("tap " + AppResources.SignUp);
                    phone.Do("tap " + AppResources.terms_msg);
                    phone.Do("tap " + AppResources.privacy_notice_msg);
                    // Each tap downloads one PDF and hands it to Launcher, so two new entries
                    // appear in the order of the taps.
                    Assert.True(Host.WaitUntil(() => Launcher.Opened.Count == opened + 2));
                    var files = Launcher.Opened.Skip(opened).ToArray();
                    Assert.EndsWith("TermsAndConditions_" + Settings.Language + ".pdf", files[0]);
                    Assert.EndsWith("PrivacyNotice_" + Settings.Language + ".pdf", files[1]);
                    // Each file must begin with the "%PDF" header, which proves real document
                    // content was saved.
                    Assert.All(files, f => Assert.StartsWith("%PDF", File.ReadAllText(f)));
                    Assert.Empty(Host.Errors);
                }
            }
            finally
            {
                // Downloaded files are deleted and taken off Launcher.Opened, so a later test's
                // count starts from a clean list.
                foreach (string file in Launcher.Opened.Skip(opened).ToArray())
                {
                    File.Delete(file);
                    Launcher.Opened.Remove(file);
                }
            }
        }

        [Fact]
        public void ChangePasswordKeepsTheNewOne()
        {
            using (var session = new CloudApp(Seed))
            {
                var phone = session.Phone;
                SignIn(session, "must@example.com", "pw3");
                Assert.True(Host.WaitUntil(() => Host.TopPage is CambiaPassword));
                // A wrong current password is rejected by the server with the same message as a
                // failed sign-in.
                phone.Do("type password bad");
                phone.Do("type nuovaPassword new3");
                phone.Do("type confermaPassword new3");
                phone.Tap("ChangePasswordBtn");
                Assert.Equal("Wrong email or password", Alert(phone));

                phone.Do("type password pw3");
                // The new password and its confirmation now differ, so the change is refused
                // locally and the cloud keeps pw3.
                phone.Do("type confermaPassword other");
                phone.Tap("ChangePasswordBtn");
                Assert.Equal(AppResources.loginCS_diffPwd, Alert(phone));
                Assert.Equal("pw3", session.Cloud.Users["must@example.com"].Password);

                phone.Do("type confermaPassword new3");
                // A server that answers with an error status has not taken the change.
                var server = Settings.ServerUrl;
                // A bad path on the same server makes the request fail with an error status. The
                // app must report a timeout, stay on the page, and keep the old stored password.
                Settings.ServerUrl = server + "/gone";
                phone.Tap("ChangePasswordBtn");
                Assert.Equal(AppResources.timeoutWifi, Alert(phone));
                Assert.IsType<CambiaPassword>(Host.TopPage);
                Assert.NotEqual("new3", Settings.Password);
                Settings.ServerUrl = server;

                // With the URL restored, the same inputs succeed: a confirmation alert, a return
                // to Login, and the new password saved in Settings.
                phone.Tap("ChangePasswordBtn");
                Assert.Equal(AppResources.loginCS_changeOK, Alert(phone));
                Assert.True(Host.WaitUntil(() => Host.TopPage is Login));
                Assert.Equal("new3", Settings.Password);

                // The new password works on the cloud, and this user has no heater, so the
                // add-or-import page follows.
                SignIn(session, "must@example.com", "new3");
                Assert.True(Host.WaitUntil(() => Host.TopPage is AggiungiImportaTermostato));
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void DemoModeWorksOnLocalDataAndKeepsIt()
        {
            try
            {
                // No cloud and no network: the demo heater needs neither.
                Connectivity.NetworkAccess = NetworkAccess.None;
                // No settings file is given, so the app starts without a cloud address; demo mode
                // does not need one.
                using (var phone = new AppSession())
                {
                    phone.Do("tap demomode");
                    var page = (GestioneTermostato)Host.TopPage;
                    Assert.Equal("demo", Host.Invoke(() => page.Termostato.Seriale));
                    // The demo heater starts switched on in manual mode.
                    Assert.True(Lit("OnOffBtn") && Lit("ManualBtn"));
                    // The dial shows the demo heater's temperature, not "--".
                    Assert.Contains("CurrentTemperature=40 IsActive=True IsSampling=True", phone.Do("show"));

                    phone.Tap("OnOffBtn");
                    // Turning off asks for confirmation, and a yes clears both the power and the
                    // manual light.
                    Assert.Equal(AppResources.turnoff_confirm, Alert(phone, AppResources.yes_msg));
                    Assert.False(Lit("OnOffBtn") || Lit("ManualBtn"));
                    phone.Tap("OnOffBtn");
                    Assert.Equal(AppResources.turnon_confirm, Alert(phone, AppResources.yes_msg));
                    Assert.True(Lit("OnOffBtn") && Lit("ManualBtn"));
                    // Eco lights on its own and clears Manual, so the modes are exclusive.
                    phone.Tap("EcoBtn");
                    Alert(phone, AppResources.yes_msg);
                    Assert.True(Lit("EcoBtn") && !Lit("ManualBtn"));

                    // Account removal is not offered in the demo's settings.
                    phone.Do("tap MenuButton");
                    phone.Do("tap ImpostazioniBtn");
                    Assert.True(Host.WaitUntil(() => Host.TopPage is SettingsPage));
                    Assert.DoesNotContain(AppResources.remove_account, phone.Do("show"));

                    // Restart keeps the data folder, so the demo heater comes back switched on and
                    // in eco mode, as it was left.
                    phone.Restart();
                    phone.Do("tap demomode");
                    Assert.True(Lit("OnOffBtn") && Lit("EcoBtn"));
                    // Manual takes over from Eco again after the restart, showing that the kept
                    // state can still be changed.
                    phone.Tap("ManualBtn");
                    Alert(phone, AppResources.yes_msg);
                    Assert.True(Lit("ManualBtn") && !Lit("EcoBtn"));
                    Assert.Empty(Host.Errors);
                }
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
        }

        [Fact]
        public void RemoveAccountSignsOutForGood()
        {
            try
            {
                using (var session = new CloudApp(Seed))
                {
                    var phone = session.Phone;
                    SignIn(session, "anna@example.com", "pw1");
                    CloudApp.HeaterPage();
                    phone.Do("tap MenuButton");
                    phone.Do("tap ImpostazioniBtn");
                    Assert.True(Host.WaitUntil(() => Host.TopPage is SettingsPage));
                    // Settle lets the settings page finish loading before its trash button is
                    // tapped.
                    Host.Settle();

                    phone.Tap("cestino.png");
                    // A no to the confirmation keeps the account on the cloud.
                    Assert.Equal(AppResources.confirm_remove_account, Alert(phone, AppResources.no_msg));
                    Assert.True(session.Cloud.Users.ContainsKey("anna@example.com"));

                    phone.Tap("cestino.png");
                    Alert(phone, AppResources.yes_msg);
                    // After yes a second alert reports the removal, and then Login comes back.
                    Assert.Equal(AppResources.remove_account_response, Alert(phone));
                    Assert.True(Host.WaitUntil(() => Host.TopPage is Login));
                    Assert.False(session.Cloud.Users.ContainsKey("anna@example.com"));
                    // Removing the account also unassigns its heater, and the push topics are
                    // cleared on the phone.
                    Assert.Null(session.Cloud.Heaters["SN7"].Owner);
                    Assert.Empty(CrossFirebasePushNotification.Current.SubscribedTopics);

                    SignIn(session, "anna@example.com", "pw1");
                    // The removed account can no longer sign in.
                    Assert.Equal("Wrong email or password", Alert(phone));
                    Assert.Empty(Host.Errors);
                }
            }
            finally
            {
                CrossFirebasePushNotification.Current.UnsubscribeAll();
            }
        }
    }
}
