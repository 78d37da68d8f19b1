using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Foundation;
using OtpNet;
using Ralmefen.SafeID.Common.Helpers;
using Ralmefen.SafeID.Common.Models;
using Ralmefen.SafeId.Base.Extensions;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using SafeIdServer;
using SQLite;
using Xunit;

namespace SafeId.Tests
{
    // Jobs 13-18: the cloud account, run against the server replacement on a free loopback port.
    public class CloudJobTests
    {
        private const string Pin = TokenJobSetup.Pin;
        private const string Email = "ada@example.com";
        private const string SecondEmail = "ada.work@example.com";
        private const string SecretA = "JBSWY3DPEHPK3PXP";
        private const string SecretB = "GEZDGNBVGY3TQOJQ";

        [Fact]
        public async Task RegisteringWithAnEmailTakesTheCodeFromTheOutboxAndRefusesAWrongCode()
        {
            using var server = SafeIdServerApp.Start();
            var app = await StartUnlockedAppAsync(server);
            var page = app.Resolve<RegisterOnlineAccountViewModel>();

            page.PerformActionCommand.Execute("show_signup");
            page.Identity = Email;
            page.ConfirmIdentity = Email;
            page.PerformActionCommand.Execute("signup");
            await AppHarness.WaitUntil(() => !page.IsBusy);
            Assert.True(page.VerifyVisible);
            Assert.Equal(TextProvider.GetValue("verification_code_sent"), page.InfoMessage);

            var code = LastSent(server, Email, OutboxMessage.VerificationCodeKind);
            page.LoginCode = code == "000000" ? "111111" : "000000";
            page.PerformActionCommand.Execute("verify");
            await AppHarness.WaitUntil(() => !page.IsBusy);
            Assert.Equal(TextProvider.GetValue("invalid_verification_code"), page.ErrorMessage);
            Assert.Null(await app.Resolve<ICacheDataService>().GetUser());

            page.LoginCode = code;
            page.PerformActionCommand.Execute("verify");
            await AppHarness.WaitUntil(() => app.Navigations.Contains(typeof(CloudBackupKeyViewModel)));

            var user = await app.Resolve<ICacheDataService>().GetUser();
            var session = await ServerSessionAsync(app, server);
            Assert.Equal(Email, user.PrimaryEmailAddress);
            Assert.Equal(session.DeviceId, user.DeviceId);
            var device = Assert.Single(server.Store.GetDevices(session));
            Assert.Equal((await app.Resolve<ILocalDatabaseService>().GetKeyValueAsync("device_id")).Value, device.DeviceUUID);
            Assert.True(device.IsPrimary);
        }

        [Fact]
        public async Task BackupKeyIsSetEmailedViewedAndReset()
        {
            using var server = SafeIdServerApp.Start();
            var app = await StartUnlockedAppAsync(server);
            await SignInAsync(app, server, Email, true);

            // the first visit makes the key; the server keeps its hash
            var keyPage = OpenBackupKeyPage(app);
            await AppHarness.WaitUntil(() => keyPage.SendEmailVisible);
            var key = keyPage.GeneratedBackupKey;
            var account = await ServerAccountAsync(app, server);
            Assert.Equal(key.GetHash(), account.BackupKeyHash);
            Assert.Equal(1, account.BackupKeyRevision);

            keyPage.SendEmailCommand.Execute(null);
            await AppHarness.WaitUntil(() => keyPage.DialogMessage != null);
            Assert.Equal(TextProvider.GetValue("email_sent_backup_key"), keyPage.DialogMessage);
            Assert.Equal(key, LastSent(server, Email, OutboxMessage.BackupKeyKind));

            // My account shows the key, and its reset leads to the key page that makes a new one
            var myAccount = app.Resolve<MyAccountViewModel>();
            myAccount.AddToolbarItemsCallback = visible => { };
            myAccount.DisplayBackupKeyCommand.Execute();
            await AppHarness.WaitUntil(() => myAccount.SendEmailVisible);
            Assert.Equal(key, myAccount.BackupKey);

            myAccount.ResetCodeCommand.Execute();
            await AppHarness.WaitUntil(() => app.Platform.LastNavigationObject is BackupKeyNavOptions);
            Assert.Equal(TextProvider.GetValue("reset_backup_key_warning_msg"), app.Questions.Last());
            var resetPage = OpenBackupKeyPage(app);
            await AppHarness.WaitUntil(() => resetPage.SendEmailVisible);
            var newKey = resetPage.GeneratedBackupKey;
            Assert.NotEqual(key, newKey);
            account = await ServerAccountAsync(app, server);
            Assert.Equal(newKey.GetHash(), account.BackupKeyHash);
            Assert.Equal(2, account.BackupKeyRevision);

            myAccount.DisplayBackupKeyCommand.Execute();
            await AppHarness.WaitUntil(() => myAccount.BackupKey == newKey);
            myAccount.SendEmailCommand.Execute();
            await AppHarness.WaitUntil(() => LastSent(server, Email, OutboxMessage.BackupKeyKind) == newKey);
        }

        [Fact]
        public async Task TokensBackedUpOnOneDeviceAreDownloadedOnAnotherDeviceOfTheAccount()
        {
            using var server = SafeIdServerApp.Start();
            var first = await StartUnlockedAppAsync(server, SecretA, SecretB);
            await SignInAsync(first, server, Email, true);
            var keyPage = OpenBackupKeyPage(first);
            await AppHarness.WaitUntil(() => keyPage.SendEmailVisible);
            var key = keyPage.GeneratedBackupKey;
            keyPage.ContinueToAppCommand.Execute(null);
            await AppHarness.WaitUntil(() => first.Navigations.Last() == typeof(TokenUploadListViewModel));

            // the rows are backed up from the bottom, each from its menu: TokenUploadItemButton names the row
            // by its Id, and TokenUploadListViewController.TokenMenuClick finds the row by that Id
            var upload = OpenTokenUploadList(first);
            await AppHarness.WaitUntil(() => upload.TokensList.Count == 2 && !upload.IsBusy);
            foreach (var row in upload.TokensList.AsEnumerable().Reverse().ToList())
            {
                Assert.True(row.UploadVisible);
                upload.TokensList.First(i => i.Id == row.Id).SelectItemCommand.Execute("upload");
                await AppHarness.WaitUntil(() => upload.TokensList.Any(i => i.Id == row.TokenModel.Id && i.InCloud));
            }

            var session = await ServerSessionAsync(first, server);
            Assert.Equal(2, server.Store.GetTokens(session, session.DeviceId).TokenList.Count);
            var at = DateTime.UtcNow;
            var codes = (await first.Resolve<ICacheDataService>().GetTokenList()).ToDictionary(i => i.Id, i => CodeAt(i, at));

            // the second device signs in to the same account and enters the same backup key
            var second = await StartUnlockedAppAsync(server);
            await SignInAsync(second, server, Email, false);
            var verifyPage = OpenBackupKeyPage(second);
            await AppHarness.WaitUntil(() => verifyPage.VerifyVisible);
            verifyPage.BackupKey = key;
            verifyPage.VerifyCodeCommand.Execute(null);
            await AppHarness.WaitUntil(() => second.Navigations.Last() == typeof(TokenUploadListViewModel));

            var download = OpenTokenUploadList(second);
            await AppHarness.WaitUntil(() => download.TokensList.Count(i => i.InLocal) == 2);
            Assert.Contains(string.Format(TextProvider.GetValue("new_tokens_to_download_message"), 2), second.Questions);
            var downloaded = await second.Resolve<ICacheDataService>().GetTokenList();
            Assert.Equal(codes, downloaded.ToDictionary(i => i.Id, i => CodeAt(i, at)));
        }

        [Fact]
        public async Task TokenThatNeedsThePinDeletedFromTheCloudListTakesThePinWithItWhenTheAppLockIsOff()
        {
            using var server = SafeIdServerApp.Start();
            var app = await StartUnlockedAppAsync(server);
            await SignInAsync(app, server, Email, true);
            var keyPage = OpenBackupKeyPage(app);
            await AppHarness.WaitUntil(() => keyPage.SendEmailVisible);

            // a token that needs the PIN (AddTokenViewController), then the app lock off (SettingsViewController)
            await AddTokenAsync(app, SecretA, TokenJobSetup.TotpLink + "&tso=" + TokenJobSetup.Tso("pin"));

            var settings = await TokenJobSetup.OpenSettingsAsync(app);
            settings.CardItemClickedCommand.Execute("lock_card");
            settings.AppPinLockEnabled = false;
            settings.SaveAppLockSettingsCommand.Execute(null);
            settings.CurrentPin = Pin;
            settings.VerifyPinForActionCommand.Execute(null);
            await AppHarness.WaitUntil(() => !app.Platform.AppLockEnabled);

            // the token's row in TokenUploadListViewController, deleted from its menu
            var upload = OpenTokenUploadList(app);
            await AppHarness.WaitUntil(() => upload.TokensList.Count == 1 && !upload.IsBusy);
            upload.TokensList[0].SelectItemCommand.Execute("delete");
            await AppHarness.WaitUntil(() => upload.TokensList.Count == 0 && !upload.IsBusy);
            Assert.Null(await app.Resolve<ICacheDataService>().GetAppHashedPin());
        }

        [Fact]
        public async Task DevicesOfTheAccountAreListedMadePrimaryAndDeleted()
        {
            using var server = SafeIdServerApp.Start();
            var first = await StartUnlockedAppAsync(server);
            await SignInAsync(first, server, Email, true);
            var second = await StartUnlockedAppAsync(server);
            await SignInAsync(second, server, Email, false);

            var devices = second.Resolve<UserDevicesListViewModel>();
            devices.AddToolbarItemsCallback = visible => { };
            devices.LoadData();
            await AppHarness.WaitUntil(() => devices.UserDevicesList.Count == 2);
            var current = devices.UserDevicesList.Single(i => i.IsCurrentDevice);
            var other = devices.UserDevicesList.Single(i => !i.IsCurrentDevice);
            Assert.True(other.Device.IsPrimary);
            Assert.False(current.IsDeletable);

            current.SelectItemCommand.Execute("make_primary");
            await AppHarness.WaitUntil(() => current.Device.IsPrimary);
            Assert.True(other.IsDeletable);

            // the list opened again comes from its cache and shows the new primary
            var reopened = second.Resolve<UserDevicesListViewModel>();
            reopened.AddToolbarItemsCallback = visible => { };
            reopened.LoadData();
            await AppHarness.WaitUntil(() => reopened.UserDevicesList.Count == 2);
            Assert.True(reopened.UserDevicesList.Single(i => i.IsCurrentDevice).Device.IsPrimary);
            Assert.Equal(current.Id, (await second.Resolve<ICacheDataService>().GetUser()).PrimaryDeviceId);

            other.SelectItemCommand.Execute("delete");
            await AppHarness.WaitUntil(() => devices.UserDevicesList.Count == 1);
            Assert.Equal(TextProvider.GetValue("device_delete_msg"), second.Questions.Last());
            var session = await ServerSessionAsync(second, server);
            var left = Assert.Single(server.Store.GetDevices(session));
            Assert.Equal(current.Id, left.Id);
            Assert.Equal(current.Id, server.Store.GetPrimaryDevice(session).Data);
        }

        [Fact]
        public async Task IdentitiesAreAddedVerifiedMadePrimaryAndDeletedButNotThePrimary()
        {
            var server = SafeIdServerApp.Start();
            var app = await StartUnlockedAppAsync(server);
            await SignInAsync(app, server, Email, true);

            var identities = app.Resolve<UserIdentitiesViewModel>();
            identities.AddToolbarItemsCallback = visible => { };
            identities.LoadData();
            await AppHarness.WaitUntil(() => identities.IdentitiesList.Count == 1 && !identities.IsBusy);

            identities.ShowAddIdentityCommand.Execute(null);
            identities.Identity = SecondEmail;
            identities.ConfirmIdentity = SecondEmail;
            // with the database held elsewhere there is no device id, and nothing is sent
            using (HoldDatabase(app))
            {
                identities.SubmitIdentityCommand.Execute(null);
                await AppHarness.WaitUntil(() => !string.IsNullOrEmpty(identities.ErrorMessage) && !identities.IsBusy);
            }
            Assert.Equal(string.Format(TextProvider.GetValue("sign_in_failed"), "Get device id failed"), identities.ErrorMessage);
            Assert.Single(server.Store.GetIdentities(await ServerSessionAsync(app, server)));

            identities.SubmitIdentityCommand.Execute(null);
            await AppHarness.WaitUntil(() => identities.IdentitiesList.Count == 2);
            Assert.True(identities.IdentitiesList.Single(i => i.Identity == SecondEmail).NeedVerify);
            // the code is bound to the device id the app keeps
            Assert.Equal((await app.Resolve<ILocalDatabaseService>().GetKeyValueAsync("device_id")).Value,
                server.Store.GetIdentities(await ServerSessionAsync(app, server)).Single(i => i.Identity == SecondEmail).VerifyRequestDeviceUUID);

            identities.LoginCode = LastSent(server, SecondEmail, OutboxMessage.VerificationCodeKind);
            identities.SubmitLoginCodeCommand.Execute(null);
            await AppHarness.WaitUntil(() => !identities.IdentitiesList.Single(i => i.Identity == SecondEmail).NeedVerify);

            identities.IdentitiesList.Single(i => i.Identity == SecondEmail).SelectItemCommand.Execute("make_primary");
            await AppHarness.WaitUntil(() => !identities.IdentitiesList.Single(i => i.Identity == SecondEmail).IsNotPrimary);
            Assert.Equal(SecondEmail, (await app.Resolve<ICacheDataService>().GetUser()).PrimaryEmailAddress);

            identities.IdentitiesList.Single(i => i.Identity == SecondEmail).SelectItemCommand.Execute("delete");
            await AppHarness.WaitUntil(() => app.Alerts.Contains(TextProvider.GetValue("cannot_delete_primary_identity")));

            identities.IdentitiesList.Single(i => i.Identity == Email).SelectItemCommand.Execute("delete");
            await AppHarness.WaitUntil(() => identities.IdentitiesList.Count == 1);
            var left = Assert.Single(server.Store.GetIdentities(await ServerSessionAsync(app, server)));
            Assert.Equal(SecondEmail, left.Identity);
            Assert.True(left.IsPrimary);

            // offline, a refresh keeps the list it has
            server.Dispose();
            await ((IAsyncCommand)identities.LoadFromRemoteCommand).ExecuteAsync();
            Assert.Equal(SecondEmail, Assert.Single(identities.IdentitiesList).Identity);
        }

        [Fact]
        public async Task PushMessagesAddAndDeleteTokensAndForgetTheRemovedDevice()
        {
            using var server = SafeIdServerApp.Start();
            var first = await StartUnlockedAppAsync(server);
            await SignInAsync(first, server, Email, true);
            var keyPage = OpenBackupKeyPage(first);
            await AppHarness.WaitUntil(() => keyPage.SendEmailVisible);
            var key = keyPage.GeneratedBackupKey;
            await AddTokenAsync(first, SecretA, "otpauth://totp/ada?secret=" + SecretA + "&appurl=https://example.com/login");    // with the backup key set, the token goes to the cloud at once
            var token = Assert.Single(await first.Resolve<ICacheDataService>().GetTokenList());

            var second = await StartUnlockedAppAsync(server);
            await SignInAsync(second, server, Email, false);
            var verifyPage = OpenBackupKeyPage(second);
            await AppHarness.WaitUntil(() => verifyPage.VerifyVisible);
            verifyPage.BackupKey = key;
            verifyPage.VerifyCodeCommand.Execute(null);
            await AppHarness.WaitUntil(() => second.Navigations.Last() == typeof(TokenUploadListViewModel));
            var actions = new List<string>();
            second.Platform.NoticationActionCallback = (action, force) => actions.Add(action);
            var cache = second.Resolve<ICacheDataService>();

            Push(second, "token_add", token.Id.ToString());
            await AppHarness.WaitUntil(() => actions.Contains(SafeIDConstants.TokenAdd));
            var added = Assert.Single(await cache.GetTokenList(), i => i.Id == token.Id);
            Assert.Equal((SecretA, "https://example.com/login"), (added.Secret, added.Appurl));

            Push(second, "token_delete", token.Id.ToString());
            await AppHarness.WaitUntil(() => actions.Contains(SafeIDConstants.TokenDelete));
            Assert.DoesNotContain(await cache.GetTokenList(true), i => i.Id == token.Id);

            Push(second, "device_delete", null);
            await AppHarness.WaitUntil(() => actions.Contains(SafeIDConstants.DeviceDelete));
            Assert.Null(await cache.GetUser());
            Assert.Null(await cache.GetRemoteTokensList());
            Assert.Null(await second.Resolve<ILocalDatabaseService>().GetKeyValueAsync("ACC_TOKEN_TEMP"));

            // the account page's sync, without the account, ends its busy state
            var myAccount = second.Resolve<MyAccountViewModel>();
            await ((IAsyncCommand)myAccount.LoadFromRemoteCommand).ExecuteAsync();
            Assert.False(myAccount.IsBusy);
        }

        [Fact]
        public async Task IssuerLogoIsLookedUpUnderTheWholeIssuerName()
        {
            using var server = SafeIdServerApp.Start();
            var app = await StartUnlockedAppAsync(server);
            await AddTokenAsync(app, SecretA, "otpauth://totp/ada?secret=" + SecretA + "&issuer=GitHub%20%26%20Co");
            await AddTokenAsync(app, SecretB, "otpauth://totp/bob?secret=" + SecretB + "&issuer=GitHub");

            var tokens = await app.Resolve<ICacheDataService>().GetTokenList();
            Assert.Null(tokens.Single(i => i.Issuer == "GitHub & Co").Appicon);
            Assert.Equal("github_icon", tokens.Single(i => i.Issuer == "GitHub").Appicon);
        }

        [Fact]
        public async Task SigningInWithAnUnknownEmailAndRegisteringATakenOneAreRefused()
        {
            using var server = SafeIdServerApp.Start();
            var app = await StartUnlockedAppAsync(server);
            var page = app.Resolve<RegisterOnlineAccountViewModel>();

            page.PerformActionCommand.Execute("show_signin");
            page.Identity = Email;
            using (HoldDatabase(app))
            {
                page.PerformActionCommand.Execute("signin");
                await AppHarness.WaitUntil(() => !page.IsBusy);
            }
            Assert.Equal(string.Format(TextProvider.GetValue("sign_in_failed"), "Get device id failed"), page.ErrorMessage);

            page.PerformActionCommand.Execute("signin");
            await AppHarness.WaitUntil(() => !page.IsBusy);
            Assert.Equal(TextProvider.GetValue("identity_not_found_for_signin"), page.ErrorMessage);

            await SignInAsync(app, server, Email, true);
            page = app.Resolve<RegisterOnlineAccountViewModel>();
            page.PerformActionCommand.Execute("show_signup");
            page.Identity = Email;
            page.ConfirmIdentity = Email;
            page.PerformActionCommand.Execute("signup");
            await AppHarness.WaitUntil(() => !page.IsBusy);
            Assert.Equal(TextProvider.GetValue("identity_already_exists"), page.ErrorMessage);
        }

        [Fact]
        public async Task AnAccessTokenTheServerDoesNotKnowClearsTheAccountFromTheDevice()
        {
            var server = SafeIdServerApp.Start();
            var app = await StartUnlockedAppAsync(server);
            await SignInAsync(app, server, Email, true);

            // the server comes back on the same address without the session
            var url = server.Url;
            server.Dispose();
            using var restarted = SafeIdServerApp.Start(url);

            var devices = app.Resolve<UserDevicesListViewModel>();
            devices.AddToolbarItemsCallback = visible => { };
            devices.LoadData();
            await AppHarness.WaitUntil(() => app.Alerts.Contains(TextProvider.GetValue("device_not_recognize")));
            await AppHarness.WaitUntil(() => !devices.IsBusy);
            Assert.Null(await app.Resolve<ICacheDataService>().GetUser());
            Assert.Null(await app.Resolve<ILocalDatabaseService>().GetKeyValueAsync("ACC_TOKEN_TEMP"));
        }

        // The app after its first run: the PIN made as RegisterViewControler drives it, then the tokens added by hand.
        private static async Task<AppHarness> StartUnlockedAppAsync(SafeIdServerApp server, params string[] secrets)
        {
            var app = await AppHarness.StartAsync(server.ApiUrl);
            await app.CreatePinAsync(Pin);

            foreach (var secret in secrets)
            {
                await AddTokenAsync(app, secret);
            }

            return app;
        }

        // As AddTokenViewController: LoadData and OnResume, then the manual entry (or a link) saved; the page then goes back.
        private static async Task AddTokenAsync(AppHarness app, string secret, string link = null)
        {
            var count = app.Navigations.Count;
            var addToken = app.Resolve<AddTokenViewModel>();
            addToken.LoadData(false);
            addToken.OnResume();
            addToken.ShowManualTokenDialogCommand.Execute("show");
            addToken.AccountName = secret.ToLowerInvariant() + "@example.com";
            addToken.SecretKey = secret;
            addToken.ManualTokenValue = link;
            addToken.SaveTokenCommand.Execute(null);
            await AppHarness.WaitUntil(() => app.Navigations.Count > count);
        }

        // As RegisterOnlineAccountViewController: sign up or sign in, then the code from the outbox.
        private static async Task SignInAsync(AppHarness app, SafeIdServerApp server, string email, bool signUp)
        {
            var page = app.Resolve<RegisterOnlineAccountViewModel>();
            page.PerformActionCommand.Execute(signUp ? "show_signup" : "show_signin");
            page.Identity = email;
            if (signUp)
            {
                page.ConfirmIdentity = email;
            }

            page.PerformActionCommand.Execute(signUp ? "signup" : "signin");
            await AppHarness.WaitUntil(() => page.VerifyVisible);
            page.LoginCode = LastSent(server, email, OutboxMessage.VerificationCodeKind);
            page.PerformActionCommand.Execute("verify");
            await AppHarness.WaitUntil(() => app.Navigations.LastOrDefault() == typeof(CloudBackupKeyViewModel));
        }

        // As CloudBackupKeyViewController: the options of the navigation, then LoadData.
        private static CloudBackupKeyViewModel OpenBackupKeyPage(AppHarness app)
        {
            var page = BaseAppNavigation.Resolve<CloudBackupKeyViewModel>(new NamedParameter("options", app.Platform.LastNavigationObject));
            page.LoadData(false);
            return page;
        }

        // As TokenUploadListViewController: its callbacks, then OnResume.
        private static TokenUploadListViewModel OpenTokenUploadList(AppHarness app)
        {
            var page = app.Resolve<TokenUploadListViewModel>();
            page.AddToolbarItemsCallback = visible => { };
            page.PinUnlockViewShowCallback = () => { };
            page.OnResume(false);
            return page;
        }

        // Another connection holds the app's database, as another program writing to it would: the app can neither read nor write it.
        private static SQLiteConnection HoldDatabase(AppHarness app)
        {
            var connection = new SQLiteConnection(app.Resolve<ILocalDatabaseService>().LocalDbPath());
            connection.Execute("begin exclusive");
            return connection;
        }

        private static void Push(AppHarness app, string action, string tokenId)
        {
            var keys = new List<NSObject> { new NSString("action_message") };
            var values = new List<NSObject> { new NSString(action) };
            if (tokenId != null)
            {
                keys.Add(new NSString("token_id"));
                values.Add(new NSString(tokenId));
            }

            app.AppDelegate.ReceivedRemoteNotification(null, NSDictionary.FromObjectsAndKeys(values.ToArray(), keys.ToArray()));
        }

        private static string LastSent(SafeIdServerApp server, string to, string kind)
        {
            return server.Store.GetOutbox(to).Last(i => i.Kind == kind).Value;
        }

        private static async Task<Session> ServerSessionAsync(AppHarness app, SafeIdServerApp server)
        {
            return server.Store.Authenticate("Bearer " + await app.Resolve<ICacheDataService>().GetAccessToken());
        }

        private static async Task<Account> ServerAccountAsync(AppHarness app, SafeIdServerApp server)
        {
            var session = await ServerSessionAsync(app, server);
            return server.Store.GetAccount(session, session.AccountId).Data;
        }

        private static string CodeAt(TokenModel token, DateTime time)
        {
            return new Totp(Base32Encoding.ToBytes(token.Secret), token.Period, (OtpHashMode)token.Algorithm, token.Digits).ComputeTotp(time);
        }
    }
}
