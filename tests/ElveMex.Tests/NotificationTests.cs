/*
 * Drives the app end to end against a simulated cloud to check the notification history page and
 * pushed notifications. OnHeaterPage builds a cloud from seed lines, signs in and waits until the
 * heater page has settled. Menu then opens pages from that page's menu, and Alert reads the newest
 * dialog. Shown formats a Unix timestamp the way rows and pages are expected to read.
 * Settings.CommandTimeout is shared app state that OnHeaterPage changes before signing in.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using ElveMex.Resx;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ElveMex.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// The cloud with this seed, signed in on the heater page once its first status is shown
        /// (or its no-reply timeout, shortened here, has passed).
        /// </summary>
        internal static CloudApp OnHeaterPage(string email, string password, params string[] seed)
        {
            var session = new CloudApp(seed);
            // Set before SignIn so the heater page's wait for a first reply, which HeaterPage and
            // Settle wait through, lasts 2 instead of the longer default.
            Settings.CommandTimeout = 2;
            session.SignIn(email, password);
            CloudApp.HeaterPage();
            Host.Settle();
            return session;
        }

        /// <summary>
        /// Opens the page's menu and taps one of its buttons.
        /// </summary>
        internal static void Menu(CloudApp session, string button)
        {
            session.Phone.Do("tap MenuButton");
            session.Phone.Do("tap " + button);
            Host.Settle();
        }

        /// <summary>
        /// Waits for at least one dialog and returns the message of the most recent one, failing
        /// the test if none appears within WaitUntil's wait.
        /// </summary>
        internal static string Alert()
        {
            Assert.True(Host.WaitUntil(() => Host.Dialogs.Count > 0));
            return Host.Dialogs[Host.Dialogs.Count - 1].Message;
        }

        static string Shown(long timestamp)
        {
            // Local time in the 24-hour dd/MM/yyyy HH:mm form, so 1700000000 becomes the phone's
            // local date and time, down to the minute.
            return DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime.ToString("dd/MM/yyyy HH:mm");
        }

        [Fact]
        public void TheHistoryOpensANotificationAndAPushOpensOne()
        {
            using (var session = OnHeaterPage("demo@elvemex.example", "demo1234"))
            {
                // The first seeded notification of heater SN1 is expected as row 1 of the history.
                var e05 = session.Cloud.Heaters["SN1"].Notifications[0];
                Menu(session, "NotificheBtn");
                Assert.True(Host.WaitUntil(() => Host.TopPage is StoricoNotifiche));
                var screen = session.Phone.Do("show");
                Assert.Contains($"row 1: \"{e05.Id} | {Shown(e05.Timestamp)} | E05 - Low heating rate\"", screen);

                session.Phone.Do("tap E05");
                Assert.True(Host.WaitUntil(() => Host.TopPage is VisualizzaNotifica));
                screen = session.Phone.Do("show");
                Assert.Contains($"\"{Shown(e05.Timestamp)}\"", screen);
                Assert.Contains("\"Bagno\"", screen);
                Assert.Contains("\"E05 - Low heating rate\"", screen);
                Assert.Equal("Check that the heater is full of water.\nIf the error comes back, call the service.", Host.Invoke(() => Host.Find<Label>("Check that").Text));

                var pushed = new Notifica { Termostato = "Cucina", Errore = "E02 - Probe 1 open", WhatToDo = "Call the service.", Timestamp = 1700000000 };
                // The notification travels as a JSON string under the "message" key, so it is
                // serialized twice: once as a Notifica, then inside the outer object.
                session.Phone.Do("push " + JsonConvert.SerializeObject(new { message = JsonConvert.SerializeObject(pushed) }));
                // Matching ErrorCode makes sure the page on top is the one the push opened, not
                // the VisualizzaNotifica already shown for E05.
                Assert.True(Host.WaitUntil(() => Host.TopPage is VisualizzaNotifica page && page.ErrorCode == pushed.Errore));
                screen = session.Phone.Do("show");
                Assert.Contains($"\"{Shown(1700000000)}\"", screen);
                Assert.Contains("\"Cucina\"", screen);
                Assert.Contains("\"Call the service.\"", screen);
            }
        }

        [Fact]
        public void NoNotificationsIsSaidAndAPushWithoutMessageOpensNothing()
        {
            using (var session = OnHeaterPage("anna@example.com", "pw1", "user=anna@example.com:pw1", "heater=SN9:Garage:anna@example.com"))
            {
                Menu(session, "NotificheBtn");
                Assert.Equal(AppResources.no_notifications_msg, Alert());
                // Closing the dialog must leave the heater page on top: with an empty list no
                // history page is pushed.
                Assert.True(Host.Answer(AppResources.close_msg));
                Assert.IsType<GestioneTermostato>(Host.TopPage);

                // A notification without the "message" entry opens no page.
                session.Phone.Do("push {\"other\":\"x\"}");
                Host.Settle();
                Assert.IsType<GestioneTermostato>(Host.TopPage);
            }
        }
    }
}
