// A small working replacement for the SafeID REST server (stand-in: the real server cannot be had here).
// ASP.NET Core minimal API on loopback only, with the endpoints the app calls (under /api/) and the outbox
// (GET /api/outbox/{identity}) that stands in for the mail and SMS channel.
//
// Run it:            dotnet run --project stubs/SafeIdServer [--urls http://127.0.0.1:5080]
// Start it in a test: using var server = SafeIdServerApp.Start();   // free loopback port
//                     server.ApiUrl is the value for the app's SafeIdApi; server.Store holds the state.
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Ralmefen.SafeID.Common.Models;

namespace SafeIdServer
{
    public sealed class SafeIdServerApp : IDisposable, IAsyncDisposable
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";
        public const string WellKnownFileName = "wellknown.json";

        private SafeIdServerApp(WebApplication app, string url)
        {
            App = app;
            Url = url;
        }

        public WebApplication App { get; }

        // the bound address, e.g. http://127.0.0.1:41234
        public string Url { get; }

        // the app's SafeIdApi value for this server
        public string ApiUrl => Url + "/api/";

        public SafeIdStore Store => App.Services.GetRequiredService<SafeIdStore>();

        public static int Main(string[] args)
        {
            var app = Build(args);
            app.Start();
            foreach (var address in GetAddresses(app))
            {
                Console.WriteLine($"SafeID server replacement listening on {address} (API at {address}/api/)");
            }

            app.WaitForShutdown();
            return 0;
        }

        // Starts a server on the given loopback URL (port 0: a free port) and returns it with its bound URL.
        public static SafeIdServerApp Start(string url = "http://127.0.0.1:0")
        {
            return StartAsync(url).GetAwaiter().GetResult();
        }

        public static async Task<SafeIdServerApp> StartAsync(string url = "http://127.0.0.1:0")
        {
            var app = Build(new[] { "--urls", url });
            await app.StartAsync().ConfigureAwait(false);
            return new SafeIdServerApp(app, GetAddresses(app).First());
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(DefaultUrl);
            }

            CheckLoopback(builder.Configuration["urls"] ?? DefaultUrl);

            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(options =>
            {
                // the app reads and writes the property names as they are (Newtonsoft.Json defaults)
                options.SerializerOptions.PropertyNamingPolicy = null;
                options.SerializerOptions.PropertyNameCaseInsensitive = true;
            });

            var wellKnownPath = builder.Configuration["wellknown"] ?? Path.Combine(AppContext.BaseDirectory, WellKnownFileName);
            builder.Services.AddSingleton(SafeIdStore.FromFile(wellKnownPath));

            var app = builder.Build();
            MapEndpoints(app, app.Services.GetRequiredService<SafeIdStore>());
            return app;
        }

        public void Dispose()
        {
            DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        public async ValueTask DisposeAsync()
        {
            await App.StopAsync().ConfigureAwait(false);
            await App.DisposeAsync().ConfigureAwait(false);
        }

        private static void MapEndpoints(WebApplication app, SafeIdStore store)
        {
            var api = app.MapGroup("/api");

            // accounts
            api.MapPost("Accounts/Signin", (AccountCreateRequest request) => Results.Ok(store.SignIn(request)));
            api.MapPost("Accounts/Register", (AccountCreateRequest request) => Results.Ok(store.Register(request)));
            api.MapPost("Accounts/Verify", (AccountVerificationRequest request) => Results.Ok(store.Verify(request)));
            api.MapGet("Accounts/{id:int}", (HttpContext context, int id) =>
                WithSession(context, store, session => store.GetAccount(session, id)));
            api.MapPost("Accounts/UpdateBackupKey", (HttpContext context, BackupKeyUpdateRequest request) =>
                WithSession(context, store, session => store.UpdateBackupKey(session, request)));
            api.MapPost("Accounts/EmailBackupKey", (HttpContext context, BackupKeyEmailRequest request) =>
                WithSession(context, store, session => store.EmailBackupKey(session, request)));

            // identities
            api.MapPost("UserIdentities/SendVerifyMessage", (HttpContext context, VerificationMessageRequest request) =>
                Results.Ok(store.SendVerifyMessage(store.Authenticate(context.Request.Headers.Authorization), request)));
            api.MapGet("UserIdentities", (HttpContext context) =>
                WithSession(context, store, session => store.GetIdentities(session)));
            api.MapPost("UserIdentities", (HttpContext context, UserIdentity request) =>
                WithSession(context, store, session => store.AddIdentity(session, request)));
            api.MapPost("UserIdentities/Verify", (HttpContext context, IdentityValidationRequest request) =>
                WithSession(context, store, session => store.VerifyIdentity(session, request)));
            api.MapDelete("UserIdentities/{identity}", (HttpContext context, string identity) =>
                WithSession(context, store, session => store.DeleteIdentity(session, identity)));
            api.MapPost("UserIdentities/{identity}/MakePrimary", (HttpContext context, string identity) =>
                WithSession(context, store, session => store.MakePrimaryIdentity(session, identity)));

            // devices
            api.MapGet("UserDevices", (HttpContext context) =>
                WithSession(context, store, session => store.GetDevices(session)));
            api.MapGet("UserDevices/PrimaryDevice", (HttpContext context) =>
                WithSession(context, store, session => store.GetPrimaryDevice(session)));
            api.MapPut("UserDevices/PrimaryDevice/{id:int}", (HttpContext context, int id) =>
                WithSession(context, store, session => store.MakePrimaryDevice(session, id)));
            api.MapPut("UserDevices/{id:int}", (HttpContext context, int id, UserDevice request) =>
                WithSession(context, store, session => store.UpdateDevice(session, id, request)));
            api.MapDelete("UserDevices/{id:int}", (HttpContext context, int id) =>
                WithSession(context, store, session => store.DeleteDevice(session, id)));
            api.MapPost("UserDevices/{id:int}/Tokens", (HttpContext context, int id, DeviceTokenRegister request) =>
                WithSession(context, store, session => store.RegisterDeviceTokens(session, id, request)));

            // tokens
            api.MapGet("Tokens/Devices/{deviceId:int}", (HttpContext context, int deviceId) =>
            {
                var session = store.Authenticate(context.Request.Headers.Authorization);
                var list = session == null ? null : store.GetTokens(session, deviceId);
                return list == null ? Results.Unauthorized() : Results.Ok(list);
            });
            api.MapPost("Tokens", (HttpContext context, Token request) =>
                WithSession(context, store, session => store.AddToken(session, request)));
            api.MapPut("Tokens/{id:guid}", (HttpContext context, Guid id, TokenUpdateRequest request) =>
                WithSession(context, store, session => store.UpdateToken(session, id, request)));
            api.MapGet("Tokens/{id:guid}/Devices/{deviceId:int}", (HttpContext context, Guid id, int deviceId, int? getMode) =>
                WithSession(context, store, session => store.GetToken(session, id, deviceId, (TokenGetMode)(getMode ?? (int)TokenGetMode.All))));
            api.MapDelete("Tokens/{id:guid}/Devices/{deviceId:int}", (HttpContext context, Guid id, int deviceId) =>
                WithSession(context, store, session => store.RemoveTokenFromDevice(session, id, deviceId)));
            api.MapDelete("Tokens/{id:guid}", (HttpContext context, Guid id) =>
                WithSession(context, store, session => store.DeleteToken(session, id)));

            // logos of well-known issuers, from the data file that ships with the replacement
            api.MapGet("WellKnownCompany", (string name) =>
            {
                var company = store.FindWellKnownCompany(name);
                return company == null ? Results.NotFound() : Results.Ok(company);
            });

            // the stand-in for the mail and SMS channel
            api.MapGet("outbox/{identity}", (string identity) => Results.Ok(store.GetOutbox(identity)));
        }

        private static IResult WithSession(HttpContext context, SafeIdStore store, Func<Session, object> action)
        {
            var session = store.Authenticate(context.Request.Headers.Authorization);
            if (session == null)
            {
                return Results.Unauthorized();
            }

            return Results.Ok(action(session));
        }

        private static IEnumerable<string> GetAddresses(WebApplication app)
        {
            return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses;
        }

        private static void CheckLoopback(string urls)
        {
            foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (new Uri(url.Replace("*", "any").Replace("+", "any")).IsLoopback)
                {
                    continue;
                }

                throw new InvalidOperationException($"The SafeID server replacement listens on loopback only; '{url}' is not a loopback address.");
            }
        }
    }
}
