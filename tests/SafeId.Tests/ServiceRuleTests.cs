using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Xunit;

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
    }

    // Texts (issue C).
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
    }
}
