// Stand-in for the JalreRix HTTP API (src/JalreRix/Data/APIConfig.cs), for running the client on this
// machine: an in-memory server on 127.0.0.1 that answers each endpoint the client calls with the JSON its
// DTOs read. Nothing is paid here: every user stays at vip_level 0.
// Usage: dotnet run --project stubs/ApiServer [-- PORT [LATEST_VERSION]]   (default 5080; without a version it
// answers the caller's own, so no update is offered)
using System.Security.Cryptography;
using System.Text.Json;
using ApiServer;

int port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : 5080;
string? latestVersion = args.Length > 1 ? args[1] : null;
var builder = WebApplication.CreateBuilder();
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
app.Urls.Add($"http://127.0.0.1:{port}");
var accounts = new Accounts();

static IResult Ok(object? data = null) => Results.Json(new { code = 200, msg = "success", data });
static IResult Fail(int code, string msg, int status = 200) => Results.Json(new { code, msg }, statusCode: status);
static string Field(JsonElement body, string name) => body.TryGetProperty(name, out var v) ? v.ToString() : "";
static string DeviceId(HttpContext context) => context.Request.Headers["xj-device-id"].ToString();
static string? Token(HttpContext context) => context.Request.Headers["xj-token"].FirstOrDefault();
static bool IsEmail(string email) => email.Contains('@');

app.Use(async (context, next) =>
{
    if (!Signature.IsValid(context.Request.Headers))
    {
        await Fail(400, "Invalid signature", 400).ExecuteAsync(context);
        return;
    }

    await next(context);
});

// app and account
app.MapGet("/api/configs", () => Ok(new
{
    app_download_url = "",
    free_package_size = Accounts.FreeDataKB,
    traffic_free_duration = Accounts.FreeSeconds,
    web_official_url = "",
}));
app.MapGet("/api/sys/version", (HttpContext context) =>
    Ok(new { version = latestVersion ?? context.Request.Headers["xj-version"].ToString(), url = "" }));
app.MapPost("/api/auth/anon-user/token", (HttpContext context) =>
    Ok(new { token = accounts.AnonymousToken(DeviceId(context)) }));
app.MapGet("/api/auth/user/info", (HttpContext context) =>
{
    var session = accounts.Find(Token(context));
    return session == null
        ? Fail(401, "Unauthorized", 401)
        : Ok(new { vip_level = 0, vip_expire_time = "", email = session.Email });
});
app.MapGet("/api/devie/info", (HttpContext context) =>
{
    var untilReset = DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow;
    return Ok(new
    {
        remain = accounts.FreeSecondsLeft(DeviceId(context)),
        packsize = Accounts.FreeDataKB,
        cooldown = (long)untilReset.TotalSeconds,
    });
});
app.MapPost("/api/auth/register/check", (JsonElement body) =>
    !IsEmail(Field(body, "email")) ? Fail(1005, "Invalid email")
        : Ok(new { status = accounts.HasAccount(Field(body, "email")) ? 1 : 0 }));
app.MapPost("/api/auth/captcha", (JsonElement body) =>
{
    string email = Field(body, "email");
    if (!IsEmail(email))
    {
        return Fail(1005, "Invalid email");
    }

    // stands in for the e-mail that carries the code
    Console.WriteLine($"captcha for {email} (code_type {Field(body, "code_type")}): {accounts.NewCaptcha(email)}");
    return Ok();
});
app.MapPost("/api/auth/check-captcha", (JsonElement body) =>
    accounts.CheckCaptcha(Field(body, "email"), Field(body, "code")) ? Ok() : Fail(1003, "Invalid verification code"));
app.MapPost("/api/auth/v2/register", (HttpContext context, JsonElement body) =>
{
    var token = accounts.Register(Field(body, "email"), Field(body, "code"), Field(body, "password"), DeviceId(context));
    return token == null ? Fail(1004, "Registration failed") : Ok(new { token });
});
app.MapPost("/api/auth/login", (HttpContext context, JsonElement body) =>
{
    var token = accounts.Login(Field(body, "email"), Field(body, "password"), DeviceId(context));
    return token == null ? Fail(1001, "Wrong email or password") : Ok(new { token });
});
app.MapPost("/api/auth/reset-pass", (JsonElement body) =>
    accounts.ResetPassword(Field(body, "email"), Field(body, "code"), Field(body, "password"))
        ? Ok()
        : Fail(1003, "Invalid verification code"));
app.MapPost("/api/auth/bind/email", (HttpContext context, JsonElement body) =>
{
    var session = accounts.Find(Token(context));
    if (session == null)
    {
        return Fail(401, "Unauthorized", 401);
    }

    var token = accounts.BindEmail(session, Field(body, "email"));
    return token == null ? Fail(1004, "The email already has an account") : Ok(new { token });
});
app.MapPost("/api/auth/logout", (HttpContext context) =>
{
    accounts.Logout(Token(context) ?? "");
    return Ok();
});

// routes and connections
app.MapGet("/api/servers/check", () => Ok());
app.MapGet("/api/v2/servers", () => Ok(new
{
    list = RouteSealer.Seal(Catalog.Routes),
    random_intervals = Catalog.RandomIntervals,
}));
app.MapGet("/api/v2/servers/auto", () =>
{
    // nobody is premium here, so Auto picks among the free routes
    var free = Catalog.Routes.Where(r => r.charge_type == 1).ToList();
    return Ok(new { info = RouteSealer.Seal(Catalog.PickByWeight(free, r => r.weight)) });
});
app.MapGet("/api/regions", () => Ok(new { desc = "Rotating residential IPs", list = Catalog.Regions }));
app.MapGet("/api/server/info", (string country_code) =>
{
    if (!Catalog.Regions.Any(r => r.country_code == country_code))
    {
        return Fail(404, "Unknown region", 404);
    }

    var detail = new
    {
        host = "127.0.0.1",
        port = 1080,
        user = $"{country_code.ToLowerInvariant()}-{Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(4))}",
        pass = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8)),
    };
    return Ok(new { detail = RouteSealer.Seal(detail) });
});
app.MapPost("/api/traffic/connect", (HttpContext context, JsonElement body) =>
{
    string id = Field(body, "id");
    if (!Catalog.Routes.Any(r => r.node_id == id))
    {
        return Fail(404, "Unknown node", 404);
    }

    return Ok(new
    {
        connect_id = Guid.NewGuid().ToString("N"),
        interval = 60,
        remain = accounts.FreeSecondsLeft(DeviceId(context)),
        status = 1,
        vip_expire_time = "",
    });
});
app.MapGet("/api/ip/info", (HttpContext context) =>
    Ok(new { ip = context.Connection.RemoteIpAddress?.ToString(), country = "Unknown", iso = "Auto", city = "" }));

app.Run();
