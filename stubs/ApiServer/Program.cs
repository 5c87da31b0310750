// Stand-in for the Pelmevia account and meeting API and for its update host, which cannot be reached here.
// Accounts, tokens and meetings are kept in memory, starting from seed.json. The update host's Version.txt
// is read from ../update/Version.txt, and its zip is packed on request from the folder ../update/game.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json;

var app = WebApplication.CreateBuilder(args).Build();
string root = app.Environment.ContentRootPath;
string update = Path.Combine(root, "..", "update");
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(root, "seed.json")), JsonSerializerOptions.Web)!;
var accounts = new ConcurrentDictionary<string, Account>(seed.Accounts.ToDictionary(a => a.Email), StringComparer.OrdinalIgnoreCase);
var tokens = new ConcurrentDictionary<string, Account>();
var meetings = new ConcurrentDictionary<string, Meeting>();

Account? UserOf(HttpContext http)
{
    string header = http.Request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && tokens.TryGetValue(header["Bearer ".Length..], out var account) ? account : null;
}

IResult Fail(int statusCode, string message) => Results.Json(new { status = "fail", message }, statusCode: statusCode);
IResult Unauthorized() => Fail(401, "You are not logged in.");
IResult Success(object data) => Results.Json(new { status = "success", data });

app.MapPost("/api/auth/register", (Register r) =>
    accounts.TryAdd(r.Email, new Account(r.Name, r.Email, r.Password))
        ? Results.Json(new { status = "success", message = "Please verify your e-mail." }, statusCode: 201)
        : Fail(409, "An account with this e-mail already exists."));

app.MapPost("/api/auth/login", (Login l) =>
{
    if (!accounts.TryGetValue(l.Email ?? "", out var account) || account.Password != l.Password)
    {
        return Fail(401, "Wrong e-mail or password.");
    }
    string token = Guid.NewGuid().ToString("N");
    tokens[token] = account;
    return Results.Json(new { status = "success", access_token = token });
});

app.MapGet("/api/users/me", (HttpContext http) => UserOf(http) is Account a
    ? Success(new { user = new { id = a.Id, name = a.Name, email = a.Email, membership = "free", domain = a.Domain } })
    : Unauthorized());

app.MapGet("/api/companies/membership/{domain}", (string domain, HttpContext http) =>
    UserOf(http) is null ? Unauthorized()
    : seed.PremiumCompanies.Contains(domain, StringComparer.OrdinalIgnoreCase) ? Success(new { membership = "premium" })
    : Fail(404, "No company has this domain."));

app.MapPost("/api/meetings", (NewMeeting m, HttpContext http) =>
{
    if (UserOf(http) is not Account a)
    {
        return Unauthorized();
    }
    var meeting = new Meeting(Guid.NewGuid().ToString(), m.Title, m.Password, m.Presentation, a.Id);
    meetings[meeting.id] = meeting;
    return Results.Json(new { status = "success", data = new { meeting } }, statusCode: 201);
});

app.MapGet("/api/meetings/{id}", (string id, HttpContext http) =>
    UserOf(http) is null ? Unauthorized()
    : meetings.TryGetValue(id, out var meeting) ? Success(new { meeting })
    : Fail(404, "No meeting has this id."));

foreach (string prefix in new[] { "", "/mac" })
{
    app.MapGet(prefix + "/Version.txt", () => File.ReadAllText(Path.Combine(update, "Version.txt")).Trim());
    app.MapGet(prefix + "/Pelmevia.zip", () =>
    {
        var zip = new MemoryStream();
        ZipFile.CreateFromDirectory(Path.Combine(update, "game"), zip);
        zip.Position = 0;
        return Results.File(zip, "application/zip", "Pelmevia.zip");
    });
}

app.Run();

record Seed(string[] PremiumCompanies, Account[] Accounts);

record Account(string Name, string Email, string Password)
{
    public string Id { get; } = Guid.NewGuid().ToString();
    public string Domain => Email[(Email.IndexOf('@') + 1)..];
}

record Login(string Email, string Password);
record Register(string Name, string Email, string Password, string PasswordConfirm, string Lang);
record NewMeeting(string Title, string Password, string Presentation);
record Meeting(string id, string title, string password, string presentation, string userId);
