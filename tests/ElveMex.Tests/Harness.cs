using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Acr.UserDialogs;
using ElveMex.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ElveMex.Tests
{
    /// <summary>
    /// The app started in-process by the head's own setup (MainActivity.Start), on a data folder of its
    /// own (Preferences and Application.Properties), with the screen printing to Output. Settings, when
    /// given, are written to a settings file and passed as --settings is. Dispose stops the app and
    /// deletes the folder.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public AppSession(IDictionary<string, object> settings = null)
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "elvemex-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            Host.DataFolder = DataFolder;
            Preferences.FilePath = Path.Combine(DataFolder, "preferences.json");
            if (settings != null)
            {
                SettingsFile = Path.Combine(DataFolder, "cloud-settings.json");
                File.WriteAllText(SettingsFile, JsonSerializer.Serialize(settings));
            }
            // A loading message left by an earlier test would not be there on a new start.
            UserDialogs.Instance.HideLoading();
            Start();
        }

        public string DataFolder { get; }

        public string SettingsFile { get; }

        public App App { get; private set; }

        public Screen Screen { get; private set; }

        public StringWriter Output { get; private set; }

        /// <summary>
        /// The app stops (saving its Properties) and starts again on the same data.
        /// </summary>
        public void Restart()
        {
            Host.Stop();
            Start();
        }

        /// <summary>
        /// Runs one screen command and returns what the screen printed for it.
        /// </summary>
        public string Do(string command)
        {
            var before = Output.GetStringBuilder().Length;
            Screen.Execute(command);
            return Output.ToString().Substring(before);
        }

        /// <summary>
        /// Taps a control once it takes taps again (a tap keeps a button disabled for a second), and
        /// returns what the screen printed.
        /// </summary>
        public string Tap(string name)
        {
            Assert.True(Host.WaitUntil(() => Host.Find<VisualElement>(name)?.IsEnabled == true));
            return Do("tap " + name);
        }

        /// <summary>
        /// The visible control of the top page with this x:Name or text.
        /// </summary>
        public T Find<T>(string nameOrText) where T : Element
        {
            return Host.Find<T>(nameOrText);
        }

        public void Dispose()
        {
            Host.Stop();
            Directory.Delete(DataFolder, true);
        }

        void Start()
        {
            Output = new StringWriter();
            (App, Screen) = MainActivity.Start(SettingsFile, TextReader.Null, Output);
        }
    }
}

namespace ElveMex.Tests
{
    /// <summary>
    /// The cloud stand-in started in-process with a seed, and the app started pointing at it.
    /// </summary>
    public sealed class CloudApp : IDisposable
    {
        public CloudApp(params string[] seed)
        {
            Cloud = new ElveMexCloud.Cloud(seed);
            Cloud.Start();
            try
            {
                Phone = new AppSession(Cloud.AppSettings());
            }
            catch
            {
                // The cloud's CA leaves the trusted roots even when the app does not start.
                Cloud.Dispose();
                throw;
            }
        }

        public ElveMexCloud.Cloud Cloud { get; }

        public AppSession Phone { get; }

        /// <summary>
        /// Signs in from the Login page as a user would, and waits until the page that follows is on top.
        /// </summary>
        public void SignIn(string email, string password)
        {
            Phone.Do("type username " + email);
            Phone.Do("type password " + password);
            var login = Host.TopPage;
            Phone.Do("tap SignInBtn");
            Host.WaitUntil(() => Host.TopPage != login || Host.Dialogs.Count > 0);
            Host.Settle();
        }

        /// <summary>
        /// The heater page on top, once it shows its first status and the loading message is gone.
        /// </summary>
        public static GestioneTermostato HeaterPage(int timeoutMilliseconds = 15000)
        {
            Assert.True(Host.WaitUntil(() => Host.TopPage is GestioneTermostato page && page.StatusInfo != null && UserDialogs.LoadingMessage == null, timeoutMilliseconds));
            return (GestioneTermostato)Host.TopPage;
        }

        public void Dispose()
        {
            Phone.Dispose();
            Cloud.Dispose();
        }
    }
}
