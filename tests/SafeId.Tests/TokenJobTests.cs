using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AppKit;
using Autofac;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using Ralmefen.SafeId.Authenticator.Mc;
using Ralmefen.SafeId.Authenticator.Mc.Custom;
using Ralmefen.SafeId.Authenticator.Mc.Models;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.ItemViewModels;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Mac;
using Xunit;

namespace SafeId.Tests
{
    public class TokenListTests
    {
        [Fact]
        public async Task ListShowsRfcCodesCopiesThemAndTheNextHotpCodeIsStored()
        {
            // west of UTC, where a time kept in UTC but read as local time lies hours ahead
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try
            {
                var app = await TokenJobSetup.StartWithTokensAsync(TokenJobSetup.TotpLink, TokenJobSetup.HotpLink + "&period=1");
                var list = await TokenJobSetup.LoadListAsync(app);

                // each row of TokenListViewTableDelegate is a CircleProgressWithText that draws the code; a click on its copy icon copies it
                var before = TokenJobSetup.CurrentTotps();
                var totpView = await TokenJobSetup.ShowCodeViewAsync(new CircleProgressWithText(true), list.TokenList.Single(i => i.Token.Type == OtpType.Totp));
                Assert.Contains(await TokenJobSetup.CopyByClickAsync(totpView), before.Concat(TokenJobSetup.CurrentTotps()));
                Assert.Equal(TextProvider.GetValue("otp_copied"), list.DialogMessage);
                await TokenJobSetup.CloseCodeViewAsync(totpView);

                // a double click on an HOTP token's circle gives its next code, no sooner than its period (1 s here) after the last
                var hotp = list.TokenList.Single(i => i.Token.Type == OtpType.Hotp);
                var hotpView = await TokenJobSetup.ShowCodeViewAsync(new CircleProgressWithText(true), hotp);
                Assert.Equal("755224", await TokenJobSetup.CopyByClickAsync(hotpView));
                await TokenJobSetup.ClickAsync(hotpView, "TimerDimentions", 2);
                await AppHarness.WaitUntil(() => hotp.Token.Counter == 1);
                Assert.Equal("287082", await TokenJobSetup.CopyByClickAsync(hotpView));
                await TokenJobSetup.CloseCodeViewAsync(hotpView);
                await Task.Delay(1100);

                // next run: the stored counter's code, then the next one
                var next = await app.RestartAsync();
                await TokenJobSetup.LoginAsync(next, TokenJobSetup.Pin);
                var stored = (await TokenJobSetup.LoadListAsync(next)).TokenList.Single(i => i.Token.Type == OtpType.Hotp);
                var storedView = await TokenJobSetup.ShowCodeViewAsync(new CircleProgressWithText(true), stored);
                Assert.Equal("287082", await TokenJobSetup.CopyByClickAsync(storedView));
                await TokenJobSetup.ClickAsync(storedView, "TimerDimentions", 2);
                await AppHarness.WaitUntil(() => stored.Token.Counter == 2);
                Assert.Equal("359152", await TokenJobSetup.CopyByClickAsync(storedView));
                await TokenJobSetup.CloseCodeViewAsync(storedView);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public async Task GridShowsTheSelectedTokensCodeAndOpensAgainInTheNextRun()
        {
            var app = await TokenJobSetup.StartWithTokensAsync(TokenJobSetup.TotpLink);

            // GridTokenListViewController: grid mode, the width of its view, the hero card shows the selected token
            var grid = app.Resolve<TokenHeroListViewModel>();
            grid.IsGridMode = true;
            app.Platform.AppWidth = 600;
            var loaded = false;
            grid.DataLoadedCallback = () => loaded = true;
            grid.LoadData(false);
            await AppHarness.WaitUntil(() => loaded);
            Assert.Equal(5, grid.TokenList.Count);
            Assert.Equal(grid.TokenList[0], grid.SelectedItem);
            Assert.Equal(4, grid.TokenList.Count(i => i.IsDummy));

            var before = TokenJobSetup.CurrentTotps();
            var card = await TokenJobSetup.ShowCodeViewAsync(new CircleProgressHero(), grid.SelectedItem, 600, 300);
            Assert.Contains(await TokenJobSetup.CopyByClickAsync(card), before.Concat(TokenJobSetup.CurrentTotps()));
            await TokenJobSetup.CloseCodeViewAsync(card);

            // grid mode kept: the next run's RootViewController reads the stored style and, after the login, shows the grid
            app.Resolve<TokenListViewModel>().ToolbarItemCommand.Execute("gridmode");
            await AppHarness.WaitUntil(() => TokenJobSetup.StoredUiStyle(app) == TokensUIMode.Hero);
            var next = await app.RestartAsync();
            var root = await next.LoadRootViewAsync();
            var login = await TokenJobSetup.OpenLoginPageAsync(next);
            login.Pin = TokenJobSetup.Pin;
            login.LoginCommand.Execute(null);
            await AppHarness.WaitUntil(() => root.PerformedSegues.Contains("GridTokenSegue"));
            Assert.DoesNotContain("TokenViewSegue", root.PerformedSegues);
        }

        [Fact]
        public async Task CountdownOfAPeriodThatDoesNotDivideAMinuteFollowsItsWindow()
        {
            var app = await TokenJobSetup.StartWithTokensAsync(TokenJobSetup.TotpLink.Replace("period=30", "period=45"), TokenJobSetup.TotpLink.Replace("period=30", "period=35"));
            var list = await TokenJobSetup.LoadListAsync(app);

            // windows of 45 s start with the minute every third minute, of 35 s every seventh one: a minute where one of them does not
            await AppHarness.WaitUntil(() => DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 60 % 21 != 0 && DateTime.UtcNow.Second < 50, 75000);
            foreach (var item in list.TokenList)
            {
                // the blue arc of the row's circle is the part of the window still left
                var view = await TokenJobSetup.ShowCodeViewAsync(new DrawnCodeView(), item, 640, 128);
                await AppHarness.WaitUntil(() => view.Drawn?.Item3.IsEmpty == false);
                var (frame, at, timer) = view.Drawn;
                var period = item.Token.Period;
                var left = period - at.ToUnixTimeMilliseconds() % (period * 1000) / 1000.0;
                var offBy = Math.Abs(DrawnCodeView.ArcDegrees(frame, timer) - left / period * 360);
                offBy = Math.Min(offBy, 360 - offBy);
                Assert.True(offBy < 20, $"period {period}: arc off by {offBy:0} degrees");
                await TokenJobSetup.CloseCodeViewAsync(view);
            }
        }

        // A row's code view that keeps the last frame it drew, when it drew it and where its timer circle is.
        private class DrawnCodeView : CircleProgressWithText
        {
            public DrawnCodeView() : base(true)
            {
            }

            public Tuple<SKBitmap, DateTimeOffset, SKRect> Drawn { get; private set; }

            // The degrees of the timer circle, clockwise from twelve o'clock, drawn in the countdown's blue.
            public static int ArcDegrees(SKBitmap frame, SKRect timer)
            {
                return Enumerable.Range(0, 360).Count(degree =>
                {
                    var angle = degree * Math.PI / 180;
                    var pixel = frame.GetPixel((int)(timer.MidX + timer.Width / 2 * Math.Sin(angle)), (int)(timer.MidY - timer.Height / 2 * Math.Cos(angle)));
                    return pixel.Blue > 180 && pixel.Red < 120;
                });
            }

            protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
            {
                var at = DateTimeOffset.UtcNow;
                base.OnPaintSurface(e);
                using (var image = e.Surface.Snapshot())
                {
                    Drawn = Tuple.Create(SKBitmap.FromImage(image), at, TimerDimentions);
                }
            }
        }
    }

    public class TokenManageTests
    {
        [Fact]
        public async Task ViewTokenShowsTheTokensDetails()
        {
            var app = await TokenJobSetup.StartWithTokensAsync(
                $"otpauth://totp/ACME:alice?secret={TokenJobSetup.RfcSecret}&issuer=ACME&digits=8&period=60&tksn=SN-42");
            Assert.Equal(TextProvider.GetValue("token_added"), app.Alerts.Single());
            var list = await TokenJobSetup.LoadListAsync(app);

            list.ToolbarItemCommand.Execute("view");
            await AppHarness.WaitUntil(() => app.Navigations.LastOrDefault() == typeof(ViewTokenViewModel));

            var screen = TokenJobSetup.ShowScreen(new ViewTokenViewController(IntPtr.Zero));
            var shown = TokenJobSetup.ShownValues(screen, "MainContainer");
            await AppHarness.WaitUntil(() => shown("status") != "-");

            Assert.Equal("ACME", shown("issuer"));
            Assert.Equal("alice", shown("account_name"));
            Assert.Equal("SN-42", shown("serial"));
            Assert.Equal("8", shown("otpdigits"));
            Assert.Equal("60", shown("otpinterval"));
            Assert.Equal(TextProvider.GetValue("secret_present_valid"), shown("status"));
            Assert.Equal(TextProvider.GetValue("na"), shown("last_backup_time"));
            Assert.Equal(TextProvider.GetValue("na"), shown("expiry_time"));
            Assert.Equal(TextProvider.GetValue("yes"), shown("allow_backup"));
            Assert.Equal(TextProvider.GetValue("no_restricion_min_number"), TokenJobSetup.ViewModelOf<ViewTokenViewModel>(screen).PinNumbersValidationRule);
        }

        [Fact]
        public async Task RenamedTokenKeepsItsNamesAndDeleteAsksFirst()
        {
            var app = await TokenJobSetup.StartWithTokensAsync(TokenJobSetup.TotpLink, TokenJobSetup.HotpLink);
            var list = await TokenJobSetup.LoadListAsync(app);
            var renamed = list.TokenList.Single(i => i.Token.Type == OtpType.Totp);
            var deleted = list.TokenList.Single(i => i.Token.Type == OtpType.Hotp);

            // save with no token selected: an error, not nothing
            list.SelectedItem = null;
            list.EditAccountCommand.Execute("save");
            await AppHarness.WaitUntil(() => list.ErrorMessage == TextProvider.GetValue("token_update_failed"));

            // TokenEditViewController: the fields go into the selected token, then save
            list.SelectedItem = renamed;
            list.ToolbarItemCommand.Execute("edit");
            Assert.True(list.EditVisible);
            list.SelectedItem.Token.AccountName = "alice@work";
            list.SelectedItem.Token.Issuer = "ACME Corp";
            list.SelectedItem.Token.OrganisationName = "ACME Ltd";
            list.EditAccountCommand.Execute("save");
            await AppHarness.WaitUntil(() => !list.EditVisible);

            list.SelectedItem = deleted;
            app.AnswerYes = false;
            list.ToolbarItemCommand.Execute("delete");
            Assert.Equal(TextProvider.GetValue("sure_to_delete_token"), app.Questions.Single());
            Assert.Equal(2, list.TokenList.Count);

            app.AnswerYes = true;
            list.ToolbarItemCommand.Execute("delete");
            await AppHarness.WaitUntil(() => list.TokenList.Count == 1);

            var next = await app.RestartAsync();
            var stored = (await next.Resolve<ILocalDatabaseService>().DnGetTokenList(true)).Single();
            Assert.Equal(renamed.Token.Id, stored.Id);
            Assert.Equal("alice@work", stored.AccountName);
            Assert.Equal("ACME Corp", stored.Issuer);
            Assert.Equal("ACME Ltd", stored.OrganisationName);
        }

        [Fact]
        public async Task TokenFieldsEnteredByHandAreKeptWhole()
        {
            var app = await TokenJobSetup.StartWithTokensAsync();

            // AddTokenViewController's fields: a Mobile ID seed (18 digits) with its serial, then a secret with a serial
            foreach (var (account, serial, secret) in new[] { ("Jane Doe & Co", "12345678", "120009712345678905"), ("bob", "SN#42 & 43", TokenJobSetup.RfcSecret) })
            {
                var add = app.Resolve<AddTokenViewModel>();
                add.LoadData(false);
                add.OnResume();
                add.AccountName = account;
                add.SerialNumber = serial;
                add.SecretKey = secret;
                app.Platform.TokenAdded = false;
                add.SaveTokenCommand.Execute(null);
                await AppHarness.WaitUntil(() => app.Platform.TokenAdded);
            }

            var tokens = await app.Resolve<ICacheDataService>().GetTokenList();
            Assert.Equal("12345678", tokens.Single(i => i.AccountName == "Jane Doe & Co").TkSn);
            Assert.Equal("SN#42 & 43", tokens.Single(i => i.AccountName == "bob").TkSn);
        }

        [Fact]
        public async Task TokenThatNeedsThePinIsShownOnlyAfterThePinIsEntered()
        {
            var app = await TokenJobSetup.StartWithTokensAsync(TokenJobSetup.TotpLink + "&tso=" + TokenJobSetup.Tso("pin"));

            // SettingsViewController: app lock off (switch off, save, confirm with the PIN); the token keeps needing the PIN
            var settings = await TokenJobSetup.OpenSettingsAsync(app);
            settings.CardItemClickedCommand.Execute("lock_card");
            settings.AppPinLockEnabled = false;
            settings.SaveAppLockSettingsCommand.Execute(null);
            settings.CurrentPin = TokenJobSetup.Pin;
            settings.VerifyPinForActionCommand.Execute(null);
            await AppHarness.WaitUntil(() => !app.Platform.AppLockEnabled);

            // next run: the app opens without the PIN, the token's secret stays locked
            var next = await app.RestartAsync();
            await TokenJobSetup.LoginAsync(next, null);
            var list = await TokenJobSetup.LoadListAsync(next);
            var unlockShown = false;
            list.PinUnlockViewShowCallback = () => unlockShown = true;
            var item = list.TokenList.Single();
            Assert.False(item.Token.Decrypted);

            // a click on the locked code view asks for the PIN (PinVerifyPopup / UnlockTokenViewController)
            var view = new CircleProgressWithText(true) { Frame = new CGRect(0, 0, 320, 64) };
            view.Token = item;
            view.SetNeedsDisplayInRect(view.Bounds);
            view.MouseDown(new NSEvent());
            var verify = list.PinVerifyViewModel;
            await AppHarness.WaitUntil(() => verify.VisiblePopup);
            Assert.True(unlockShown);
            Assert.True(verify.DisplayPin);

            verify.Pin = "2468";
            verify.ServerOtp = string.Empty;
            verify.VerifyCommand.Execute(null);
            await AppHarness.WaitUntil(() => !string.IsNullOrEmpty(verify.ErrorMessage));
            Assert.True(verify.VisiblePopup);
            Assert.False(item.Token.Decrypted);

            verify.Pin = TokenJobSetup.Pin;
            verify.VerifyCommand.Execute(null);
            await AppHarness.WaitUntil(() => !verify.VisiblePopup);
            var before = TokenJobSetup.CurrentTotps();
            Assert.Contains(await TokenJobSetup.CopyByClickAsync(view), before.Concat(TokenJobSetup.CurrentTotps()));
            await TokenJobSetup.CloseCodeViewAsync(view);

            // the last token that needs the PIN deleted: with the app lock off, the PIN goes with it
            list.ToolbarItemCommand.Execute("delete");
            await AppHarness.WaitUntil(() => list.TokenList.Count == 0 && !list.IsBusy);
            Assert.Null(await next.Resolve<ICacheDataService>().GetAppHashedPin());
        }
    }

    public class LockAndMenuTests
    {
        [Fact]
        public async Task MenuLockAndTheIdleTimeOfThePolicyLockTheApp()
        {
            var app = await TokenJobSetup.StartWithTokensAsync(TokenJobSetup.TotpLink + "&tso=" + TokenJobSetup.Tso("pin", appIdleSeconds: 1));
            Assert.Equal(1, app.Platform.ActivePolicy.AppIdleLockTimeSeconds);
            var encryption = app.Resolve<IEncryptionService>();
            var (menu, _) = TokenJobSetup.LoadMainMenu(app);
            var screen = TokenJobSetup.ShowScreen(new TokenListViewController(IntPtr.Zero));
            await AppHarness.WaitUntil(() => TokenJobSetup.ViewModelOf<TokenListViewModel>(screen).SelectedItem != null);

            menu.LockApp(null);
            await AppHarness.WaitUntil(() => app.Navigations.LastOrDefault() == typeof(LoginAppViewModel));
            Assert.True(string.IsNullOrEmpty(encryption.GetKey()));

            app.Navigations.Clear();
            await TokenJobSetup.LoginAsync(app, TokenJobSetup.Pin);
            Assert.False(string.IsNullOrEmpty(encryption.GetKey()));

            // the login started the idle timer of the policy the token brought: idle less than that, the app stays open;
            // idle that long, it locks
            app.Platform.LastEventTimeCallback = () => 0;
            await Task.Delay(1500);
            Assert.Equal(typeof(TokenListViewModel), app.Navigations.LastOrDefault());
            Assert.False(string.IsNullOrEmpty(encryption.GetKey()));
            app.Platform.LastEventTimeCallback = () => 1;
            await AppHarness.WaitUntil(() => app.Navigations.LastOrDefault() == typeof(LoginAppViewModel), 5000);
            Assert.True(string.IsNullOrEmpty(encryption.GetKey()));
        }

        [Fact]
        public async Task MenuCommandsReachTheScreenThatRegisteredForThem()
        {
            var app = await TokenJobSetup.StartWithTokensAsync(TokenJobSetup.TotpLink);
            app.AnswerYes = false;
            var (menu, title) = TokenJobSetup.LoadMainMenu(app);

            var listScreen = TokenJobSetup.ShowScreen(new TokenListViewController(IntPtr.Zero));
            Assert.Equal(TextProvider.GetValue("safeid"), title.StringValue);
            await AppHarness.WaitUntil(() => TokenJobSetup.ViewModelOf<TokenListViewModel>(listScreen).SelectedItem != null);
            menu.GridModeClick(null);
            await AppHarness.WaitUntil(() => TokenJobSetup.StoredUiStyle(app) == TokensUIMode.Hero);

            // the grid screen (GridTokenSegue) takes the menu over
            var gridScreen = TokenJobSetup.ShowScreen(new GridTokenListViewController(IntPtr.Zero));
            var grid = TokenJobSetup.ViewModelOf<TokenHeroListViewModel>(gridScreen);
            await AppHarness.WaitUntil(() => grid.SelectedItem != null);
            menu.ListModeClick(null);
            await AppHarness.WaitUntil(() => TokenJobSetup.StoredUiStyle(app) == TokensUIMode.List);

            menu.ViewToken(null);
            await AppHarness.WaitUntil(() => app.Navigations.LastOrDefault() == typeof(ViewTokenViewModel));
            Assert.Same(grid.SelectedItem.Token, app.Platform.LastNavigationObject);

            menu.EditToken(null);
            Assert.True(grid.EditVisible);

            menu.DeleteToken(null);
            Assert.Contains(TextProvider.GetValue("sure_to_delete_token"), app.Questions);

            menu.AddTokenClick(null);
            await AppHarness.WaitUntil(() => app.Navigations.LastOrDefault() == typeof(AddTokenViewModel));

            menu.LockApp(null);
            await AppHarness.WaitUntil(() => app.Navigations.LastOrDefault() == typeof(LoginAppViewModel));

            // the account screen takes the menu over for the backup key
            var accountScreen = new MyAccountViewController(IntPtr.Zero);
            var accountChanges = new List<string>();
            TokenJobSetup.ViewModelOf<MyAccountViewModel>(accountScreen).PropertyChanged += (s, e) => accountChanges.Add(e.PropertyName);
            menu.ViewBackupKey(null);
            await AppHarness.WaitUntil(() => accountChanges.Contains(nameof(MyAccountViewModel.SendEmailVisible)));
            menu.ResetBackupKey(null);
            Assert.Contains(TextProvider.GetValue("reset_backup_key_warning_msg"), app.Questions);

            // and the identities screen for adding an identity
            var identitiesScreen = TokenJobSetup.ShowScreen(new MyIdentitiesViewController(IntPtr.Zero));
            menu.AddIdentity(null);
            Assert.True(TokenJobSetup.ViewModelOf<UserIdentitiesViewModel>(identitiesScreen).IdentityAddDisplay);

            menu.ResetSafeIDData(null);
            Assert.Equal(typeof(MacOnlyAppResetNavVM), app.Navigations.LastOrDefault());
            menu.AboutSafeIDView(null);
            await AppHarness.WaitUntil(() => app.Navigations.LastOrDefault() == typeof(AboutSafeIdViewModel));
            menu.OpenSettings(null);
            await AppHarness.WaitUntil(() => app.Navigations.LastOrDefault() == typeof(SettingsHomeViewModel));
        }
    }

    // The app as a user has it after the first run: PIN created (RegisterViewControler), online account skipped
    // (RegisterOnlineAccountViewController), tokens added as links typed by hand (AddTokenViewController).
    internal static class TokenJobSetup
    {
        public const string Pin = "1357";

        // RFC 4226 / RFC 6238 test secret "12345678901234567890" in Base32
        public const string RfcSecret = "GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQ";
        public const string TotpLink = "otpauth://totp/ACME:alice?secret=" + RfcSecret + "&issuer=ACME&algorithm=SHA256&digits=8&period=30";
        public const string HotpLink = "otpauth://hotp/Bank:bob?secret=" + RfcSecret + "&issuer=Bank&counter=0";
        private static readonly byte[] RfcKey = Encoding.ASCII.GetBytes("12345678901234567890");

        public static async Task<AppHarness> StartWithTokensAsync(params string[] links)
        {
            var app = await AppHarness.StartAsync();

            await app.CreatePinAsync(Pin);

            var navigations = app.Navigations.Count;
            app.Resolve<RegisterOnlineAccountViewModel>().PerformActionCommand.Execute("skip_registration");
            await AppHarness.WaitUntil(() => app.Navigations.Count > navigations);

            foreach (var link in links)
            {
                var add = app.Resolve<AddTokenViewModel>();
                add.LoadData(false);
                add.OnResume();
                add.ShowManualTokenDialogCommand.Execute("show");
                add.AccountName = string.Empty;
                add.SerialNumber = string.Empty;
                add.SecretKey = string.Empty;
                add.ManualTokenValue = link;
                navigations = app.Navigations.Count;
                add.SaveTokenCommand.Execute(null);
                await AppHarness.WaitUntil(() => app.Navigations.Count > navigations);
            }
            app.Navigations.Clear();
            return app;
        }

        // The token settings object of a link ("tso"): expiry, backup, multi device, unlock mode, PIN length, PIN rules,
        // PIN life, retries, lockout, app idle seconds; RC4 with the app's TSO key as UriUtil reads it.
        public static string Tso(string unlockMode, int pinLifeDays = 0, int retries = 0, int lockoutSeconds = 0, int appIdleSeconds = 0)
        {
            var plain = $",1,1,{unlockMode},0,000000,{pinLifeDays},{retries},{lockoutSeconds},{appIdleSeconds}";
            var crypted = MobileIdUtils.RC4Crypt(MobileIdUtils.ToByteArray("YOUR_TSO_KEY_SEED"), Encoding.UTF8.GetBytes(plain));
            return Uri.EscapeDataString(Convert.ToBase64String(crypted));
        }

        // LoginViewController.ViewDidLoad.
        public static async Task<LoginAppViewModel> OpenLoginPageAsync(AppHarness app)
        {
            var login = app.Resolve<LoginAppViewModel>();
            login.FocusPinCallback = () => { };
            await login.Init();
            return login;
        }

        // Next run: LoginViewController's page (null PIN: the app has no app lock).
        public static async Task LoginAsync(AppHarness app, string pin)
        {
            var login = await OpenLoginPageAsync(app);
            if (pin != null)
            {
                Assert.True(login.ShowPin);
                login.Pin = pin;
                login.LoginCommand.Execute(null);
            }
            await AppHarness.WaitUntil(() => app.Navigations.Contains(typeof(TokenListViewModel)));
        }

        public static async Task<TokenListViewModel> LoadListAsync(AppHarness app)
        {
            var list = app.Resolve<TokenListViewModel>();
            list.LoadData(false);
            await AppHarness.WaitUntil(() => list.TokenList.Count > 0 && list.SelectedItem != null);
            return list;
        }

        // As SettingsViewController resolves and loads it.
        public static async Task<SettingsHomeViewModel> OpenSettingsAsync(AppHarness app)
        {
            var settings = BaseAppNavigation.Resolve<SettingsHomeViewModel>(new NamedParameter("settingsAction", null));
            var loaded = false;
            settings.PropertyChanged += (s, e) => loaded |= e.PropertyName == "EditPinMode";
            settings.LoadData();
            await AppHarness.WaitUntil(() => loaded && !settings.IsBusy);
            return settings;
        }

        public static TokensUIMode? StoredUiStyle(AppHarness app)
        {
            var stored = app.Resolve<ILocalDatabaseService>().GetKeyValueAsync("ui_style").Result;
            return stored?.Value == null ? null : JsonConvert.DeserializeObject<AppUiSettings>(stored.Value).TokenUIStyle;
        }

        // A token row's code view (TokenListViewTableDelegate) or the grid's hero card as AppKit shows it: framed, given its token, drawn.
        public static async Task<T> ShowCodeViewAsync<T>(T view, TokenDisplayItem item, int width = 320, int height = 64) where T : CircleProgress
        {
            await AppHarness.OnMainQueueAsync(() =>
            {
                view.Frame = new CGRect(0, 0, width, height);
                view.Token = item;
                view.SetNeedsDisplayInRect(view.Bounds);
            });
            return view;
        }

        // Mouse downs as AppKit hands them to the view, in the middle of an area it drew (CopyButtonRect, TimerDimentions);
        // CircleProgress tells one click from two with an NSTimer.
        public static async Task ClickAsync(CircleProgress view, string area, int clicks = 1)
        {
            var property = typeof(CircleProgress).GetProperty(area, BindingFlags.Instance | BindingFlags.NonPublic);
            await AppHarness.WaitUntil(() => !((SKRect)property.GetValue(view)).IsEmpty);
            var rect = (SKRect)property.GetValue(view);
            var click = new NSEvent { LocationInWindow = new CGPoint(rect.MidX, view.Frame.Height - rect.MidY) };
            await AppHarness.OnMainQueueAsync(() =>
            {
                for (var i = 0; i < clicks; i++)
                {
                    view.MouseDown(click);
                }
            });
        }

        // A click on the copy icon: what the pasteboard then holds.
        public static async Task<string> CopyByClickAsync(CircleProgress view)
        {
            NSPasteboard.GeneralPasteboard.ClearContents();
            await ClickAsync(view, "CopyButtonRect");
            string copied = null;
            await AppHarness.WaitUntil(() => (copied = NSPasteboard.GeneralPasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString)) != null);
            return copied;
        }

        // The view let go: its Token set to null stops its timers.
        public static Task CloseCodeViewAsync(CircleProgress view)
        {
            return AppHarness.OnMainQueueAsync(() => view.Token = null);
        }

        // The TOTP codes (SHA256, 8 digits, 30 s) of the test secret for this period and the next: a check may cross a boundary.
        public static string[] CurrentTotps()
        {
            var window = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
            return new[] { Hotp(RfcKey, window, 8, HashAlgorithmName.SHA256), Hotp(RfcKey, window + 1, 8, HashAlgorithmName.SHA256) };
        }

        // RFC 4226 written out (HMAC, dynamic truncation), so that the expected codes do not come from the library the app uses;
        // with counter = Unix time / period it is RFC 6238.
        public static string Hotp(byte[] key, long counter, int digits, HashAlgorithmName hash)
        {
            var message = BitConverter.GetBytes(counter);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(message);
            }
            var mac = hash == HashAlgorithmName.SHA256 ? HMACSHA256.HashData(key, message) : HMACSHA1.HashData(key, message);
            var offset = mac[mac.Length - 1] & 0x0f;
            var binary = (mac[offset] & 0x7f) << 24 | mac[offset + 1] << 16 | mac[offset + 2] << 8 | mac[offset + 3];
            return (binary % (int)Math.Pow(10, digits)).ToString().PadLeft(digits, '0');
        }

        // The AppDelegate's main menu from the storyboard, and the window (WindowController) with the text field its
        // toolbar shows the title in; the test's dialog answers stay.
        public static (AppDelegate, NSTextField) LoadMainMenu(AppHarness app)
        {
            LoadOutlets(app.AppDelegate);
            var (alert, question) = (app.Platform.ShowAlertDialogCallback, app.Platform.ShoYesNoDialogCallback);
            var window = new WindowController(IntPtr.Zero);
            (app.Platform.ShowAlertDialogCallback, app.Platform.ShoYesNoDialogCallback) = (alert, question);
            var title = new NSTextField();
            typeof(WindowController).GetProperty("LblTitle", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(window, new NSToolbarItem { View = title });
            return (app.AppDelegate, title);
        }

        // A screen as its segue shows it: the storyboard's outlets, then ViewDidLoad.
        public static T ShowScreen<T>(T controller) where T : NSViewController
        {
            LoadOutlets(controller);
            controller.ViewDidLoad();
            return controller;
        }

        // What a screen shows: the value label placed below the label with the given title, in the outlet's view.
        public static Func<string, string> ShownValues(NSViewController controller, string outlet)
        {
            var container = (NSView)controller.GetType().GetProperty(outlet, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            return title =>
            {
                var views = container.Subviews;
                var index = Array.FindIndex(views, view => (view as NSTextField)?.StringValue == TextProvider.GetValue(title));
                return ((NSTextField)views[index + 1]).StringValue;
            };
        }

        public static T ViewModelOf<T>(NSViewController controller)
        {
            return (T)controller.GetType().GetField("_viewModel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
        }

        private static void LoadOutlets(object owner)
        {
            foreach (var property in owner.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (property.GetCustomAttribute<OutletAttribute>() == null || property.GetValue(owner) != null)
                {
                    continue;
                }
                object control;
                if (property.PropertyType == typeof(NSLayoutConstraint))
                {
                    control = NSLayoutConstraint.Create(null, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 0);
                }
                else if (property.PropertyType == typeof(NSMenu))
                {
                    control = new NSMenu(property.Name);
                }
                else
                {
                    control = Activator.CreateInstance(property.PropertyType);
                }
                property.SetValue(owner, control);
            }
        }
    }
}
