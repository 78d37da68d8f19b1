using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Newtonsoft.Json;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using SkiaSharp;
using Xunit;
using ZXing;
using ZXing.Common;

namespace SafeId.Tests
{
    // Local storage and keys (issue B), through the services of the program's container.
    public class StorageServiceRuleTests
    {
        [Fact]
        public async Task KeyValueIsSetReadOverwrittenExpiredAndRemoved()
        {
            var app = await AppHarness.StartAsync();
            var db = app.Resolve<ILocalDatabaseService>();

            Assert.True(await db.AddKeyValuePair("theme", "dark"));
            Assert.True(await db.AddKeyValuePair("theme", "light"));
            await db.AddKeyValuePair("lapsed", "x", DateTime.Now.AddSeconds(-1).Ticks, true);
            await db.AddKeyValuePair("running", "y", DateTime.Now.AddMinutes(1).Ticks, true);

            Assert.Equal("light", (await db.GetKeyValueAsync("theme")).Value);
            Assert.Null(await db.GetKeyValueAsync("lapsed"));
            Assert.Equal("y", (await db.GetKeyValueAsync("running")).Value);

            Assert.True(await db.RemoveKeyValuePair("theme"));
            Assert.Null(await db.GetKeyValueAsync("theme"));
        }

        [Fact]
        public async Task TokenSaveRenameAndSoftDeleteAreReadBackByTheNextRun()
        {
            var app = await AppHarness.StartAsync();
            var token = new TokenModel { Id = Guid.NewGuid(), Issuer = "ACME", AccountName = "john", Secret = "enc-secret", Type = OtpType.Hotp, Digits = 6, Counter = 5 };
            Assert.True(await app.Resolve<ILocalDatabaseService>().DnAddToken(token));

            token.Issuer = "ACME Corp";
            token.AccountName = "jane";
            token.Digits = 8;
            Assert.True(await app.Resolve<ILocalDatabaseService>().DnEditTokenNameData(token));

            var next = await app.RestartAsync();
            var stored = Assert.Single(await next.Resolve<ILocalDatabaseService>().DnGetTokenList());
            Assert.Equal(("ACME Corp", "jane", 6, "enc-secret", OtpType.Hotp, 5L),
                (stored.Issuer, stored.AccountName, stored.Digits, stored.Secret, stored.Type, stored.Counter));

            Assert.True(await next.Resolve<ILocalDatabaseService>().DnDeleteToken(token.Id, true));

            var db = (await next.RestartAsync()).Resolve<ILocalDatabaseService>();
            Assert.Empty(await db.DnGetTokenList());
            var deleted = Assert.Single(await db.DnGetTokenList(true));
            Assert.True(deleted.IsDeleted && deleted.IsLocalDelete && deleted.WaitingForSync);
            Assert.Null(deleted.Secret);
        }

        [Fact]
        public async Task HotpCounterIncrementCountsFromTheStoredCounterAndIsKept()
        {
            var app = await AppHarness.StartAsync();
            var db = app.Resolve<ILocalDatabaseService>();
            var token = new TokenModel { Id = Guid.NewGuid(), Issuer = "ACME", AccountName = "john", Type = OtpType.Hotp, Counter = 5 };
            await db.DnAddToken(token);

            Assert.Equal(6, await db.DnEditTokenRuntimeData(token, true));
            Assert.Equal(7, await db.DnEditTokenRuntimeData(token, true));

            var stored = Assert.Single(await (await app.RestartAsync()).Resolve<ILocalDatabaseService>().DnGetTokenList());
            Assert.Equal(7, stored.Counter);
        }

        [Fact]
        public async Task ValuesAreEncryptedWithKeyOneOrKeyTwoAndDoNotDecryptWithTheOther()
        {
            var app = await AppHarness.StartAsync();
            var encryption = app.Resolve<IEncryptionService>();
            encryption.SetKey("main-key-1", "main-key-2");

            var withKey1 = encryption.EncryptString("JBSWY3DPEHPK3PXP");
            var withKey2 = encryption.EncryptString("JBSWY3DPEHPK3PXP", true);

            Assert.NotEqual("JBSWY3DPEHPK3PXP", withKey1);
            Assert.Equal("JBSWY3DPEHPK3PXP", encryption.DecryptString(withKey1));
            Assert.Equal("JBSWY3DPEHPK3PXP", encryption.DecryptString(withKey2, true));
            Assert.True(string.IsNullOrEmpty(encryption.DecryptString(withKey2)));
        }

        [Fact]
        public async Task WrongPinsLockAfterTheAllowedTriesAndTheLockOutlivesARestart()
        {
            var app = await AppHarness.StartAsync();
            var keys = app.Resolve<IEncryptionKeyService>();
            var messages = new List<string>();
            keys.Setup(3, 30);

            await keys.InvalidLoginPin(messages.Add);
            await keys.InvalidLoginPin(messages.Add);
            Assert.False(await keys.CheckIsLockedForLogin(messages.Add));
            await keys.InvalidLoginPin(messages.Add);

            var nextKeys = (await app.RestartAsync()).Resolve<IEncryptionKeyService>();
            nextKeys.Setup(3, 30);
            Assert.True(await nextKeys.CheckIsLockedForLogin(messages.Add));
            await nextKeys.InvalidLoginPin(messages.Add);

            Assert.Equal(new[] { "Wrong PIN. 2 tries left.", "Wrong PIN. 1 tries left.", "Too many wrong PINs. Try again in 30 seconds." }, messages.GetRange(0, 3));
            Assert.Equal(5, messages.Count);
            Assert.All(messages.GetRange(3, 2), message => Assert.StartsWith("Too many wrong PINs.", message));
        }

        [Fact]
        public async Task UnlockingWithTheRightKeyClearsTheFailedTries()
        {
            var app = await AppHarness.StartAsync();
            var keys = app.Resolve<IEncryptionKeyService>();
            var messages = new List<string>();
            keys.Setup(3, 30);
            var encryptedMainKey = keys.EncryptMainKeyRegisterModeOnly("main-key-1", "1357");
            var checkValue = StringCipher.Encrypt("SAFEIDCLIENT", "main-key-1", app.Platform.EncryptionKeySize, app.Platform.EncryptionByteLength);

            await keys.InvalidLoginPin(messages.Add);
            await keys.InvalidLoginPin(messages.Add);
            Assert.Equal("main-key-1", await keys.DecryptMainKey(encryptedMainKey, "1357", checkValue));
            await keys.InvalidLoginPin(messages.Add);

            Assert.False(await keys.CheckIsLockedForLogin(messages.Add));
            Assert.Equal(new[] { "Wrong PIN. 2 tries left.", "Wrong PIN. 1 tries left.", "Wrong PIN. 2 tries left." }, messages);
        }
    }

    // Texts, the idle lock and deep links (issue C).
    public class PlatformServiceRuleTests
    {
        [Fact]
        public async Task TextsComeFromTheShippedEnglishTableAlsoForALanguageWithoutATable()
        {
            var app = await AppHarness.StartAsync();
            var table = JsonConvert.DeserializeObject<Dictionary<string, string>>(
                await app.Resolve<IFileReaderService>().GetTextFromFile("strings.en.json"));

            Assert.Equal(table["invalid_pin"], TextProvider.GetValue("invalid_pin"));
            Assert.NotEqual("invalid_pin", table["invalid_pin"]);

            await TextProvider.Setup(app.Resolve<ITextService>(), "de", true);
            Assert.Equal(table["invalid_pin"], TextProvider.GetValue("invalid_pin"));
            Assert.Equal("no_such_key", TextProvider.GetValue("no_such_key"));
        }

        [Fact]
        public async Task IdleTimerLocksAfterThePolicyIdleTimeAndNotBefore()
        {
            var app = await AppHarness.StartAsync();
            var encryption = app.Resolve<IEncryptionService>();
            encryption.SetKey("main-key-1", "main-key-2");
            app.Platform.AppLockEnabled = true;
            app.Platform.ActivePolicy.AppIdleLockTimeSeconds = 2;
            var idleSeconds = 1;
            app.Platform.LastEventTimeCallback = () => idleSeconds;

            app.Platform.SetAppInteractionEventAndTimer();
            await Task.Delay(2500);
            Assert.True(encryption.ValidateKey());
            Assert.DoesNotContain(typeof(LoginAppViewModel), app.Navigations.ToArray());

            idleSeconds = 2;
            await AppHarness.WaitUntil(() => app.Navigations.ToArray().Contains(typeof(LoginAppViewModel)), 3000);
            Assert.False(encryption.ValidateKey());
            Assert.Null(encryption.GetKey2());
        }

        [Fact]
        public async Task DeepLinkIsHandedBackWithItsStampAndConsumedOnceByAddToken()
        {
            var app = await AppHarness.StartAsync();
            app.Resolve<IEncryptionService>().SetKey("main-key-1", "main-key-2");
            const string link = "otpauth://totp/ACME:john@example.com?secret=JBSWY3DPEHPK3PXP&issuer=ACME";

            app.Platform.NavigateToUrl(link);
            var (stamp, url) = app.Platform.GetNavigationData();
            Assert.NotEqual(Guid.Empty, stamp);
            Assert.Equal(link, url);
            Assert.True(app.Platform.CheckDeepLinkData());

            var addToken = app.Resolve<AddTokenViewModel>();
            addToken.OnResume();
            var db = app.Resolve<ILocalDatabaseService>();
            await AppHarness.WaitUntil(() => db.DnGetTokenList().Result.Count == 1);
            Assert.False(app.Platform.CheckDeepLinkData());
            Assert.Null(app.Platform.GetNavigationData().crypted);

            addToken.OnResume();
            app.Resolve<AddTokenViewModel>().OnResume();
            await Task.Delay(200);
            Assert.Single(await db.DnGetTokenList());
        }
    }

    // Reading a QR code from a picture the user picks (issue D).
    public class CodeScanServiceRuleTests
    {
        [Fact]
        public async Task QrImagePickedIsReadAndCancelGivesNothing()
        {
            var app = await AppHarness.StartAsync();
            const string link = "otpauth://totp/ACME:john@example.com?secret=JBSWY3DPEHPK3PXP&issuer=ACME";
            var qr = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions { Width = 300, Height = 300, Margin = 2 }
            }.Write(link);
            var qrPath = Path.Combine(app.Home, "qr.png");
            using (var bitmap = new SKBitmap(new SKImageInfo(qr.Width, qr.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                Marshal.Copy(qr.Pixels, 0, bitmap.GetPixels(), qr.Pixels.Length);
                File.WriteAllBytes(qrPath, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            var scan = app.Resolve<ICodeScanService>();

            try
            {
                NSOpenPanel.UserPicks = panel => new[] { NSUrl.FromFilename(qrPath) };
                Assert.Equal(link, await scan.ScanQRCodeAsync());

                NSOpenPanel.UserPicks = panel => null;
                Assert.Null(await scan.ScanQRCodeAsync());
            }
            finally
            {
                NSOpenPanel.UserPicks = null;
            }
        }
    }
}
