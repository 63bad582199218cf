// Stand-in for the phone and Xamarin.Forms' Android platform (Forms.Init, FormsAppCompatActivity and
// the renderers): it installs the platform services, runs the app on its main thread, gives its
// pages the screen's size, marks every element as having a platform (IsPlatformEnabled, so pages
// show their alerts and views measure), shows dialogs until they are answered, and sends pages
// Appearing and Disappearing as they come and go. Nothing is drawn: the Screen prints what a page
// shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Host
    {
        static readonly object subscriber = new object();
        static readonly ConditionalWeakTable<NavigationPage, object> hooked = new ConditionalWeakTable<NavigationPage, object>();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static UiThread ui;
        static string dataFolder;

        /// <summary>
        /// The app's data folder, where Application.Properties are kept; tests point it elsewhere.
        /// </summary>
        public static string DataFolder
        {
            get => dataFolder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), AppInfo.Name);
            set => dataFolder = value;
        }

        public static Application App { get; private set; }

        /// <summary>
        /// Errors that escaped the app's code on its main thread (each would stop the app on a phone).
        /// </summary>
        public static List<Exception> Errors => ui.Errors;

        /// <summary>
        /// The dialogs open now, the newest last.
        /// </summary>
        public static IReadOnlyList<Dialog> Dialogs
        {
            get
            {
                lock (dialogs)
                {
                    return dialogs.ToList();
                }
            }
        }

        /// <summary>
        /// What Forms.Init does on a phone: the platform services, the device, system resources and
        /// the storage of Application.Properties. Done once; later calls do nothing.
        /// </summary>
        public static void Init()
        {
            if (ui != null)
            {
                return;
            }
            ui = new UiThread();
            Device.PlatformServices = new AndroidPlatformServices(ui);
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new AndroidTicker(ui));
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();

            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) => Open(Dialog.Alert(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) => Open(Dialog.ActionSheet(args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, args) => Open(Dialog.Prompt(args)));
            UserDialogs.PromptHandler = config =>
            {
                var result = new TaskCompletionSource<PromptResult>(TaskCreationOptions.RunContinuationsAsynchronously);
                Open(Dialog.Prompt(config, result));
                return result.Task;
            };
        }

        /// <summary>
        /// What LoadApplication does on a phone: creates the app on the main thread, shows its main
        /// page on the whole screen and starts it. The push service then hands the app its token.
        /// </summary>
        public static T LoadApplication<T>(Func<T> create) where T : Application
        {
            Init();
            var app = ui.Invoke(() =>
            {
                var created = create();
                App = created;
                Attach(created.MainPage);
                created.DescendantAdded += (s, e) => Attach(e.Element);
                Layout(created.MainPage);
                created.SendStart();
                created.MainPage.SendAppearing();
                return created;
            });
            // The token belongs to the install: a data folder without one gets a new token.
            var tokenFile = Path.Combine(DataFolder, "push-token");
            if (!File.Exists(tokenFile))
            {
                Directory.CreateDirectory(DataFolder);
                File.WriteAllText(tokenFile, Guid.NewGuid().ToString("N"));
                CrossFirebasePushNotification.Current.RefreshToken(File.ReadAllText(tokenFile));
            }
            return app;
        }

        /// <summary>
        /// The app leaves the screen (the activity stops): its page disappears, it goes to sleep, which
        /// saves its Properties, and open dialogs close.
        /// </summary>
        public static void Stop()
        {
            var app = App;
            if (app == null)
            {
                return;
            }
            ui.Invoke(() =>
            {
                app.MainPage?.SendDisappearing();
                return app.SendSleepAsync();
            }).GetAwaiter().GetResult();
            lock (dialogs)
            {
                dialogs.Clear();
            }
            App = null;
        }

        /// <summary>
        /// The page on top: the current page of the main page's navigation.
        /// </summary>
        public static Page TopPage => Invoke(() => Top(App?.MainPage));

        public static void Invoke(Action action)
        {
            ui.Invoke(action);
        }

        public static T Invoke<T>(Func<T> func)
        {
            return ui.Invoke(func);
        }

        /// <summary>
        /// Waits until the main thread has been idle for a moment (so replies the app awaits land), at
        /// most max.
        /// </summary>
        public static void Settle(int quietMilliseconds = 300, int maxMilliseconds = 3000)
        {
            ui.Settle(TimeSpan.FromMilliseconds(quietMilliseconds), TimeSpan.FromMilliseconds(maxMilliseconds));
        }

        /// <summary>
        /// Checks condition on the main thread until it holds; false if it does not within timeout.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (!Invoke(condition))
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// The visible control of the top page with this x:Name or text (see Screen), or null.
        /// </summary>
        public static Element Find(string nameOrText)
        {
            return Invoke(() => Screen.Find(TopPage, nameOrText)?.Element);
        }

        public static T Find<T>(string nameOrText) where T : Element
        {
            return Find(nameOrText) as T;
        }

        /// <summary>
        /// Answers the newest open dialog: presses its button with this text, or types the text into
        /// a prompt and accepts it. False when no dialog is open or it has no such button.
        /// </summary>
        public static bool Answer(string text)
        {
            Dialog dialog;
            lock (dialogs)
            {
                dialog = dialogs.LastOrDefault();
            }
            if (dialog == null || !Invoke(() => dialog.Answer(text)))
            {
                return false;
            }
            lock (dialogs)
            {
                dialogs.Remove(dialog);
            }
            return true;
        }

        static void Open(Dialog dialog)
        {
            lock (dialogs)
            {
                dialogs.Add(dialog);
            }
        }

        internal static Page Top(Page page)
        {
            return page is IPageContainer<Page> container && container.CurrentPage != null ? Top(container.CurrentPage) : page;
        }

        // Gives the element and everything in it a platform, and follows navigation pages.
        static void Attach(Element element)
        {
            if (element == null)
            {
                return;
            }
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
            if (element is NavigationPage navigation && !hooked.TryGetValue(navigation, out _))
            {
                hooked.Add(navigation, null);
                navigation.Pushed += OnPushed;
                navigation.Popped += OnPopped;
                navigation.PoppedToRoot += OnPoppedToRoot;
            }
            foreach (var child in element.LogicalChildren)
            {
                Attach(child);
            }
        }

        static void Layout(Page page)
        {
            var size = Device.Info.ScaledScreenSize;
            // The phone turns when the app locks it in landscape.
            if (CrossDeviceOrientation.Current.LockedOrientation == DeviceOrientations.Landscape)
            {
                size = new Size(size.Height, size.Width);
            }
            page.Layout(new Rectangle(Point.Zero, size));
        }

        static void OnPushed(object sender, NavigationEventArgs e)
        {
            var pages = ((NavigationPage)sender).Pages.ToList();
            if (pages.Count > 1)
            {
                pages[pages.Count - 2].SendDisappearing();
            }
            Appear(e.Page);
        }

        static void OnPopped(object sender, NavigationEventArgs e)
        {
            e.Page.SendDisappearing();
            Appear(((NavigationPage)sender).CurrentPage);
        }

        static void OnPoppedToRoot(object sender, NavigationEventArgs e)
        {
            foreach (var page in ((PoppedToRootEventArgs)e).PoppedPages)
            {
                page.SendDisappearing();
            }
            Appear(((NavigationPage)sender).CurrentPage);
        }

        static void Appear(Page page)
        {
            Layout(page);
            page.SendAppearing();
            // Appearing may have turned the phone.
            Layout(page);
        }
    }
}
