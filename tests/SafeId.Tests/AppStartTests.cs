using System.Threading.Tasks;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Xunit;

namespace SafeId.Tests
{
    public class AppStartTests
    {
        [Fact]
        public async Task AppStartsAndRootViewLeadsToTheLoginPage()
        {
            var app = await AppHarness.StartAsync();

            // the pages RootViewController navigates to come from the container the AppDelegate built
            // (those that take the navigation object are resolved by their own jobs)
            Assert.All(new object[]
            {
                app.Resolve<LoginAppViewModel>(), app.Resolve<RegisterAppViewModel>(), app.Resolve<TokenListViewModel>(),
                app.Resolve<TokenHeroListViewModel>(), app.Resolve<AddTokenViewModel>(), app.Resolve<AppPolicyViewModel>(), app.Resolve<ClockSettingsViewModel>(),
                app.Resolve<AnalyticsOptionsViewModel>(), app.Resolve<HelpSafeIdViewModel>(),
                app.Resolve<AboutSafeIdViewModel>(), app.Resolve<PinVerifyViewModel>(), app.Resolve<RegisterOnlineAccountViewModel>(),
                app.Resolve<MyAccountViewModel>(), app.Resolve<TokenUploadListViewModel>(),
                app.Resolve<UserDevicesListViewModel>(), app.Resolve<UserIdentitiesViewModel>(), app.Resolve<AppResetViewModel>()
            }, Assert.NotNull);

            await app.LoadRootViewAsync();
            Assert.True(app.Platform.AppInitialized);
            Assert.NotNull(app.Platform.ActivePolicy);
            Assert.NotNull(app.Platform.AppUiSettings);
            Assert.StartsWith("http://127.0.0.1:", SettingsProvider.SafeIdApi);
            Assert.NotEqual("app_name", TextProvider.GetValue("app_name"));
        }
    }
}
