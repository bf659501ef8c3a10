/*
 * Configures and runs an ASP.NET Core web API that can also run as a Windows service. Main reads
 * hard-coded defaults and replaces some of them from configuration. It builds a Serilog logger
 * with four filtered outputs, then registers authentication, authorization, data services,
 * auditing, Hangfire, health checks and OpenAPI. It then builds the app and adds middleware in a
 * fixed order. Before the server starts, an API key is fetched through IAuthService and stored
 * statically. A background task starts SQL change notification only once startup initialization
 * reports ready. RedactQuery masks access_token values in query strings before they are logged.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using System.Threading.RateLimiting;
using Hangfire;
using Hangfire.Dashboard;
using Hangfire.Logging.LogProviders;
using Hangfire.Storage;
using HealthChecks.UI.Client;
using HealthChecks.UI.Configuration;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Http.Timeouts;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Protocol;
using Microsoft.Data.SqlClient;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi;
using Scalar.AspNetCore;
using Serilog;
using Serilog.Events;
using Serilog.Expressions;
using SerilogTracing;
using ElraTo;
using ElraTo.Interfaces;
using ElraTo.Services;
using GalsaTo.Models;
using SolviRo.Application;
using SolviRo.Audit;
using SolviRo.Authentication;
using SolviRo.Authorization;
using SolviRo.Classes;
using SolviRo.DBContext;
using SolviRo.Filters;
using SolviRo.Hubs;
using SolviRo.Interfaces;
using SolviRo.Middleware;
using SolviRo.Middlewares;
using SolviRo.Extensions;
using SolviRo.Models;
using SolviRo.OpenApi;
using SolviRo.Responses;
using SolviRo.Services;
using User = SolviRo.Models.User;


/// <summary>
/// Holds the entry point and a query-redaction helper used by two logging steps inside Main.
/// </summary>
public class Program
{

    /// <summary>
    /// Every registration must happen before builder.Build(), and middleware runs in the order of
    /// its Use calls. Moving a step across Build or reordering the Use calls changes behaviour, not
    /// just layout.
    /// </summary>
    private static async Task Main(string[] args)
    {
        string appName = "SolviRo";
        string windowsServiceName = appName + "_WindowsService";
        // These are defaults. httpPort, hUrl, rootDataPath and daysHistory are replaced by
        // configuration a few lines below, while the rest keep these literal values.
        int httpPort = 80;
        // Used both as the output-cache expiration and as PublicVariables.CacheDuration, so both
        // see the same 30-second value.
        int cacheDuration = 30;  // Duração da caché em segundos
        // While false, the Seq sub-logger below returns before adding any sink, so seqUrl and
        // seqKey are never used.
        bool seqEnabled = false;
        string seqUrl = "http://ip_of_seq_service:function_app_port";
        string seqKey = "";
        // Used in the log filters and as the endpoint polled by HealthChecks UI, so it should
        // point at this app's own /health route.
        string hUrl = "http://localhost:6003/health";
        bool kdsLogRequests = false;
        bool logBatch = false;
        // The default is an absolute path, so Path.Combine below keeps it unchanged unless
        // RootDataPath is configured.
        string rootDataPath = "C:\\Temp\\";
        int daysHistory = 7;
        // Only used as the default Audit IgnorePaths, when the Audit section supplies none.
        string[] apiKeyIgnorePaths =
        [
            "/api/v1/products",
            "/api/v1/customer",
            "/api/v1/customer/edit",
            "/api/v1/financials/payments",
            "/api/v1/financials/payments/payment",
            "/api/v1/financials/payments/edit",
            "/api/v1/financials/payments/payments",
            "/api/v1/sales",
            "/api/v1/sales/sale/products",
            "/api/v1/sales/sale/payments",
            "/api/v1/sales/items/edit",
            "/api/v1/sales/edit",
            "/api/v1/sales/MarkRoundByProductTask",
            "/api/v1/tables",
            "/api/v1/Modifier",
            "/api/v1/Modifier/delete",
            "/api/v1/SaleClass",
            "/api/v1/SaleClass/group",
            "/api/v1/SaleClass/group/delete",
            "/api/v1/GetNextID",
            "/api/v1/inventories",
            "/api/v1/inventories/full",
            "/api/v1/supplyorders",
            "/api/v1/supplyorders/full",
            "/api/v1/wiare/sync-batch"
        ];

        // Content root and web root both point at the executable's folder, not the working
        // directory. This matters when running as a Windows service, whose working directory is
        // usually the system folder.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ApplicationName = appName,
            ContentRootPath = AppContext.BaseDirectory,
            WebRootPath = AppContext.BaseDirectory
        });

        // Valores que la configuración ya nombra; los de arriba quedan como valores por defecto.
        // Un RootDataPath relativo se toma desde la carpeta de la aplicación.
        httpPort = builder.Configuration.GetValue("HttpPort", httpPort);
        // The health URL is read once here. Changing it later in configuration does not update the
        // log filters or HealthChecks UI until restart.
        hUrl = builder.Configuration["HealthUrl"] ?? hUrl;
        // Path.Combine discards the base folder when the configured value is rooted. A relative
        // value such as "data\\" becomes a folder under the executable, while "D:\\Store\\" is
        // used as given. Logs, settings.json and the health-UI SQLite file all live under this
        // path.
        rootDataPath = Path.Combine(AppContext.BaseDirectory, builder.Configuration["RootDataPath"] ?? rootDataPath);
        // Sets how many days of log files the file sinks keep, through retainedFileTimeLimit.
        daysHistory = builder.Configuration.GetValue("LogDaysHistory", daysHistory);
        // JWT signing key (hex) from the Jwt settings.
        var key = Convert.FromHexString(builder.Configuration["Jwt:Key"]!);
        // <RootDataPath>data/settings.json: the settings SyneDor writes (the Audit section).
        builder.Configuration.AddJsonFile(Path.Combine(rootDataPath, "data", "settings.json"), optional: true, reloadOnChange: true);

        // Verifica se a execução é como Serviço Windows ou Console
        if (!System.Diagnostics.Debugger.IsAttached && !Environment.UserInteractive)

            builder.Host.UseWindowsService(options =>
            {
                // Only applied when no debugger is attached and the process is not interactive, so
                // running from a console or the IDE keeps the normal console lifetime.
                options.ServiceName = windowsServiceName; // Seu serviço como serviço Windows
            });


        // Output caching for endpoints that opt in, expiring after cacheDuration seconds.
        builder.Services.AddOutputCache(options =>
        {
            // The base policy applies to every request the output-cache middleware sees, not only
            // to endpoints that name a policy.
            options.AddBasePolicy(build => build.Cache());
            options.DefaultExpirationTimeSpan = TimeSpan.FromSeconds(cacheDuration);
            // Named policies endpoints can pick. "OutputCacheWithAuthPolicy" uses a custom policy
            // instance, and "NoCache" turns caching off for an endpoint despite the base policy.
            options.AddPolicy("OutputCacheWithAuthPolicy", OutputCacheWithAuthPolicy.Instance);
            options.AddPolicy("NoCache", opt => opt.NoCache());
        });

        builder.Services.AddHttpContextAccessor();

        // Under a debugger, Serilog's own internal errors (bad sink setup, failed filter
        // expressions) go to stderr and are flushed at once, so they show up even if the app
        // crashes soon after.
        if (Debugger.IsAttached)
        {
            var writer = Console.Error;
            Serilog.Debugging.SelfLog.Enable(msg =>
            {
                writer.WriteLine(msg);
                writer.Flush();
            });
        }

        // One root logger with four independent sub-loggers: Seq, console, an Error-only file and
        // a full file. Each sub-logger applies its own exclusion filters, so an event can be
        // dropped from one output and still be written to another.
        Log.Logger = new LoggerConfiguration()
                    .Enrich.FromLogContext()
                    .Enrich.WithProperty("unknown", "unknown")
                    .WriteTo.Logger(l =>
                    {
                        // Returning early leaves this sub-logger with no sink and no filters, so
                        // nothing is sent to Seq.
                        if (!seqEnabled) return;

                        l.WriteTo.Seq(seqUrl, apiKey: seqKey);
                        // hUrl is pasted into the expression text, so it must not contain a single
                        // quote or the expression will not parse.
                        l.Filter.ByExcluding("RequestUri = '" + hUrl + "'");
                        l.Filter.ByExcluding("RequestPath like '/_frame%'");
                        l.Filter.ByExcluding("RequestPath like '/_vs%'");
                        l.Filter.ByExcluding("RequestPath like '/docs%'");
                        // Health requests are hidden from Seq only when they succeed; a status of
                        // 400 or more is still logged, so failing probes stay visible.
                        l.Filter.ByExcluding("RequestPath like '/health%' and StatusCode < 400");
                        l.Filter.ByExcluding("RequestPath like '/ui%'");
                        l.Filter.ByExcluding("RequestPath like '/dashboard%'");
                        l.Filter.ByExcluding("RequestPath like '/hangfire%'");
                        l.Filter.ByExcluding("RequestPath like '/swagger%'");
                        l.Filter.ByExcluding("RequestPath like '/favicon%'");
                        l.Filter.ByExcluding("RequestPath like '/index%'");
                        l.Filter.ByExcluding("RequestPath like '/scalar%'");
                        l.Filter.ByExcluding("RequestPath like '/openapi%'");
                        l.Filter.ByExcluding("RequestPath = '/'");
                        // Drops the API-key handler's per-request success message, which would
                        // otherwise appear once for every authenticated call.
                        l.Filter.ByExcluding("SourceContext = 'SolviRo.Authentication.ApiKeyAuthenticationHandler' and @m like '%successfully authenticated%'");
                        // Unless kdsLogRequests is on, successful kitchen-display GET/OPTIONS
                        // calls and the sales-type lookup are hidden, along with any successful
                        // order or stock calls. Failed calls with status 400 or more are still
                        // logged.
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/kds/%' and StatusCode < 400 and (RequestMethod like 'GET' or RequestMethod like 'OPTIONS')");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/tables/salestype' and StatusCode < 400 and (RequestMethod like 'GET' or RequestMethod like 'OPTIONS')");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/kds/orders%' and StatusCode < 400");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/plus/stock%' and StatusCode < 400");
                        l.Filter.ByExcluding("@m like '%AuthenticationScheme:%ApiKey%successfully authenticated%'");
                    })
                    .WriteTo.Logger(l =>
                    {
                        // Console output uses the SerilogTracing text formatter with the Code
                        // theme.
                        l.WriteTo.Console(SerilogTracing.Expressions.Formatters.CreateConsoleTextFormatter(Serilog.Templates.Themes.TemplateTheme.Code));
                        // Only the console branch adds the App property; the other branches never
                        // see it.
                        l.Enrich.WithProperty("App", appName);
                        l.Filter.ByExcluding("RequestUri = '" + hUrl + "'");
                        // Excludes every event that carries a string RequestPath.
                        // Request-completion lines therefore never reach the console, while events
                        // without that property still do.
                        l.Filter.ByExcluding("RequestPath like '%'");
                        // While logBatch is false, any path containing "batch" is hidden from this
                        // sink.
                        if (!logBatch) l.Filter.ByExcluding("RequestPath like '%batch%'");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/kds/%' and StatusCode < 400 and (RequestMethod like 'GET' or RequestMethod like 'OPTIONS')");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/tables/salestype' and StatusCode < 400 and (RequestMethod like 'GET' or RequestMethod like 'OPTIONS')");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/kds/orders%' and StatusCode < 400");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/plus/stock%' and StatusCode < 400");
                        l.Filter.ByExcluding("@m like '%AuthenticationScheme:%ApiKey%successfully authenticated%'");
                    })
                    .WriteTo.Logger(l =>
                    {
                        // The async wrapper queues up to 500 events so request threads do not wait
                        // on file I/O.
                        l.WriteTo.Async(a =>
                        {
                            // Only Error and above are written. The date is added to the file name
                            // before the extension each day, and a new file starts at 10 MB. At
                            // most 100 files and daysHistory days are kept, and shared: true lets
                            // several processes append to the same file.
                            a.File(
                            path: Path.Combine(rootDataPath, "Logs", "webapi_error_.log"),
                            restrictedToMinimumLevel: LogEventLevel.Error,
                            rollingInterval: RollingInterval.Day,
                            outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                            fileSizeLimitBytes: 10_000_000,
                            rollOnFileSizeLimit: true,
                            retainedFileCountLimit: 100,
                            shared: true,
                            retainedFileTimeLimit: new TimeSpan(daysHistory, 0, 0, 0)
                            );
                        }, bufferSize: 500);
                        // Unlike Seq and the full file, this sink does not exclude /health, /ui,
                        // /dashboard or /hangfire paths, so any error event from them is still
                        // written here.
                        l.Filter.ByExcluding("RequestUri = '" + hUrl + "'");
                        l.Filter.ByExcluding("RequestPath like '/swagger%'");
                        l.Filter.ByExcluding("RequestPath like '/favicon%'");
                        l.Filter.ByExcluding("RequestPath like '/index%'");
                        l.Filter.ByExcluding("RequestPath like '/scalar%'");
                        l.Filter.ByExcluding("RequestPath like '/openapi%'");
                        l.Filter.ByExcluding("RequestPath = '/'");
                        l.Filter.ByExcluding("SourceContext = 'SolviRo.Authentication.ApiKeyAuthenticationHandler' and @m like '%successfully authenticated%'");
                        if (!logBatch) l.Filter.ByExcluding("RequestPath like '%batch%'");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/kds/%' and StatusCode < 400 and (RequestMethod like 'GET' or RequestMethod like 'OPTIONS')");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/tables/salestype' and StatusCode < 400 and (RequestMethod like 'GET' or RequestMethod like 'OPTIONS')");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/kds/orders%' and StatusCode < 400");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/plus/stock%' and StatusCode < 400");
                        l.Filter.ByExcluding("@m like '%AuthenticationScheme:%ApiKey%successfully authenticated%'");
                    })
                    .WriteTo.Logger(l =>
                    {
                        l.WriteTo.Async(a =>
                        {
                            // Same rolling and retention as the error file, but with no minimum
                            // level. It receives everything that passes the filters below.
                            a.File(
                            path: Path.Combine(rootDataPath, "Logs", "webapi_.log"),
                            rollingInterval: RollingInterval.Day,
                            outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                            fileSizeLimitBytes: 10_000_000,
                            rollOnFileSizeLimit: true,
                            retainedFileCountLimit: 100,
                            shared: true,
                            retainedFileTimeLimit: new TimeSpan(daysHistory, 0, 0, 0)
                            );
                        }, bufferSize: 500);
                        l.Filter.ByExcluding("RequestUri = '" + hUrl + "'");
                        l.Filter.ByExcluding("RequestPath like '/health%' and StatusCode < 400");
                        l.Filter.ByExcluding("RequestPath like '/ui%'");
                        l.Filter.ByExcluding("RequestPath like '/dashboard%'");
                        l.Filter.ByExcluding("RequestPath like '/hangfire%'");
                        l.Filter.ByExcluding("RequestPath like '/swagger%'");
                        l.Filter.ByExcluding("RequestPath like '/favicon%'");
                        l.Filter.ByExcluding("RequestPath like '/index%'");
                        l.Filter.ByExcluding("RequestPath like '/scalar%'");
                        l.Filter.ByExcluding("RequestPath like '/openapi%'");
                        l.Filter.ByExcluding("RequestPath = '/'");
                        l.Filter.ByExcluding("SourceContext = 'SolviRo.Authentication.ApiKeyAuthenticationHandler' and @m like '%successfully authenticated%'");
                        if (!logBatch) l.Filter.ByExcluding("RequestPath like '%batch%'");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/kds/%' and StatusCode < 400 and (RequestMethod like 'GET' or RequestMethod like 'OPTIONS')");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/tables/salestype' and StatusCode < 400 and (RequestMethod like 'GET' or RequestMethod like 'OPTIONS')");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/kds/orders%' and StatusCode < 400");
                        if (!kdsLogRequests) l.Filter.ByExcluding("RequestPath like '/api/v1/plus/stock%' and StatusCode < 400");
                        l.Filter.ByExcluding("@m like '%AuthenticationScheme:%ApiKey%successfully authenticated%'");
                    })
                    .CreateLogger();

        // Adiciona serviços ao contêiner
        builder.Host.UseSerilog();
        // Two global action filters run on every controller action in the order added: the context
        // filter first, then audit capture.
        builder.Services.AddControllers(options =>
        {
            options.Filters.Add<SolviRo.Filters.SetContextFilter>();
            options.Filters.Add<SolviRo.Audit.RequestAuditCaptureFilter>();
            // The 004 models mark what they require; other properties may arrive null (as 001 sends them).
            options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
        });

        // OpenAPI / Scalar
        builder.Services.AddOpenApi(options =>
        {
            // OpenAPI document transformers run in the order they are registered, so later ones
            // see the changes made by earlier ones.
            options.AddDocumentTransformer<OpenApiMetadataTransformer>();
            options.AddDocumentTransformer<OrderTagsDocumentTransformer>();
            options.AddDocumentTransformer<SecurityDocumentTransformer>();
            options.AddDocumentTransformer<AuthResponsesDocumentTransformer>();
            options.AddDocumentTransformer<ServerDocumentTransformer>();

            // Transformadores de operações
            options.AddOperationTransformer<AuthorizeOperationTransformer>();
            options.AddOperationTransformer<InventoriesParametersOperationTransformer>();

        });

        // Políticas por papel
        builder.Services.AddAuthorizationBuilder()
            .AddPolicy("RequireAdmin", p => p.RequireRole("admin", "developer"))
            .AddPolicy("RequireModerator", p => p.RequireRole("moderator", "admin", "developer"))
            .AddPolicy("RequireUpload", p => p.RequireRole("upload", "admin", "developer"))
            .AddPolicy("RequireReport", p => p.RequireRole("report", "admin", "developer"))
            .AddPolicy("RequireSystem", p => p.RequireRole("system"))
            .AddPolicy("RequireAuthenticated", p => p.RequireAuthenticatedUser());

        // Políticas
        builder.Services.AddAuthorization(options =>
        {
            // BothAuth authenticates through the "Smart" scheme, so a request may use either a JWT
            // or an API key. JwtOnly accepts only a bearer JWT.
            options.AddPolicy("BothAuth", p => p.RequireAuthenticatedUser().AddAuthenticationSchemes("Smart"));
            options.AddPolicy("JwtOnly", p => p.RequireAuthenticatedUser().AddAuthenticationSchemes(JwtBearerDefaults.AuthenticationScheme));
            options.AddPolicy("AssistAuth", p =>
            {
                // API-key identities pass only when Assist:AllowApiKey is true; other
                // authenticated identities always pass. The value is read on each check, so a
                // reloaded settings.json takes effect without a restart.
                p.RequireAuthenticatedUser();
                p.AddAuthenticationSchemes("Smart");
                p.RequireAssertion(context =>
                {
                    // The decision uses the identity's AuthenticationType, compared ignoring case
                    // with "ApiKey". It does not use the scheme name the selector returned.
                    var scheme = context.User.Identity?.AuthenticationType;
                    if (!string.Equals(scheme, "ApiKey", StringComparison.OrdinalIgnoreCase)) return true;
                    return builder.Configuration.GetValue<bool>("Assist:AllowApiKey");
                });
            });
            // Same pattern as AssistAuth but gated by Assist:AllowTasksApiKey, so task endpoints
            // can allow or refuse API keys separately.
            options.AddPolicy("AssistTasksAuth", p =>
            {
                p.RequireAuthenticatedUser();
                p.AddAuthenticationSchemes("Smart");
                p.RequireAssertion(context =>
                {
                    var scheme = context.User.Identity?.AuthenticationType;
                    if (!string.Equals(scheme, "ApiKey", StringComparison.OrdinalIgnoreCase)) return true;
                    return builder.Configuration.GetValue<bool>("Assist:AllowTasksApiKey");
                });
            });
            // Requires a JWT-authenticated user with an elevated role. An API key is never enough
            // for this policy.
            options.AddPolicy(
                "ElevatedJwtOnly",
                p => p.RequireAuthenticatedUser()
                      .RequireRole("moderator", "admin", "developer")
                      .AddAuthenticationSchemes(JwtBearerDefaults.AuthenticationScheme));

            // Endpoints with no authorization metadata of their own fall back to BothAuth, so they
            // need an authenticated user unless they opt out.
            options.FallbackPolicy = options.GetPolicy("BothAuth");
        });

        // Application Info / Start Time
        builder.Services.AddSingleton(new ApplicationInfo
        {
            ApplicationName = appName,
            BaseDirectory = AppContext.BaseDirectory,
            WebRootPath = AppContext.BaseDirectory,
            StartTime = DateTime.Now
        });

        // "Smart" is both the default authenticate and the default challenge scheme. It only
        // forwards, so the real work is done by ApiKey or JwtBearer.
        builder.Services.AddAuthentication(x =>
        {
            x.DefaultAuthenticateScheme = "Smart";
            x.DefaultChallengeScheme = "Smart";
        })
        .AddPolicyScheme("Smart", "Smart", options =>
        {
            // Checked in order. A Bearer header picks JWT when the token starts with "eyJ" and
            // ApiKey otherwise. Next, an X-Api-Key header picks ApiKey. Next, a non-empty
            // access_token query value not starting with "eyJ" picks ApiKey. Anything else goes to
            // JwtBearer. For example, "Bearer abc123" goes to ApiKey.
            options.ForwardDefaultSelector = ctx =>
            {
                var auth = ctx.Request.Headers.Authorization.ToString();

                if (!string.IsNullOrWhiteSpace(auth)
                    && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    // Removes the "Bearer " prefix by length and trims, so extra spaces after the
                    // prefix do not affect the eyJ test.
                    var token = auth["Bearer ".Length..].Trim();

                    if (token.StartsWith("eyJ", StringComparison.Ordinal))
                        return JwtBearerDefaults.AuthenticationScheme;

                    return "ApiKey";
                }

                if (ctx.Request.Headers.ContainsKey("X-Api-Key"))
                    return "ApiKey";

                // An access_token query value that starts with "eyJ" does not return here; it
                // falls through to the JwtBearer default below.
                if (ctx.Request.Query.TryGetValue("access_token", out var at))
                {
                    var atStr = at.ToString();
                    if (!string.IsNullOrWhiteSpace(atStr) && !atStr.StartsWith("eyJ"))
                        return "ApiKey";
                }

                return JwtBearerDefaults.AuthenticationScheme;
            };
        })
        .AddApiKey(options => { })
        .AddJwtBearer(x =>
        {
            // HTTPS is not required for metadata. SaveToken keeps the raw token in the
            // authentication properties after validation.
            x.RequireHttpsMetadata = false;
            x.SaveToken = true;
            // Signature, issuer, audience and lifetime are all checked. ClockSkew of 30 seconds
            // means a token is still accepted up to 30 seconds past its expiry. Role and name
            // claims use the standard ClaimTypes URIs, which is what RequireRole in the policies
            // above checks.
            x.TokenValidationParameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(key),
                ValidateIssuer = true,
                ValidIssuer = builder.Configuration["Jwt:Issuer"],
                ValidateAudience = true,
                ValidAudience = builder.Configuration["Jwt:Audience"],
                ValidateLifetime = true,
                ClockSkew = TimeSpan.FromSeconds(30),
                RoleClaimType = ClaimTypes.Role,
                NameClaimType = ClaimTypes.Name
            };
        });

        // SignalR is needed for OrdersHub, mapped at /orders/hub later.
        builder.Services.AddSignalR();

        // Variables compartidas y contexto por request
        builder.Services.AddSingleton(new PublicVariables
        {
            MsSqlConnectionString = builder.Configuration.GetConnectionString("MSSqlConnection"),
            DbHangConnectionString = builder.Configuration.GetConnectionString("FiscoCloudConnection"),
            MsSqlOpeConnectionString = builder.Configuration.GetConnectionString("MSSqlOpeConnection"),
            SqlOpeLic = builder.Configuration["Ope:OpeLic"] ?? "",
            PdvDbName = builder.Configuration["PdvDbName"],
            OrdersDbName = builder.Configuration["OrdersDbName"],
            PdvSalesDbName = builder.Configuration["PdvSalesDbName"],
            AssistDbName = builder.Configuration["AssistDbName"],
            AuthDbName = builder.Configuration["AuthDbName"],
            AssistEnabled = builder.Configuration.GetValue<bool>("Assist:Enabled"),
            ShowIpLogs = builder.Configuration.GetValue<bool>("ShowIpLogs"),
            DebugMode = builder.Configuration.GetValue<bool>("DebugMode"),
            LogToDb = builder.Configuration.GetValue<bool>("LogToDb"),
            Url = builder.Configuration["Url"],
            CacheDuration = cacheDuration,
            RootDataPath = rootDataPath
        });
        // Per-request context service; scoped, so it lives for a single request.
        builder.Services.AddScoped<IContextService, ContextService>();
        // StoreHoursOptions binds from the configuration root, not a section, so its properties
        // match top-level keys.
        builder.Services.Configure<StoreHoursOptions>(builder.Configuration);

        // Servicios de datos (GalsaTo)
        builder.Services.AddScoped<GalsaTo.Interfaces.PdvData.ICategories, GalsaTo.Services.PdvData.Categories>();
        builder.Services.AddScoped<GalsaTo.Interfaces.OnlineOrders.IBackendPdv, GalsaTo.Services.BackendPdvOnlineOrders>();
        builder.Services.AddScoped<GalsaTo.Interfaces.PdvData.IPlus, GalsaTo.Services.PlusOnlineOrders>();
        builder.Services.AddScoped<GalsaTo.Interfaces.PdvData.IEmployees, GalsaTo.Services.EmployeesOnlineOrders>();
        builder.Services.AddScoped<GalsaTo.Interfaces.OnlineOrders.IOrders, GalsaTo.Services.OnlineOrders.Orders>();
        builder.Services.AddScoped<GalsaTo.Interfaces.IDbOrdersOperations, GalsaTo.Services.DbOrdersOperations>();
        builder.Services.AddScoped<GalsaTo.Interfaces.Kds.IKitchenDisplayOrders, GalsaTo.Services.KitchenDisplayOrders>();
        builder.Services.AddScoped<GalsaTo.Interfaces.PdvData.IUploadDataService, GalsaTo.Services.PdvData.UploadDataService>();
        builder.Services.AddScoped<GalsaTo.Interfaces.PdvData.ITables, GalsaTo.Services.TablesOnlineOrders>();
        // Scoped services used by Hangfire jobs and maintenance work get a fresh instance for each
        // scope.
        builder.Services.AddScoped<ICleanupLogsHangfire, CleanupLogsHangfire>();
        builder.Services.AddScoped<IUpdateApp, UpdateApp>();
        builder.Services.AddScoped<IAssistScheduledExecutableService, AssistScheduledExecutableService>();

        builder.Services.AddHttpClient();
        builder.Services.AddSingleton<SqlNotifier>();
        builder.Services.ConfigureCors(builder.Configuration);


        // A single queue for the whole app, built with 10000 and
        // BoundedChannelFullMode.DropOldest. That channel mode discards the oldest waiting item
        // instead of making the writer wait when the queue is full.
        builder.Services.AddSingleton<IAuditQueue>(a => new AuditQueue(10000, BoundedChannelFullMode.DropOldest));

        builder.Services.AddCors();
        // A factory registration so the worker receives the builder's IConfiguration instance
        // along with resolved services.
        builder.Services.AddHostedService(sp => new PdvCdxVoidOutboxWorker(
            sp.GetRequiredService<IHttpClientFactory>(),
            builder.Configuration,
            sp.GetRequiredService<ILogger<PdvCdxVoidOutboxWorker>>(),
            sp.GetRequiredService<PublicVariables>()));

        builder.Services.AddScoped<IAuditLogService, AuditLogService>();
        builder.Services.AddScoped<IAuthService, AuthService>();
        builder.Services.AddScoped<GalsaTo.Interfaces.IDbAuthOperations, GalsaTo.Services.DbAuthOperations>();
        builder.Services.AddScoped<GalsaTo.Interfaces.ASSIST.IDbAssistOperations, GalsaTo.Services.DbAssistOperations>();
        // One readiness state shared by the initialization service, the health check and the
        // post-start task below.
        builder.Services.AddSingleton<StartupInitializationState>();
        builder.Services.AddHostedService<StartupInitializationService>();
        builder.Services.AddHostedService<AuditWriterService>();
        builder.Services.AddTransient<AuditEnqueueMiddleware>();
        // Options setups run in registration order: first the Audit section is bound, then the
        // action below fills in defaults.
        builder.Services.Configure<AuditOptions>(builder.Configuration.GetSection("Audit"));

        builder.Services.Configure<AuditOptions>(options =>
        {
            // Null arrays from binding become empty, so the length checks below never see null.
            options.IgnorePaths ??= Array.Empty<string>();
            options.IgnoreUserAgents ??= Array.Empty<string>();

            // Configured IgnorePaths win. The built-in path list is used only when the Audit
            // section gives none.
            if (options.IgnorePaths.Length == 0 && apiKeyIgnorePaths.Length > 0)
                options.IgnorePaths = apiKeyIgnorePaths;

            // With no configured user agents, one default uptime-monitor agent is ignored.
            if (options.IgnoreUserAgents.Length == 0)
                options.IgnoreUserAgents = ["Uptime-Kuma"];
        });

        // ValidateOnBuild makes builder.Build() throw if any registration cannot be resolved.
        // ValidateScopes throws when a scoped service is resolved from the root provider, which is
        // why IAuthService is read through a scope below.
        builder.Host.UseDefaultServiceProvider(options =>
        {
            options.ValidateScopes = true;
            options.ValidateOnBuild = true;
        });

        // The forwarded client IP, host and scheme replace the connection values. By default the
        // middleware trusts these headers only from loopback proxies.
        builder.Services.Configure<ForwardedHeadersOptions>(options =>
        {
            options.ForwardedHeaders =
                ForwardedHeaders.XForwardedFor |
                ForwardedHeaders.XForwardedHost |
                ForwardedHeaders.XForwardedProto;
        });
        // The health check registered as "startup" is what /health reports.
        builder.Services.AddHealthChecks().AddCheck<SolviRo.Health.AppHealthCheck>("startup");
        builder.Services.AddResponseCaching();

        // Configure Response Compression
        builder.Services.AddResponseCompression(options =>
        {
            // Brotli is listed before Gzip, so it is preferred when the client accepts both. The
            // MIME list replaces the default one.
            options.EnableForHttps = true;
            options.Providers.Add<BrotliCompressionProvider>();
            options.Providers.Add<GzipCompressionProvider>();
            options.MimeTypes = new[]
            {
                "text/plain", "text/css", "application/javascript", "text/html",
                "application/xml", "text/xml", "application/json", "image/svg+xml"
            };
        });

        // Hangfire connection string
        string? hangfireConnectionString = builder.Configuration.GetConnectionString("FiscoCloudConnection");
        // Hangfire's internal logging goes to the Serilog logger configured above.
        Hangfire.Logging.LogProvider.SetCurrentLogProvider(new Hangfire.Logging.LogProviders.SerilogLogProvider());

        // Defaults to 30 minutes when Audit:CleanupTimeoutMinutes is not set. Endpoints opt in
        // with the "LongMaintenance" policy name. Request timeouts are not enforced while a
        // debugger is attached.
        int auditCleanupTimeoutMinutes = builder.Configuration.GetValue("Audit:CleanupTimeoutMinutes", 30);
        builder.Services.AddRequestTimeouts(options =>
        {
            // Long-running maintenance tasks (e.g., many ODBC statements) may exceed 30 minutes.
            options.AddPolicy("LongMaintenance", TimeSpan.FromMinutes(auditCleanupTimeoutMinutes));
        });

        // Listens on every IPv4 interface at httpPort. A null MaxRequestBodySize removes Kestrel's
        // body-size limit for all requests.
        builder.WebHost.ConfigureKestrel(options =>
        {
            options.Listen(IPAddress.Any, httpPort);
            options.Limits.MaxRequestBodySize = null;
        });

        // Configure Hangfire storage only if we have a valid connection string
        if (!string.IsNullOrEmpty(hangfireConnectionString))
        {
            // Failed jobs retry up to 3 times, after 10, 30 and 60 seconds, and are then deleted,
            // not left in the failed list. The server polls the SQL queue every 30 seconds, so a
            // new job can wait that long before it starts.
            builder.Services.AddHangfire(configuration =>
            {
                _ = configuration
                    .SetDataCompatibilityLevel(CompatibilityLevel.Version_180)
                    .UseSimpleAssemblyNameTypeSerializer()
                    .UseRecommendedSerializerSettings()
                    .UseSqlServerStorage(hangfireConnectionString, new Hangfire.SqlServer.SqlServerStorageOptions
                    {
                        CommandBatchMaxTimeout = TimeSpan.FromMinutes(5),
                        SlidingInvisibilityTimeout = TimeSpan.FromMinutes(5),
                        QueuePollInterval = TimeSpan.FromSeconds(30),
                        UseRecommendedIsolationLevel = true,
                        DisableGlobalLocks = true
                    })
                    .UseSerilogLogProvider()
                .UseFilter(new Hangfire.AutomaticRetryAttribute
                {
                    // Aumentando número de tentativas para maior resiliência
                    Attempts = 3,
                    DelaysInSeconds = new int[] { 10, 30, 60 }, // Delay entre as tentativas
                    OnAttemptsExceeded = AttemptsExceededAction.Delete // Quando o número máximo de tentativas for atingido, excluir o job
                });
            });
            // The processing server is only registered when storage is configured.
            builder.Services.AddHangfireServer();
        }

        // HealthCheckUI
        int healthChecksUiInterval = 5;
        // HealthChecks UI polls hUrl every healthChecksUiInterval seconds (5) and stores its
        // history in sqldb.db under rootDataPath.
        builder.Services
            .AddHealthChecksUI(options =>
        {
            options.AddHealthCheckEndpoint("Healthcheck API", hUrl); // map health check api
                options.SetEvaluationTimeInSeconds(healthChecksUiInterval);
        })
        .AddSqliteStorage("Data Source=" + Path.Combine(rootDataPath, "sqldb.db"));

        // One API client instance is shared by every caller.
        builder.Services.AddSingleton<IPdvApiClient, PdvApiClient>();

        // With ValidateOnBuild set, a missing dependency in any registration above fails here,
        // before anything runs.
        var app = builder.Build();
        // SqlNotifier pushes KDS order changes to OrdersHub once startup initialization has set up the databases.
        app.Lifetime.ApplicationStarted.Register(() => _ = Task.Run(async () =>
        {
            // Runs after the server has started, on a thread-pool task so it does not block
            // startup. It waits for initialization, or for the stopping token. If initialization
            // did not succeed it returns without starting notifications, so readiness is only
            // marked after Start.
            var startupState = app.Services.GetRequiredService<StartupInitializationState>();
            await startupState.WaitForInitializationCompletionAsync(app.Lifetime.ApplicationStopping);
            if (!startupState.IsReady) return;
            app.Services.GetRequiredService<SqlNotifier>().Start();
            startupState.MarkSqlDependencyReady();
        }));

        // Prepare legacy DLL with API key from vault
        using (var scope = app.Services.CreateScope())
        {
            // IAuthService is scoped, and ValidateScopes forbids resolving it from app.Services
            // directly, so a temporary scope is created. The first call's Message is the input to
            // the second, and the second call's Message is stored in a static field used for the
            // rest of the process.
            var secrets = scope.ServiceProvider.GetRequiredService<SolviRo.Interfaces.IAuthService>();
            // chave de autenticação da tabela sci WHERE CODIGO = '1042'
            var apiKeyFromDb = await secrets.GetApiKeyAsync();
            var chaveFromDb = await secrets.ChaveparaAutenticarAsync(apiKeyFromDb.Message);
            PublicVariables.SetApiKey(chaveFromDb.Message);
        }

        // Must run first so the proxy's client IP, host and scheme are in place before logging and
        // HTTPS redirection read them.
        app.UseForwardedHeaders();
        app.UseMiddleware<TraceIdMiddleware>();
        app.UseTimeActionFilter();

        // Properties pushed here flow through the rest of this request's async call chain, so
        // downstream log events carry the user agent and the redacted query.
        app.Use(async (context, next) =>
        {
            context.Request.Headers.TryGetValue("User-Agent", out var userAgent);
            Serilog.Context.LogContext.PushProperty("UserAgent", userAgent.ToString());

            // Adiciona a query string se existir
            if (context.Request.QueryString.HasValue)
            {
                // The query is redacted before it enters the log context, so an access_token value
                // never appears in event properties.
                Serilog.Context.LogContext.PushProperty("RequestQuery", RedactQuery(context.Request.QueryString.Value));
            }

            await next();
        });

        // Health check endpoints
        app.MapHealthChecks("/health", new()
        {
            AllowCachingResponses = false
        });

        // Configure the HTTP request pipeline.
        if (Debugger.IsAttached)
        {
            // Under a debugger, HTTPS redirection is skipped completely.
            app.Urls.Add("http://+:" + httpPort); // Adiciona HTTP
        }
        else
        {
            // Outside the debugger, every path except /health is redirected to HTTPS, so
            // plain-HTTP health probes still get an answer.
            app.UseWhen(
                context => !context.Request.Path.StartsWithSegments("/health"),
                b => b.UseHttpsRedirection());
        }

        // Read once, so choosing between the two templates needs a restart.
        bool showIpLogs = app.Services.GetRequiredService<PublicVariables>().ShowIpLogs;
        app.UseSerilogRequestLogging(options =>
        {
            if (showIpLogs)
                options.MessageTemplate = "{ClientIp} {RequestScheme} {RequestMethod} {RequestPath}{RequestQuery} responded {StatusCode} in {Elapsed:0.0000} ms{LogExtra}, SessionID: {Guid}, RequestHost: {RequestHost}, UserAgent: {UserAgent}".TrimEnd();
            else
                options.MessageTemplate = "{RequestScheme} {RequestMethod} {RequestPath}{RequestQuery} responded {StatusCode} in {Elapsed:0.0000} ms{LogExtra}, SessionID: {Guid}, RequestHost: {RequestHost}, UserAgent: {UserAgent}".TrimEnd();

            // Every request-completion event is logged at Information, even for 5xx responses.
            // These events therefore never reach the Error-only file sink.
            options.GetLevel = (httpContext, elapsed, ex) => LogEventLevel.Information;

            options.EnrichDiagnosticContext = (diagnosticContext, httpContext) =>
            {
                // The raw X-Forwarded-For value wins when present and may hold a comma list of
                // hops. Otherwise the socket address is converted to IPv4 form, and "unknown" is
                // used when there is none.
                var forwardedFor = httpContext.Request.Headers["X-Forwarded-For"].FirstOrDefault();
                var clientIp = string.IsNullOrWhiteSpace(forwardedFor) ? httpContext.Connection.RemoteIpAddress?.MapToIPv4().ToString() : forwardedFor;
                diagnosticContext.Set("ClientIp", clientIp ?? "unknown");
                diagnosticContext.Set("UserAgent", httpContext.Request.Headers["User-Agent"].FirstOrDefault() ?? "unknown");
                diagnosticContext.Set("RequestHost", httpContext.Request.Host.Value?.Trim('"') ?? string.Empty);
                diagnosticContext.Set("RequestScheme", httpContext.Request.Scheme.ToUpperInvariant());
                diagnosticContext.Set("Guid", httpContext.TraceIdentifier);

                // Quotes are trimmed from path and host. The query is redacted again here because
                // this property, not the one pushed earlier, fills {RequestQuery} in the template.
                var rawPath = httpContext.Request.Path.HasValue ? httpContext.Request.Path.Value!.Trim('"') : string.Empty;
                diagnosticContext.Set("RequestPath", rawPath ?? "");

                var rawQuery = httpContext.Request.QueryString.HasValue ? RedactQuery(httpContext.Request.QueryString.Value!.Trim('"')) : string.Empty;
                diagnosticContext.Set("RequestQuery", rawQuery ?? "");

                // LogExtra is always set, either to ", SalesDate: <value>" or to empty, so the
                // template's {LogExtra} placeholder is always filled.
                if (httpContext.Request.Headers.TryGetValue("x-salesdate", out var customHeaderValue) && !string.IsNullOrWhiteSpace(customHeaderValue.ToString()))
                {
                    diagnosticContext.Set("SalesDate", customHeaderValue.ToString());
                    diagnosticContext.Set("LogExtra", $", SalesDate: {customHeaderValue}");
                }
                else
                {
                    diagnosticContext.Set("LogExtra", string.Empty);
                }
            };
        });

        app.Use(async (httpContext, next) =>
        {
            // Checked on every request, so turning MaintenanceMode on in reloaded configuration
            // answers 503 right away, /health included. Because request logging is added earlier,
            // these 503s are still logged.
            if (builder.Configuration.GetValue<bool>("MaintenanceMode"))
            {
                httpContext.Response.StatusCode = 503;
                await httpContext.Response.WriteAsync("Service is undergoing maintenance. Please try again later.");
            }
            else
            {
                await next();
            }
        });

        // Static files are served before routing and authentication, so they need no credentials.
        app.UseStaticFiles();
        app.UseRouting();
        // CORS comes after routing and before output caching and authentication, so preflight
        // requests are answered before any auth check. The "CorsPolicy" name must match a policy
        // added by ConfigureCors.
        app.UseCors("CorsPolicy");
        app.UseOutputCache();
        app.UseResponseCaching();

        // Configure Response Compression
        app.UseResponseCompression();

        // Audit enqueueing sits between authentication and authorization, so it sees the
        // authenticated user even for requests that authorization later rejects.
        app.UseAuthentication();
        app.UseMiddleware<AuditEnqueueMiddleware>();
        app.UseAuthorization();
        app.UseMiddleware<ModuleAccessControlMiddleware>();
        app.UseMiddleware<StoreHoursMiddleware>();
        // Request timeouts come after routing so they can read each endpoint's timeout policy.
        app.UseRequestTimeouts();

        // Both "/" and "/index" send a temporary (302) redirect to the Scalar page, with any path
        // base kept.
        app.MapGet("/", context =>
        {
            var pathBase = context.Request.PathBase.HasValue ? context.Request.PathBase.Value : string.Empty;
            context.Response.Redirect($"{pathBase}/scalar", false);
            return Task.CompletedTask;
        });

        app.MapGet("/index", context =>
        {
            var pathBase = context.Request.PathBase.HasValue ? context.Request.PathBase.Value : string.Empty;
            context.Response.Redirect($"{pathBase}/scalar", false);
            return Task.CompletedTask;
        });

        app.MapControllers();
        app.MapHub<OrdersHub>("/orders/hub");

        // Scalar UI
        string openApiDocumentRoute = "/openapi/{documentName}.{format}";
        string? scheme = null;
        string basePath = string.Empty;
        string UIPath = "/ui";

        // The OpenAPI JSON is served at routes such as /openapi/v1.json, and Scalar reads the same
        // pattern.
        app.MapOpenApi(openApiDocumentRoute);
        app.MapScalarApiReference((options, httpContext) =>
        {
            options.Title = "Sistemas Jalsanix WebAPI (v1)";
            options.WithOpenApiRoutePattern(openApiDocumentRoute);
            options.SortTagsAlphabetically();
            options.EnablePersistentAuthentication();
            options.ForceDarkMode();
            options.EnableDarkMode();
            options.AddApiKeyAuthentication("ApiKey", apiKey => { /* default header name is fine */ });
            options.AddPreferredSecuritySchemes("ApiKey");

            // Force base URL based on current request (scheme://host/path-base)
            var host = httpContext?.Request.Host.Value;
            var requestScheme = scheme ?? httpContext?.Request.Scheme ?? "https";
            if (!string.IsNullOrEmpty(host))
            {
                options.WithBaseServerUrl($"{requestScheme}://{host}{basePath}");
            }

        });

        // The UI is served at /ui and calls its API relative to that page.
        app.UseHealthChecksUI(delegate (Options options)
        {
            options.UIPath = UIPath;
            options.UseRelativeApiPath = true;
        });


        // Custom Hangfire Dashboard Filter
        var dashboardAuthFilter = new PublicDashboardAuthorizationFilter();
        // AppPath is the dashboard's back link. With basePath empty it becomes
        // "/SolviRo_WindowsServiceWebApi/docs". IsReadOnlyFunc returning false leaves job actions
        // such as retry and delete enabled for whoever passes the filter.
        var dashboardOptions = new DashboardOptions
        {
            DashboardTitle = "Sistemas SolviRo - Hangfire Dashboard",
            AppPath = $"{basePath}/{windowsServiceName}WebApi/docs",
            Authorization = new[] { dashboardAuthFilter }, // Public Dashboard only accessible through bearer token within header
            IsReadOnlyFunc = context => false,
            StatsPollingInterval = 5000,
            DisplayStorageConnectionString = false
        };


        // Register Hangfire dashboard endpoint
        string DashboardPath = string.IsNullOrWhiteSpace(basePath)
            ? "/MonitoringTask"
            : $"{basePath}/MonitoringTask".Replace("//", "/");
        // basePath is empty, so the dashboard is at "/MonitoringTask". With a base path, the
        // Replace call collapses a doubled slash such as "/x//MonitoringTask".
        app.UseHangfireDashboard(DashboardPath, dashboardOptions);

        if (Debugger.IsAttached)
        {
            // Under a debugger, the default browser is opened at the HTTP root, which redirects to
            // /scalar.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "http://localhost:" + httpPort,
                UseShellExecute = true
            });
        }

        // Setting Cancel stops the runtime from ending the process immediately on Ctrl+C or
        // Ctrl+Break.
        Console.CancelKeyPress += (sender, e) =>
        {
            e.Cancel = true;
        };

        // Blocks until the host shuts down.
        app.Run();

    }

    /// <summary>
    /// Masks the access_token value of a query string before it is logged.
    /// </summary>
    /// <param name="query">The query string.</param>
    private static string RedactQuery(string? query)
    {
        // Null becomes an empty string, and an empty string is returned unchanged.
        if (string.IsNullOrEmpty(query))
            return query ?? string.Empty;

        // Case-insensitive, and every match is replaced. "?access_token=abc&x=1" becomes
        // "?access_token=***&x=1"; the value stops at the next '&' or the end of the string.
        return Regex.Replace(query, "(?i)(access_token=)[^&]*", "$1***");
    }

}
