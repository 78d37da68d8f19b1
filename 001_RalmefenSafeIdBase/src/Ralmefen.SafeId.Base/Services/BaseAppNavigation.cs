/*
 * Builds the app's dependency injection container with Autofac and keeps it in a static property
 * that the Resolve helpers read. BaseRegisterServices registers the view models and shared
 * services, builds the container from the caller's builder, stores it and returns it. It must
 * therefore run before any Resolve call, which would otherwise dereference a null Container.
 * Anything the caller registered on the builder beforehand is built into the same container.
 */
using Ralmefen.SafeId.Base.Database;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Utils;
using Autofac;
using Ralmefen.SafeId.Base.ViewModels;

namespace Ralmefen.SafeId.Base.Services
{
    public class BaseAppNavigation
    {
        /// <summary>
        /// Null until BaseRegisterServices runs; a second run replaces it with a newly built
        /// container.
        /// </summary>
        protected static IContainer Container { get; private set; }

        public static IContainer BaseRegisterServices(ContainerBuilder builder, bool production = true)
        {
            // View models keep Autofac's default per-dependency lifetime, so every Resolve of one
            // of them constructs a fresh instance.
            builder.RegisterType<MasterViewModel>();

            builder.RegisterType<ErrorViewModel>();

            builder.RegisterType<TokenListViewModel>();
            builder.RegisterType<TokenHeroListViewModel>();

            builder.RegisterType<LoginAppViewModel>();

            builder.RegisterType<SettingsHomeViewModel>();

            builder.RegisterType<PinVerifyViewModel>();

            builder.RegisterType<AddTokenViewModel>();

            builder.RegisterType<RegisterAppViewModel>();


            builder.RegisterType<AnalyticsOptionsViewModel>();
            builder.RegisterType<ViewTokenViewModel>();

            builder.RegisterType<HelpSafeIdViewModel>();
            builder.RegisterType<AppPolicyViewModel>();

            builder.RegisterType<AboutSafeIdViewModel>();
            builder.RegisterType<ClockSettingsViewModel>();
            builder.RegisterType<HelpDetailViewModel>();
            builder.RegisterType<RegisterOnlineAccountViewModel>();
            builder.RegisterType<UserDevicesListViewModel>();

            builder.RegisterType<TokenUploadListViewModel>();
            builder.RegisterType<UserIdentitiesViewModel>();
            builder.RegisterType<MyAccountViewModel>();
            builder.RegisterType<CloudBackupKeyViewModel>();
            builder.RegisterType<AppResetViewModel>();


            //Database
            builder.RegisterType<LocalDatabaseService>().As<ILocalDatabaseService>().SingleInstance();

            //ApiService
            builder.RegisterType<RestService>().As<IRestService>().SingleInstance();
            // Registered without SingleInstance, so each resolution yields a new TokenSyncService,
            // while the neighbouring services are shared for the container's lifetime.
            builder.RegisterType<TokenSyncService>().As<ITokenSyncService>();

            builder.RegisterType<TextService>().As<ITextService>().SingleInstance();
            builder.RegisterType<EncryptionService>().As<IEncryptionService>().SingleInstance();
            builder.RegisterType<AsyncTaskErrorHandler>().As<IAsyncTaskErrorHandler>().SingleInstance();

            builder.RegisterType<CacheDataService>().As<ICacheDataService>().SingleInstance();

            Container = builder.Build();

            return Container;
        }

        public static T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        /// <summary>
        /// The NamedParameter fills a constructor parameter matched by name, for example tokenModel
        /// on ViewTokenViewModel.
        /// </summary>
        public static T Resolve<T>(NamedParameter namedParameter)
        {
            return Container.Resolve<T>(namedParameter);
        }
    }
}
