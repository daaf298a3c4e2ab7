// Stands in for the Sollarel cloud services that the 010 client (Lantedor.Sollarel.Mobile.Core) calls:
// the locator service, the STS token endpoint, portal V2, the mobile push front-end and the notification
// filter service. One small web server on 127.0.0.1 serves them all; the locator hands out its own address.
//
// Start:  dotnet run --project stubs/SollarelCloud -- [--port N] [--data FILE]
//         (or SOLLAREL_CLOUD_PORT / SOLLAREL_CLOUD_DATA; default port 5080, 0 picks a free one; default data
//         file data/cloud.json beside the program). It prints "Listening on http://127.0.0.1:PORT/".
//
// Data file (JSON, names case-insensitive): tokenLifetimeSeconds; stsClients [{clientId, clientSecret}];
// locatorResources [resource names the locator knows]; persons [{personId, email, mobileKey, displayName,
// enabled (default true), users [{userId, userName, role "client"|"integrator", accountId (the user's own
// site), isActive, lastLogonDate, clientAccounts [account ids the user may reach]}]}]; accounts [{accountId,
// accountName, cameraCount, isAccessibleByParentAccount, suspended, securityCenter {mobileServer, port,
// userName, password}}]; notificationServiceAvailable (false: the filter service answers 503);
// notificationFeatures {name: bool}; notificationSourceEventTypes; notificationDestinationType;
// schedules [{email, entityId, sourceEventType, alwaysEnabled, schedules [{days, startTime, endTime, isEnabled}]}].
// State (tokens, push registrations, schedules, last logon dates) is kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Lantedor.Stubs.SollarelCloud
{
    public static class Program
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = null,
            Converters = { new JsonStringEnumConverter() }
        };

        private static readonly object Lock = new object();
        private static CloudData Data;
        private static readonly Dictionary<string, (Person Person, DateTime Expires)> Tokens = new Dictionary<string, (Person, DateTime)>();
        private static readonly Dictionary<string, Registration> Registrations = new Dictionary<string, Registration>();
        private static readonly Dictionary<string, Schedule> Schedules = new Dictionary<string, Schedule>();

        public static async Task<int> Main(string[] args)
        {
            string Arg(string name, string env, string fallback)
            {
                var i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(env) ?? fallback;
            }
            var port = int.Parse(Arg("--port", "SOLLAREL_CLOUD_PORT", "5080"));
            var dataFile = Arg("--data", "SOLLAREL_CLOUD_DATA", Path.Combine(AppContext.BaseDirectory, "data", "cloud.json"));
            Data = JsonSerializer.Deserialize<CloudData>(File.ReadAllText(dataFile), JsonOptions);
            foreach (var s in Data.Schedules)
                Schedules[ScheduleKey(s.Email, s.EntityId, s.SourceEventType)] = s;

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            app.Use(async (ctx, next) =>
            {
                await next();
                Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
            });
            MapLocatorAndSts(app);
            MapPortal(app);
            MapPush(app);
            MapNotificationFilter(app);

            await app.StartAsync();
            Console.WriteLine($"Sollarel cloud stand-in, data {dataFile}");
            Console.WriteLine($"Listening on {app.Urls.First().Replace("localhost", "127.0.0.1")}/");
            await app.WaitForShutdownAsync();
            return 0;
        }

        private static void MapLocatorAndSts(WebApplication app)
        {
            // Every known resource is served by this same program, at its root.
            app.MapGet("/api/v1/public/Services/{provider}", (HttpContext ctx, string provider) =>
            {
                var query = ctx.Request.Query;
                string resource = query["ResourceName"];
                if (string.IsNullOrEmpty(resource) || !string.Equals(query["ProviderName"], provider, StringComparison.OrdinalIgnoreCase))
                    return Results.Text("ProviderName and ResourceName are required.", statusCode: 400);
                var known = query["ServiceName"] == "baseurl" && query["Accessibility"] == "public"
                    && Data.LocatorResources.Contains(resource, StringComparer.OrdinalIgnoreCase);
                var value = $"http://127.0.0.1:{ctx.Connection.LocalPort}/";
                return Json(known ? new[] { new { IsPublic = true, Name = "baseurl", ResourceName = resource, Value = value } } : Array.Empty<object>());
            });

            app.MapPost("/connect/token", async (HttpContext ctx) =>
            {
                var form = QueryHelpers.ParseQuery(await Body(ctx.Request));
                string FormField(string key) => form.TryGetValue(key, out var v) ? v.ToString() : null;
                if (!Data.StsClients.Any(c => c.ClientId == FormField("client_id") && c.ClientSecret == FormField("client_secret")))
                    return Json(new { error = "invalid_client" }, 401);
                if (FormField("grant_type") != "mobilekey")
                    return Json(new { error = "unsupported_grant_type" }, 400);
                var person = FindPerson(FormField("username"), FormField("mobilekey"));
                if (person == null || !person.Enabled)
                    return Json(new { error = "invalid_grant", error_description = "Unknown e-mail address or mobile key." }, 400);
                var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                lock (Lock)
                    Tokens[token] = (person, DateTime.UtcNow.AddSeconds(Data.TokenLifetimeSeconds));
                return Json(new { access_token = token, expires_in = Data.TokenLifetimeSeconds, token_type = "Bearer" });
            });
        }

        private static void MapPortal(WebApplication app)
        {
            app.MapPost("/api/MobileAppsV2/Clients/{command}", async (HttpContext ctx, string command) =>
            {
                var person = PortalPerson(ctx.Request, out var refused);
                if (refused != null)
                    return refused;
                var field = await Fields(ctx.Request);
                if (field == null)
                    return Results.Text("Malformed request body.", statusCode: 400);
                int? page = Int(field("Page")), size = Int(field("PageSize"));
                if (page < 1 || size < 1)
                    return Results.Text("Page and PageSize start at 1.", statusCode: 400);
                lock (Lock)
                {
                    switch (command.ToLowerInvariant())
                    {
                        case "getclientaccounts":
                            return ClientAccounts(person, Int(field("UserId")), page ?? 1, size ?? 10);
                        case "getusersites":
                            var users = person.Users.Skip(((page ?? 1) - 1) * (size ?? 10)).Take(size ?? 10);
                            return Xml(new XElement("GetUserSitesResponseModel",
                                new XElement("Total", person.Users.Count),
                                new XElement("UserSites", users.Select(u => new XElement("MobileUserSitesModel",
                                    new XElement("AccountId", u.AccountId),
                                    new XElement("AccountName", FindAccount(u.AccountId)?.AccountName),
                                    new XElement("IsAccountSuspended", FindAccount(u.AccountId)?.Suspended == true),
                                    new XElement("IsActive", u.IsActive),
                                    u.LastLogonDate == null ? null : new XElement("LastLogonDate", u.LastLogonDate.Value),
                                    new XElement("PersonId", person.PersonId),
                                    new XElement("UserId", u.UserId),
                                    new XElement("UserName", u.UserName),
                                    new XElement("UserRole", u.Role))))));
                        case "getsecuritycentercredential":
                            var (user, account, denied) = Reach(person, Int(field("UserId")), Int(field("AccountId")));
                            if (denied != null)
                                return denied;
                            if (account.SecurityCenter == null)
                                return Results.Text("This account has no Security Center.", statusCode: 404);
                            var sc = account.SecurityCenter;
                            return Xml(new XElement("GetSecurityCenterCredentialApiResponseModel", new XElement("SecurityCenterCredential",
                                new XElement("MobileServer", sc.MobileServer), new XElement("Password", sc.Password),
                                new XElement("Port", sc.Port), new XElement("UserName", sc.UserName))));
                        default:
                            return Results.Text($"Unknown command {command}.", statusCode: 404);
                    }
                }
            });

            app.MapPost("/api/MobileAppsV2/Clients/GetClientAccounts/{accountId:int}", (HttpContext ctx, int accountId) =>
            {
                var person = PortalPerson(ctx.Request, out var refused);
                if (refused != null)
                    return refused;
                lock (Lock)
                {
                    var (user, account, denied) = Reach(person, person.Users.FirstOrDefault(u => u.ClientAccounts.Contains(accountId))?.UserId, accountId);
                    return denied ?? Xml(new XElement("GetClientAccountByIdApiResponseModel",
                        AccountModel("ClientAccount", account, user), UserModel("UserInformation", person, user)));
                }
            });

            // A logon into an account is recorded as the last logon of the person's users that reach it.
            app.MapPost("/api/account/trace/{activity}", async (HttpContext ctx, string activity) =>
            {
                var person = PortalPerson(ctx.Request, out var refused);
                if (refused != null)
                    return refused;
                var field = await Fields(ctx.Request);
                if (field == null || !string.Equals(activity, "logon", StringComparison.OrdinalIgnoreCase))
                    return Results.Text("Unknown activity or malformed body.", statusCode: 400);
                lock (Lock)
                {
                    var accountId = Int(field("AccountId"));
                    var (_, account, denied) = Reach(person, person.Users.FirstOrDefault(u => u.ClientAccounts.Contains(accountId ?? 0))?.UserId, accountId);
                    if (denied != null)
                        return denied;
                    foreach (var u in person.Users.Where(u => u.ClientAccounts.Contains(account.AccountId)))
                        u.LastLogonDate = DateTime.UtcNow;
                    Console.WriteLine($"trace: {person.Email} {activity} account {account.AccountId} ({field("AccountName")})");
                    return Xml(new XElement("TraceAccountActivityApiResponseModel"));
                }
            });
        }

        private static void MapPush(WebApplication app)
        {
            app.MapGet("/api/v1/deviceregistration", (HttpContext ctx) =>
            {
                var person = BearerPerson(ctx);
                if (person == null)
                    return Results.StatusCode(401);
                lock (Lock)
                    return Json(Registrations.Values.Where(r => r.Owner == person).ToList());
            });

            app.MapPost("/api/v1/deviceregistration", Task<IResult> (HttpContext ctx) => SaveRegistration(ctx, null));
            app.MapPut("/api/v1/deviceregistration/{id}", (HttpContext ctx, string id) => SaveRegistration(ctx, id));

            app.MapDelete("/api/v1/deviceregistration/{id}", (HttpContext ctx, string id) =>
            {
                var person = BearerPerson(ctx);
                if (person == null)
                    return Results.StatusCode(401);
                lock (Lock)
                {
                    if (!Registrations.TryGetValue(id, out var registration) || registration.Owner != person)
                        return Results.Text("No such device registration.", statusCode: 404);
                    Registrations.Remove(id);
                    return Json(registration);
                }
            });
        }

        private static async Task<IResult> SaveRegistration(HttpContext ctx, string id)
        {
            var person = BearerPerson(ctx);
            if (person == null)
                return Results.StatusCode(401);
            var body = await Read<Registration>(ctx.Request);
            if (body == null || (body.Platform != "Gcm" && body.Platform != "Apns") || string.IsNullOrEmpty(body.PushChannel))
                return Results.Text("Platform (Gcm or Apns) and PushChannel are required.", statusCode: 400);
            lock (Lock)
            {
                if (id != null && (!Registrations.TryGetValue(id, out var old) || old.Owner != person))
                    return Results.Text("No such device registration.", statusCode: 404);
                body.DeviceRegistrationId = id ?? Guid.NewGuid().ToString("N");
                body.Owner = person;
                Registrations[body.DeviceRegistrationId] = body;
                return Json(body, id == null ? 201 : 200);
            }
        }

        private static void MapNotificationFilter(WebApplication app)
        {
            app.MapGet("/api/v1/features", (HttpContext ctx) =>
                FilterService(ctx, out var person) ?? Json(new { FeatureFlags = Data.NotificationFeatures }));

            app.MapGet("/api/v1/schedules/{entityId:guid}/{sourceEventType}", (HttpContext ctx, Guid entityId, string sourceEventType) =>
            {
                var refused = FilterService(ctx, out var person) ?? EventType(ref sourceEventType);
                if (refused != null)
                    return refused;
                lock (Lock)
                    return Schedules.TryGetValue(ScheduleKey(person.Email, entityId, sourceEventType), out var stored)
                        ? ScheduleResult(stored)
                        : Results.Text("No schedule is stored for this entity.", statusCode: 404);
            });

            // Enabled windows that share a day may not overlap: such a change is refused with 409.
            app.MapPut("/api/v1/schedules/{entityId:guid}/{sourceEventType}", async (HttpContext ctx, Guid entityId, string sourceEventType) =>
            {
                var refused = FilterService(ctx, out var person) ?? EventType(ref sourceEventType);
                if (refused != null)
                    return refused;
                var schedule = await Read<Schedule>(ctx.Request);
                if (schedule == null || (schedule.EntityId != Guid.Empty && schedule.EntityId != entityId))
                    return Results.Text("The schedule is malformed or names another entity.", statusCode: 400);
                var windows = schedule.Schedules ??= new List<Window>();
                if (windows.Any(w => w.Days == null || w.Days.Count == 0 || w.StartTime < TimeSpan.Zero || w.StartTime >= w.EndTime || w.EndTime > TimeSpan.FromDays(1)))
                    return Results.Text("Each schedule needs days and a start time before its end time.", statusCode: 400);
                var enabled = windows.Where(w => w.IsEnabled).ToList();
                if (enabled.Any(a => enabled.Any(b => a != b && a.Days.Intersect(b.Days).Any() && a.StartTime < b.EndTime && b.StartTime < a.EndTime)))
                    return Results.Text("Enabled schedules overlap on the same day.", statusCode: 409);
                schedule.Email = person.Email;
                schedule.EntityId = entityId;
                schedule.SourceEventType = sourceEventType;
                lock (Lock)
                    Schedules[ScheduleKey(person.Email, entityId, sourceEventType)] = schedule;
                return ScheduleResult(schedule);
            });
        }

        private static IResult ClientAccounts(Person person, int? userId, int page, int size)
        {
            // Without a user id, every account the person reaches is listed, under the person's first user.
            var users = person.Users.Where(u => userId == null || u.UserId == userId).ToList();
            if (users.Count == 0)
                return Results.Text("This user is not yours.", statusCode: 403);
            var accounts = users.SelectMany(u => u.ClientAccounts.Select(id => (User: u, Account: FindAccount(id))))
                .Where(x => x.Account != null).DistinctBy(x => x.Account.AccountId).ToList();
            return Xml(new XElement("GetClientAccountsApiResponseModel",
                UserModel("Account", person, users[0]),
                new XElement("ClientAccounts", accounts.Skip((page - 1) * size).Take(size).Select(x => AccountModel("MobileClientAccountModel", x.Account, x.User))),
                new XElement("Total", accounts.Count)));
        }

        private static (PortalUser, Account, IResult) Reach(Person person, int? userId, int? accountId)
        {
            var user = person.Users.FirstOrDefault(u => u.UserId == userId);
            var account = FindAccount(accountId ?? 0);
            if (account == null)
                return (null, null, Results.Text("No such account.", statusCode: 404));
            if (user == null || !user.ClientAccounts.Contains(account.AccountId))
                return (null, null, Results.Text("You have no access to this account.", statusCode: 403));
            if (account.Suspended)
                return (null, null, Results.Text($"The account {account.AccountName} is suspended.", statusCode: 403));
            return (user, account, null);
        }

        private static XElement UserModel(string name, Person person, PortalUser user) =>
            new XElement(name, new XElement("DisplayName", person.DisplayName), new XElement("UserId", user.UserId), new XElement("UserRole", user.Role));

        private static XElement AccountModel(string name, Account account, PortalUser user) =>
            new XElement(name,
                new XElement("AccountId", account.AccountId),
                new XElement("AccountName", account.AccountName),
                new XElement("CameraCount", account.CameraCount),
                new XElement("IsAccessibleByParentAccount", account.IsAccessibleByParentAccount),
                new XElement("MobileServer", account.SecurityCenter?.MobileServer),
                new XElement("Password", account.SecurityCenter?.Password),
                new XElement("Port", account.SecurityCenter?.Port ?? 0),
                new XElement("UserName", account.SecurityCenter?.UserName),
                new XElement("UserRole", user.Role));

        private static IResult ScheduleResult(Schedule s) => Json(new
        {
            s.AlwaysEnabled,
            DestinationType = Data.NotificationDestinationType,
            s.EntityId,
            s.Schedules,
            s.SourceEventType
        });

        private static IResult FilterService(HttpContext ctx, out Person person)
        {
            person = BearerPerson(ctx);
            if (person == null)
                return Results.StatusCode(401);
            return Data.NotificationServiceAvailable ? null : Results.Text("The notification service is unavailable.", statusCode: 503);
        }

        private static IResult EventType(ref string sourceEventType)
        {
            var type = sourceEventType;
            sourceEventType = Data.NotificationSourceEventTypes.FirstOrDefault(t => string.Equals(t, type, StringComparison.OrdinalIgnoreCase));
            return sourceEventType == null ? Results.Text($"Unknown source event type {type}.", statusCode: 400) : null;
        }

        private static string ScheduleKey(string email, Guid entityId, string sourceEventType) =>
            $"{email.ToLowerInvariant()}|{entityId:D}|{sourceEventType.ToLowerInvariant()}";

        /// <summary>The portal knows the person by basic credentials: the e-mail address and the mobile key.</summary>
        private static Person PortalPerson(HttpRequest request, out IResult refused)
        {
            Person person = null;
            string header = request.Headers.Authorization;
            if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                    var colon = pair.IndexOf(':');
                    if (colon > 0)
                        person = FindPerson(pair.Substring(0, colon), pair.Substring(colon + 1));
                }
                catch (FormatException)
                {
                }
            }
            refused = person == null ? Results.Text("Invalid e-mail address or mobile key.", statusCode: 401)
                : !person.Enabled ? Results.Text("Access denied: this mobile key is disabled.", statusCode: 403) : null;
            return person;
        }

        /// <summary>The push and notification-filter services know the person by an STS token that has not expired.</summary>
        private static Person BearerPerson(HttpContext ctx)
        {
            string header = ctx.Request.Headers.Authorization;
            if (header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                var token = header.Substring(7).Trim();
                lock (Lock)
                {
                    if (Tokens.TryGetValue(token, out var issued) && issued.Expires > DateTime.UtcNow)
                        return issued.Person;
                    Tokens.Remove(token);
                }
            }
            ctx.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
            return null;
        }

        private static Person FindPerson(string email, string mobileKey) =>
            Data.Persons.FirstOrDefault(p => string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase) && p.MobileKey == mobileKey);

        private static Account FindAccount(int accountId) => Data.Accounts.FirstOrDefault(a => a.AccountId == accountId);

        private static int? Int(string s) => int.TryParse(s, out var v) ? v : null;

        private static async Task<string> Body(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body, Encoding.UTF8))
                return await reader.ReadToEndAsync();
        }

        private static async Task<T> Read<T>(HttpRequest request) where T : class
        {
            try
            {
                return JsonSerializer.Deserialize<T>(await Body(request), JsonOptions);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads a portal request body, XML (data contract, any namespace) or JSON, as a lookup of field
        /// values by name; null when the body is malformed.
        /// </summary>
        private static async Task<Func<string, string>> Fields(HttpRequest request)
        {
            var body = (await Body(request)).Trim();
            try
            {
                if (body.StartsWith("<"))
                {
                    var root = XElement.Parse(body);
                    return name => root.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
                }
                if (body.StartsWith("{"))
                {
                    var json = JsonNode.Parse(body).AsObject();
                    return name => json.FirstOrDefault(p => p.Key == name).Value?.ToString();
                }
                return body.Length == 0 ? name => null : null;
            }
            catch (Exception e) when (e is System.Xml.XmlException || e is JsonException)
            {
                return null;
            }
        }

        private static IResult Xml(XElement element) => Results.Text(element.ToString(), "application/xml", Encoding.UTF8);

        private static IResult Json(object value, int status = 200) =>
            Results.Json(value, JsonOptions, "application/json", status);
    }

    public class CloudData
    {
        public int TokenLifetimeSeconds { get; set; } = 3600;
        public List<StsClient> StsClients { get; set; } = new List<StsClient>();
        public List<string> LocatorResources { get; set; } = new List<string>();
        public List<Person> Persons { get; set; } = new List<Person>();
        public List<Account> Accounts { get; set; } = new List<Account>();
        public bool NotificationServiceAvailable { get; set; } = true;
        public Dictionary<string, bool> NotificationFeatures { get; set; } = new Dictionary<string, bool>();
        public List<string> NotificationSourceEventTypes { get; set; } = new List<string>();
        public string NotificationDestinationType { get; set; }
        public List<Schedule> Schedules { get; set; } = new List<Schedule>();
    }

    public class StsClient
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }

    public class Person
    {
        public int PersonId { get; set; }
        public string Email { get; set; }
        public string MobileKey { get; set; }
        public string DisplayName { get; set; }
        public bool Enabled { get; set; } = true;
        public List<PortalUser> Users { get; set; } = new List<PortalUser>();
    }

    public class PortalUser
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string Role { get; set; }
        public int AccountId { get; set; }
        public bool IsActive { get; set; } = true;
        public DateTime? LastLogonDate { get; set; }
        public List<int> ClientAccounts { get; set; } = new List<int>();
    }

    public class Account
    {
        public int AccountId { get; set; }
        public string AccountName { get; set; }
        public int CameraCount { get; set; }
        public bool IsAccessibleByParentAccount { get; set; }
        public bool Suspended { get; set; }
        public SecurityCenterServer SecurityCenter { get; set; }
    }

    public class SecurityCenterServer
    {
        public string MobileServer { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class Registration
    {
        public string DeviceRegistrationId { get; set; }
        public string Platform { get; set; }
        public string PushChannel { get; set; }
        [JsonIgnore] public Person Owner { get; set; }
    }

    public class Schedule
    {
        public string Email { get; set; }
        public Guid EntityId { get; set; }
        public string SourceEventType { get; set; }
        public bool AlwaysEnabled { get; set; }
        public List<Window> Schedules { get; set; }
    }

    public class Window
    {
        public List<DayOfWeek> Days { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public bool IsEnabled { get; set; }
    }
}
