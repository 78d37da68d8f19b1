using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AppKit;
using CoreFoundation;
using Ralmefen.SafeId.Authenticator.Mc;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SafeId.Tests
{
    // Starts the program through its Main: a fresh HOME (its own SQLite file and keychain file), the AppDelegate
    // with the container it builds, then the start-up steps of RootViewController.ViewDidLoad. Dialogs are
    // answered the way a user would, through the PlatformService callbacks the Mac screens set.
    public class AppHarness
    {
        public string Home { get; }
        public AppDelegate AppDelegate { get; private set; }
        public PlatformService Platform { get; private set; }
        public List<string> Alerts { get; } = new List<string>();
        public List<string> Questions { get; } = new List<string>();
        public List<Type> Navigations { get; } = new List<Type>();
        public bool AnswerYes { get; set; } = true;

        private AppHarness(string home)
        {
            Home = home ?? Path.Combine(Path.GetTempPath(), "safeid-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
        }

        // safeIdApi: the server the app's settings point at (null keeps the shipped settings file).
        public static async Task<AppHarness> StartAsync(string safeIdApi = null, string home = null)
        {
            var harness = new AppHarness(home);
            Environment.SetEnvironmentVariable("HOME", harness.Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);

            // the program's Main: the stand-in NSApplication.Main creates the AppDelegate and launches it
            typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            harness.AppDelegate = (AppDelegate)NSApplication.SharedApplication.Delegate;
            harness.Platform = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
            harness.Platform.ShowAlertDialogCallback = (title, message, ok) => harness.Alerts.Add(message);
            harness.Platform.ShoYesNoDialogCallback = (title, message, callback, yes, no) =>
            {
                harness.Questions.Add(message);
                callback(harness.AnswerYes);
            };
            harness.Platform.NavigationChangedCallback = (type, obj) => harness.Navigations.Add(type);

            IFileReaderService fileReader = BaseAppNavigation.Resolve<IFileReaderService>();
            if (safeIdApi != null)
            {
                fileReader = new SettingsFileReader(fileReader, safeIdApi);
            }
            await SettingsProvider.Setup(fileReader);
            harness.Platform.CurrentLanguage = "en";
            await TextProvider.Setup(BaseAppNavigation.Resolve<ITextService>(), "en", true);
            await PolicyHelper.SetupActivePolicy(harness.Platform, BaseAppNavigation.Resolve<ILocalDatabaseService>());
            return harness;
        }

        // The same data folder, as the next run of the program.
        public Task<AppHarness> RestartAsync(string safeIdApi = null)
        {
            return StartAsync(safeIdApi, Home);
        }

        public T Resolve<T>()
        {
            return BaseAppNavigation.Resolve<T>();
        }

        // First run, as RegisterViewControler drives it: "show", then the two PIN fields and the register button.
        public async Task CreatePinAsync(string pin)
        {
            var register = Resolve<RegisterAppViewModel>();
            register.FocusPinCallback = () => { };
            register.Init();
            register.ControlCreatePinCommand.Execute("show");
            register.Pin.Value = pin;
            register.ConfirmPin.Value = pin;
            register.CreatePinCommand.Execute(null);
            await WaitUntil(() => Navigations.Contains(typeof(TokenListViewModel)));
        }

        // The window's root view as the storyboard loads it, its toolbar items in place; its ViewDidLoad runs the
        // start-up steps again and leads to the login page.
        public async Task<RootViewController> LoadRootViewAsync()
        {
            Platform.AppInitialized = false;
            var root = new RootViewController(IntPtr.Zero)
            {
                BackButton = new NSToolbarItem { View = new NSView() },
                HomeButton = new NSToolbarItem { View = new NSView() },
                SyncButton = new NSToolbarItem { View = new NSView() },
            };
            root.ViewDidLoad();
            await WaitUntil(() => root.PerformedSegues.Contains("LoginViewSegue"));
            return root;
        }

        // Commands run async void, as on the Mac: wait for what they lead to.
        public static async Task WaitUntil(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "timed out waiting");
                await Task.Delay(20);
            }
        }

        // Runs an action on the main queue, where the views' events and timers run, and waits for it.
        public static Task OnMainQueueAsync(Action action)
        {
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                try
                {
                    action();
                    done.SetResult();
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        // Points the settings file's SafeIdApi at a test server; every other file comes from the app's Content.
        private class SettingsFileReader : IFileReaderService
        {
            private readonly IFileReaderService _inner;
            private readonly string _safeIdApi;

            public SettingsFileReader(IFileReaderService inner, string safeIdApi)
            {
                _inner = inner;
                _safeIdApi = safeIdApi;
            }

            public Task<string> GetTextFromFile(string path)
            {
                return path == "appsettings.json"
                    ? Task.FromResult(Newtonsoft.Json.JsonConvert.SerializeObject(new { SafeIdApi = _safeIdApi }))
                    : _inner.GetTextFromFile(path);
            }

            public string GetBaseFilePath()
            {
                return _inner.GetBaseFilePath();
            }
        }
    }
}
