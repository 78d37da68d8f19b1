using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Newtonsoft.Json;
using Ralmefen.SafeId.Authenticator.Mc;
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Validation;
using Ralmefen.SafeId.Base.ViewModels;
using SkiaSharp;
using Xunit;
using ZXing;
using ZXing.Common;

namespace SafeId.Tests
{
    // Jobs 2-6: PIN setup, unlock and lockout, adding tokens by hand, by link and by QR image,
    // each driven as its Mac screen drives the view model.
    public class DeviceJobTests
    {
        private const string Pin = TokenJobSetup.Pin;

        [Fact]
        public async Task FirstRunLeadsToPinSetupAndStoresThePinHashAndWrappedKeys()
        {
            var app = await AppHarness.StartAsync();

            // LoginViewController.ViewDidLoad: nothing set up yet, so on to the register page
            await TokenJobSetup.OpenLoginPageAsync(app);
            await AppHarness.WaitUntil(() => app.Navigations.Contains(typeof(RegisterAppViewModel)));

            await app.CreatePinAsync(Pin);

            var db = app.Resolve<ILocalDatabaseService>();
            var keys = app.Resolve<IEncryptionService>();
            Assert.Equal(StringCipher.GetHash(Pin), (await db.GetKeyValueAsync("app_login_encrypted_pin_key")).Value);
            Assert.Equal("LOGIN_PIN", (await db.GetKeyValueAsync("app_login_type_key")).Value);
            Assert.False(string.IsNullOrEmpty(keys.GetKey()));
            Assert.False(string.IsNullOrEmpty(keys.GetKey2()));
            // the backup copies of both keys open with the PIN, and the check values with the keys
            Assert.Equal(keys.GetKey(), StringCipher.Decrypt((await db.GetKeyValueAsync("app_bk_key_1")).Value, Pin, 256, 16));
            Assert.Equal(keys.GetKey2(), StringCipher.Decrypt((await db.GetKeyValueAsync("app_bk_key_2")).Value, Pin, 256, 16));
            Assert.Equal("SAFEIDCLIENT", StringCipher.Decrypt((await db.GetKeyValueAsync("app_login_encryptcheck_key1")).Value, keys.GetKey(), 256, 16));
            Assert.Equal("SAFEIDCLIENT", StringCipher.Decrypt((await db.GetKeyValueAsync("app_login_encryptcheck_key2")).Value, keys.GetKey2(), 256, 16));
            Assert.True(app.Platform.AppLockEnabled);
        }

        [Fact]
        public async Task TooShortOrUnconfirmedPinIsRefusedAndNothingIsStored()
        {
            var app = await AppHarness.StartAsync();
            var register = app.Resolve<RegisterAppViewModel>();
            register.FocusPinCallback = () => { };
            register.Init();
            register.ControlCreatePinCommand.Execute("show");

            register.Pin.Value = "135";
            register.ConfirmPin.Value = "135";
            register.CreatePinCommand.Execute(null);
            await AppHarness.WaitUntil(() => !register.IsBusy);
            Assert.Equal("The PIN must have at least 4 characters", register.ErrorMessage);

            register.Pin.Value = Pin;
            register.ConfirmPin.Value = "1358";
            register.CreatePinCommand.Execute(null);
            await AppHarness.WaitUntil(() => !register.IsBusy);
            Assert.Equal("The PINs do not match.", register.ErrorMessage);

            Assert.Null(await app.Resolve<ILocalDatabaseService>().GetKeyValueAsync("app_login_type_key"));
            Assert.DoesNotContain(typeof(TokenListViewModel), app.Navigations);
        }

        [Fact]
        public async Task PinSetInOneRunUnlocksTheAppInTheNextAndAWrongPinIsRefused()
        {
            var first = await AppHarness.StartAsync();
            await first.CreatePinAsync(Pin);
            var firstKeys = first.Resolve<IEncryptionService>();
            var (key1, key2) = (firstKeys.GetKey(), firstKeys.GetKey2());

            var app = await first.RestartAsync();
            var login = await TokenJobSetup.OpenLoginPageAsync(app);
            var keys = app.Resolve<IEncryptionService>();
            Assert.True(login.ShowPin);
            Assert.True(string.IsNullOrEmpty(keys.GetKey()));

            Assert.Equal("Wrong PIN.", await LoginFailsAsync(login, "2468"));
            Assert.True(string.IsNullOrEmpty(keys.GetKey()));

            await UnlockAsync(app, login);
            Assert.Equal(key1, keys.GetKey());
            Assert.Equal(key2, keys.GetKey2());
        }

        [Fact]
        public async Task WrongPinsLockTheAppForThePolicysLockoutTime()
        {
            var first = await AppHarness.StartAsync();
            await first.CreatePinAsync(Pin);
            await first.Resolve<ILocalDatabaseService>().AddKeyValuePair("app_active_policy_key",
                JsonConvert.SerializeObject(new Policy { PinLength = 4, MaxPinRetries = 3, PinLockoutTimeSeconds = 3 }));

            var app = await first.RestartAsync();
            var login = await TokenJobSetup.OpenLoginPageAsync(app);

            Assert.Equal("Wrong PIN. 2 tries left.", await LoginFailsAsync(login, "2468"));
            Assert.Equal("Wrong PIN. 1 tries left.", await LoginFailsAsync(login, "2468"));
            Assert.Equal("Too many wrong PINs. Try again in 3 seconds.", await LoginFailsAsync(login, "2468"));
            // while locked, also in the next run, even the right PIN is refused
            app = await app.RestartAsync();
            login = await TokenJobSetup.OpenLoginPageAsync(app);
            Assert.StartsWith("Too many wrong PINs.", await LoginFailsAsync(login, Pin));
            Assert.True(string.IsNullOrEmpty(app.Resolve<IEncryptionService>().GetKey()));

            await Task.Delay(3100);
            await UnlockAsync(app, login);
            Assert.Null(await app.Resolve<ILocalDatabaseService>().GetKeyValueAsync(DbConstants.LoginTriesKey));
        }

        [Fact]
        public async Task TokensAddedByHandAreStoredEncryptedAndReadBackInTheNextRun()
        {
            var first = await AppHarness.StartAsync();
            await first.CreatePinAsync(Pin);

            // account and secret fields
            var add = await OpenAddTokenPageAsync(first);
            await SaveByHandAsync(first, add, "carol+work@example.com", "JBSWY3DPEHPK3PXP", string.Empty);
            // the full-URL field, given without its otpauth:// prefix
            add = await OpenAddTokenPageAsync(first);
            await SaveByHandAsync(first, add, string.Empty, string.Empty,
                "hotp/ACME:jane?secret=GEZDGNBVGY3TQOJQ&issuer=ACME&digits=8&algorithm=SHA256&counter=5");

            var app = await first.RestartAsync();
            await TokenJobSetup.LoginAsync(app, Pin);
            var tokens = await app.Resolve<ICacheDataService>().GetTokenList();

            Assert.Equal(2, tokens.Count);
            var totp = tokens.Single(i => i.Type == OtpType.Totp);
            Assert.Equal(("carol+work@example.com", "JBSWY3DPEHPK3PXP", 6, 30, OtpHash.Sha1),
                (totp.AccountName, totp.Secret, totp.Digits, totp.Period, totp.Algorithm));
            var hotp = tokens.Single(i => i.Type == OtpType.Hotp);
            Assert.Equal(("ACME", "jane", "GEZDGNBVGY3TQOJQ", 8, OtpHash.Sha256, 5L),
                (hotp.Issuer, hotp.AccountName, hotp.Secret, hotp.Digits, hotp.Algorithm, hotp.Counter));

            var stored = await app.Resolve<ILocalDatabaseService>().DnGetTokenList();
            Assert.DoesNotContain(stored, i => i.Secret == "JBSWY3DPEHPK3PXP" || i.Secret == "GEZDGNBVGY3TQOJQ");
        }

        [Fact]
        public async Task LinksDeliveredByMacOSAddTokensWhetherTheAppIsOpenOrLocked()
        {
            var first = await AppHarness.StartAsync();
            await first.CreatePinAsync(Pin);

            // app open: the token list screen (TokenListViewController) takes the link to the add page
            var list = first.Resolve<TokenListViewModel>();
            first.Platform.OpenDeeplinkCallback = () => list.LoadData(false);
            OpenUrl(first, "otpauth://totp/ACME%20Co:john@example.com?secret=JBSWY3DPEHPK3PXP&issuer=ACME%20Co&digits=8&period=60&algorithm=SHA512");
            await AddFromLinkAsync(first);

            // app locked (next run): the link waits behind the login page.
            // Mobile ID seed: version 1, check digit of the serial 12345678, bit mask 00097
            // (time based, 8 digits), seed digits 1234567890, check digit of the 17 digits before.
            var app = await first.RestartAsync();
            OpenUrl(app, "mobileid://www.vendor.example/mobileid/install?sn=12345678&seed=120009712345678905&accountname=jane");
            Assert.Contains(typeof(LoginAppViewModel), app.Navigations);
            await TokenJobSetup.LoginAsync(app, Pin);
            app.Resolve<TokenListViewModel>().LoadData(false);
            await AddFromLinkAsync(app);

            var tokens = await app.Resolve<ICacheDataService>().GetTokenList();
            var otpauth = tokens.Single(i => i.Issuer == "ACME Co");
            Assert.Equal(("john@example.com", "JBSWY3DPEHPK3PXP", OtpType.Totp, 8, 60, OtpHash.Sha512),
                (otpauth.AccountName, otpauth.Secret, otpauth.Type, otpauth.Digits, otpauth.Period, otpauth.Algorithm));
            // the link is taken once: the add page shown again adds nothing
            app.Resolve<AddTokenViewModel>().OnResume();
            await Task.Delay(200);
            Assert.Equal(2, (await app.Resolve<ICacheDataService>().GetTokenList()).Count);
            var mobileId = tokens.Single(i => i.TkSn == "12345678");
            var secret = OtpNet.Base32Encoding.ToString(SHA1.HashData(Encoding.UTF8.GetBytes("1234567890")));
            Assert.Equal(("jane", secret, OtpType.Totp, 8, 60, 1),
                (mobileId.AccountName, mobileId.Secret, mobileId.Type, mobileId.Digits, mobileId.Period, mobileId.MobileIdVersion));
        }

        [Fact]
        public async Task QrCodeImagePickedByTheUserAddsTheToken()
        {
            var app = await AppHarness.StartAsync();
            await app.CreatePinAsync(Pin);
            var image = WriteQrImage(app, "otpauth://hotp/Example:bob?secret=MFRGGZDFMZTWQ2LK&issuer=Example&counter=3");

            var add = await OpenAddTokenPageAsync(app);
            try
            {
                // the picker cancelled: nothing to read
                NSOpenPanel.UserPicks = panel => null;
                add.ScanQRCommand.Execute(null);
                await AppHarness.WaitUntil(() => app.Alerts.Contains("The QR code could not be read."));

                NSOpenPanel.UserPicks = panel => new[] { NSUrl.FromFilename(image) };
                add.ScanQRCommand.Execute(null);
                await AppHarness.WaitUntil(() => app.Platform.TokenAdded);
            }
            finally
            {
                NSOpenPanel.UserPicks = null;
            }

            var token = (await app.Resolve<ICacheDataService>().GetTokenList()).Single();
            Assert.Equal(("Example", "bob", "MFRGGZDFMZTWQ2LK", OtpType.Hotp, 3L),
                (token.Issuer, token.AccountName, token.Secret, token.Type, token.Counter));
        }

        [Fact]
        public async Task TokenDataWithoutASecretOrAQrCodeIsRefused()
        {
            var app = await AppHarness.StartAsync();
            await app.CreatePinAsync(Pin);
            var add = await OpenAddTokenPageAsync(app);

            add.AccountName = "john@example.com";
            add.SerialNumber = string.Empty;
            add.SecretKey = string.Empty;
            add.ManualTokenValue = string.Empty;
            add.SaveTokenCommand.Execute(null);
            Assert.Equal("Please enter the token data.", add.ErrorMessage);

            add.ManualTokenValue = "otpauth://totp/ACME:john?issuer=ACME";
            add.SaveTokenCommand.Execute(null);
            await AppHarness.WaitUntil(() => app.Alerts.Contains("The secret is empty."));

            var blank = Path.Combine(app.Home, "blank.png");
            using (var bitmap = new SKBitmap(200, 200))
            {
                bitmap.Erase(SKColors.White);
                File.WriteAllBytes(blank, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            try
            {
                NSOpenPanel.UserPicks = panel => new[] { NSUrl.FromFilename(blank) };
                add.ScanQRCommand.Execute(null);
                await AppHarness.WaitUntil(() => app.Alerts.Contains("The QR code could not be read."));

                // a Mobile ID link whose address is malformed
                var malformed = WriteQrImage(app, "mobileid://vendor example/mobileid/install?sn=12345678&seed=120009712345678905");
                NSOpenPanel.UserPicks = panel => new[] { NSUrl.FromFilename(malformed) };
                add.ScanQRCommand.Execute(null);
                await AppHarness.WaitUntil(() => app.Alerts.Contains("The QR code is not valid."));
            }
            finally
            {
                NSOpenPanel.UserPicks = null;
            }

            Assert.Empty(await app.Resolve<ILocalDatabaseService>().DnGetTokenList());
            Assert.False(app.Platform.TokenAdded);
        }

        private static async Task<string> LoginFailsAsync(LoginAppViewModel login, string pin)
        {
            login.Pin = pin;
            login.LoginCommand.Execute(null);
            await AppHarness.WaitUntil(() => !login.IsBusy);
            return login.ErrorMessage;
        }

        private static async Task UnlockAsync(AppHarness app, LoginAppViewModel login)
        {
            login.Pin = Pin;
            login.LoginCommand.Execute(null);
            await AppHarness.WaitUntil(() => app.Navigations.Contains(typeof(TokenListViewModel)));
        }

        // AddTokenViewController: ViewDidLoad loads the data, ViewDidAppear resumes.
        private static async Task<AddTokenViewModel> OpenAddTokenPageAsync(AppHarness app)
        {
            var add = app.Resolve<AddTokenViewModel>();
            add.LoadData(false);
            await AppHarness.WaitUntil(() => !add.IsBusy);
            app.Platform.TokenAdded = false;
            add.OnResume();
            return add;
        }

        // AddTokenViewController.BtnAddClick after "enter code manually".
        private static async Task SaveByHandAsync(AppHarness app, AddTokenViewModel add, string account, string secret, string url)
        {
            add.ShowManualTokenDialogCommand.Execute("show");
            add.AccountName = account;
            add.SerialNumber = string.Empty;
            add.SecretKey = secret;
            add.ManualTokenValue = url;
            add.SaveTokenCommand.Execute(null);
            await AppHarness.WaitUntil(() => app.Platform.TokenAdded);
        }

        // macOS hands a URL to the app as a GetURL Apple event with the link as its direct object ("----").
        private static void OpenUrl(AppHarness app, string url)
        {
            var appleEvent = new NSAppleEventDescriptor();
            appleEvent.SetParamDescriptor(NSAppleEventDescriptor.DescriptorWithString(url), 0x2D2D2D2D);
            typeof(AppDelegate).GetMethod("HandleGetURLEvent", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(app.AppDelegate, new object[] { appleEvent, null });
        }

        // The token list led to the add page, whose OnResume takes the waiting link.
        private static async Task AddFromLinkAsync(AppHarness app)
        {
            await AppHarness.WaitUntil(() => app.Navigations.Contains(typeof(AddTokenViewModel)));
            await OpenAddTokenPageAsync(app);
            await AppHarness.WaitUntil(() => app.Platform.TokenAdded);
        }

        private static string WriteQrImage(AppHarness app, string text)
        {
            var writer = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions { Width = 300, Height = 300, Margin = 2 }
            };
            var pixels = writer.Write(text);
            var path = Path.Combine(app.Home, "token-qr.png");
            using (var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                {
                    File.WriteAllBytes(path, data.ToArray());
                }
            }
            return path;
        }
    }

    // The PIN rules a policy puts on a new PIN (SettingsHomeViewModel adds them from the active policy).
    public class PinRuleTests
    {
        [Fact]
        public void RulesRefuseTooShortSequentialAndRepeatedPins()
        {
            var length = new PinValidationRule(4);
            Assert.False(length.Check("135"));
            Assert.False(length.Check("    "));
            Assert.True(length.Check("1357"));

            // at most 3 in a row, up or down
            var sequence = new SequenceCharactersRule(3);
            Assert.False(sequence.Check("91234"));
            Assert.False(sequence.Check("54321"));
            Assert.False(sequence.Check("abcd"));
            Assert.True(sequence.Check("1235"));
            Assert.True(sequence.Check("1239875"));

            // the same character at most twice
            var repeat = new RepeatingCharactersRule(2);
            Assert.False(repeat.Check("1211"));
            Assert.True(repeat.Check("1212"));
        }
    }
}
