using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Xunit;

namespace SafeId.Tests
{
    public class SettingsPinTests
    {
        [Fact]
        public async Task ChangedPinOpensTheAppWithItsTokensAndTheOldPinNoLonger()
        {
            var app = await TokenJobSetup.StartWithTokensAsync(TokenJobSetup.TotpLink);

            // SettingsViewController: PIN card, then the submit of current, new and confirmed PIN
            var settings = await TokenJobSetup.OpenSettingsAsync(app);
            settings.CardItemClickedCommand.Execute("pin_card");
            Assert.True(settings.ChangePinCardVisible);
            Assert.True(settings.EditPinMode);
            settings.CurrentPin = "2468";
            settings.Pin.Value = "2580";
            settings.ConfirmPin.Value = "2580";
            ((ICommand)settings.SavePinChangesCommand).Execute(null);
            await AppHarness.WaitUntil(() => settings.ErrorMessage == TextProvider.GetValue("invalid_pin"));

            settings.CurrentPin = TokenJobSetup.Pin;
            ((ICommand)settings.SavePinChangesCommand).Execute(null);
            await AppHarness.WaitUntil(() => !settings.ChangePinCardVisible);

            var next = await app.RestartAsync();
            var login = await TokenJobSetup.OpenLoginPageAsync(next);
            login.Pin = TokenJobSetup.Pin;
            login.LoginCommand.Execute(null);
            await AppHarness.WaitUntil(() => !string.IsNullOrEmpty(login.ErrorMessage));
            Assert.Empty(next.Navigations);

            login.Pin = "2580";
            login.LoginCommand.Execute(null);
            await AppHarness.WaitUntil(() => next.Navigations.Contains(typeof(TokenListViewModel)));
            var list = await TokenJobSetup.LoadListAsync(next);
            Assert.Equal(TokenJobSetup.RfcSecret, list.TokenList.Single().Token.Secret);
        }

        [Fact]
        public async Task PinLockTurnedOffOpensWithoutPinAndTurnedOnAsksForTheNewPin()
        {
            var app = await TokenJobSetup.StartWithTokensAsync(TokenJobSetup.TotpLink);

            // lock card: switch off, save, confirm with the PIN
            var settings = await TokenJobSetup.OpenSettingsAsync(app);
            settings.CardItemClickedCommand.Execute("lock_card");
            Assert.True(settings.AppLockCardVisible);
            settings.AppPinLockEnabled = false;
            settings.SaveAppLockSettingsCommand.Execute(null);
            Assert.True(settings.PinVerifyCardVisible);
            settings.CurrentPin = TokenJobSetup.Pin;
            settings.VerifyPinForActionCommand.Execute(null);
            await AppHarness.WaitUntil(() => !app.Platform.AppLockEnabled && !settings.AppLockCardVisible);

            var next = await app.RestartAsync();
            await TokenJobSetup.LoginAsync(next, null);
            Assert.False(next.Platform.AppLockEnabled);
            var list = await TokenJobSetup.LoadListAsync(next);
            Assert.Equal(TokenJobSetup.RfcSecret, list.TokenList.Single().Token.Secret);

            // no PIN any more: the PIN card creates one, and with it the app lock
            settings = await TokenJobSetup.OpenSettingsAsync(next);
            settings.CardItemClickedCommand.Execute("pin_card");
            Assert.False(settings.EditPinMode);
            settings.Pin.Value = "2580";
            settings.ConfirmPin.Value = "2580";
            ((ICommand)settings.SavePinChangesCommand).Execute(null);
            await AppHarness.WaitUntil(() => next.Platform.AppLockEnabled && !settings.ChangePinCardVisible);

            var third = await next.RestartAsync();
            await TokenJobSetup.LoginAsync(third, "2580");
            Assert.Equal(TokenJobSetup.RfcSecret, (await TokenJobSetup.LoadListAsync(third)).TokenList.Single().Token.Secret);
        }
    }

    public class SettingsPageTests
    {
        [Fact]
        public async Task AppPolicyPageShowsThePolicyATokenBrought()
        {
            var app = await TokenJobSetup.StartWithTokensAsync(
                TokenJobSetup.TotpLink + "&tso=" + TokenJobSetup.Tso("pin", pinLifeDays: 90, retries: 3, lockoutSeconds: 60, appIdleSeconds: 300));

            // the next run reads the policy back from the app's data; AppPolicyViewController shows what it is told of
            var next = await app.RestartAsync();
            var policy = next.Resolve<AppPolicyViewModel>();
            var changed = new List<string>();
            policy.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            policy.LoadData();
            await AppHarness.WaitUntil(() => changed.Contains(nameof(policy.PinPairsValidationRule)));
            Assert.Contains(nameof(policy.AppIdleTimetoLock), changed);

            var seconds = TextProvider.GetValue("seconds_sim");
            Assert.Equal("3", policy.AppPolicyPinRetry);
            Assert.Equal("60 " + seconds, policy.AppPolicyPinLock);
            Assert.Equal("90 " + TextProvider.GetValue("days"), policy.AppPolicyPinLife);
            Assert.Equal("300 " + seconds, policy.AppIdleTimetoLock);
            Assert.Equal(TextProvider.GetValue("no_restricion_min_length"), policy.PinLengthValidationRule);
        }

        [Fact]
        public async Task ClockPageShowsTheTimeKeepsItCurrentAndFindsItInSyncWithTheServer()
        {
            using var server = SafeIdServer.SafeIdServerApp.Start();
            var app = await AppHarness.StartAsync(server.ApiUrl);

            // ClockSettingsViewController: LoadTimeData when shown, StopTimer when gone
            var clock = app.Resolve<ClockSettingsViewModel>();
            clock.LoadTimeData();
            var utc = DateTime.ParseExact(clock.CurrentUTCTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange((DateTime.UtcNow - utc).TotalSeconds, -1, 5);
            Assert.Equal(TimeZoneInfo.Local.DisplayName, clock.TimeZone);
            Assert.Matches(@"^[+-]\d\d:\d\d$", clock.OffSet);
            Assert.Contains(clock.DaylightSaveSupport, new[] { TextProvider.GetValue("yes"), TextProvider.GetValue("no") });

            var shown = clock.CurrentLocalTime;
            await AppHarness.WaitUntil(() => clock.CurrentLocalTime != shown, 3000);
            clock.StopTimer();
            shown = clock.CurrentLocalTime;
            await Task.Delay(1200);
            Assert.Equal(shown, clock.CurrentLocalTime);

            clock.VerifyTimeCommand.Execute(null);
            await AppHarness.WaitUntil(() => app.Alerts.Count > 0);
            var inSync = TextProvider.GetValue("time_in_sync");
            Assert.Contains(app.Alerts.Single(), Enumerable.Range(0, 3).Select(seconds => string.Format(inSync, seconds)));
        }

        [Fact]
        public async Task HelpAndAboutPagesShowTheShippedTexts()
        {
            var app = await AppHarness.StartAsync();

            var help = app.Resolve<HelpSafeIdViewModel>();
            help.LoadData();
            await AppHarness.WaitUntil(() => help.TutorialItems != null);
            Assert.Equal("Add a token", help.TutorialItems[0].Title);

            // HelpListTableDelegate's click, then HelpDetailViewController resolves the detail page with the chosen item
            help.ItemSelected(help.TutorialItems[1]);
            await AppHarness.WaitUntil(() => app.Navigations.LastOrDefault() == typeof(HelpDetailViewModel));
            var detail = BaseAppNavigation.Resolve<HelpDetailViewModel>(new NamedParameter("tutorialItem", app.Platform.LastNavigationObject));
            Assert.Equal("Use your codes", detail.TutorialItem.Title);
            Assert.StartsWith("Each token shows its current code", detail.TutorialItem.Description);

            var about = app.Resolve<AboutSafeIdViewModel>();
            about.LoadData();
            await AppHarness.WaitUntil(() => !string.IsNullOrEmpty(about.AboutText));
            Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Content", "about_safeid.en.txt")), about.AboutText);
            Assert.False(string.IsNullOrEmpty(about.AppVersionString));
        }

        [Fact]
        public async Task ResetRemovesAllDataAndTheNextStartAsksForANewPin()
        {
            var app = await TokenJobSetup.StartWithTokensAsync(TokenJobSetup.TotpLink);

            // AppResetViewController: accept box ticked, then reset
            var reset = app.Resolve<AppResetViewModel>();
            reset.OnLoadView();
            Assert.False(reset.ResetButtonEnabled);
            reset.SetAcceptCheck(true);
            Assert.True(reset.ResetButtonEnabled);
            reset.ResetAppCommand.Execute(null);
            await AppHarness.WaitUntil(() => app.Navigations.LastOrDefault() == typeof(LoginAppViewModel));
            Assert.Equal(TextProvider.GetValue("reset_pin_success_msg"), reset.ErrorMessage);

            var next = await app.RestartAsync();
            Assert.Empty(await next.Resolve<ILocalDatabaseService>().DnGetTokenList(true));
            Assert.Null(await next.Resolve<ICacheDataService>().GetAppHashedPin());
            var login = await TokenJobSetup.OpenLoginPageAsync(next);
            Assert.Equal(typeof(RegisterAppViewModel), next.Navigations.Single());
        }
    }
}
