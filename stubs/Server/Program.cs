// Stand-in server for the two services that the scripts call, in memory: the id.net account
// service (accounts, scores, saved data, achievements) and the pre-roll banner service. What it
// knows of the apps sits in apps.json (or the file that --apps names). The scripts keep their own
// addresses and reach it through HTTP_PROXY.
using System.Text.Json;

var app = WebApplication.Create(args);
var known = JsonDocument.Parse(File.ReadAllText(app.Configuration["apps"] ?? Path.Combine(AppContext.BaseDirectory, "apps.json"))).RootElement;
// Accounts, sessions, scores, saved values and unlocked achievements are held only in memory in
// this stub, so all of them are lost when the server stops, unlike the live account service, which
// keeps its players' accounts.
var accounts = new List<Account>();
var sessions = new Dictionary<string, Account>();
var scores = new List<(string App, Account Player, int Score)>();
var saved = new Dictionary<(string App, string Pid, string Key), string>();
var unlocked = new HashSet<(string App, string Pid, string Name)>();

IResult Refuse(int status, string error) => Results.Json(new { error }, statusCode: status);

IResult Session(Account account, string token) {
    sessions[token] = account;
    return Results.Json(new { account.Nickname, account.Email, sessionToken = token, account.Pid });
}

app.MapPost("/api/{action}", (string action, Request r) => {
    lock (sessions) {
        var player = r.Token != null && sessions.TryGetValue(r.Token, out var found) ? found : null;
        var achievements = known.GetProperty("achievements").TryGetProperty(r.AppId ?? "", out var ofApp)
            ? ofApp.EnumerateObject().ToList() : new List<JsonProperty>();
        switch (action) {
            case "register":
                if (string.IsNullOrEmpty(r.Email) || string.IsNullOrEmpty(r.Nickname) || string.IsNullOrEmpty(r.Password)) {
                    return Refuse(400, "Email, nickname and password are required.");
                }
                if (accounts.Any(a => a.Email == r.Email)) {
                    return Refuse(409, "This email is already registered.");
                }
                accounts.Add(new Account(r.Email, r.Nickname, r.Password, (accounts.Count + 1).ToString()));
                return Session(accounts[^1], Guid.NewGuid().ToString("N"));
            case "login":
                var account = accounts.Find(a => a.Email == r.Email && a.Password == r.Password);
                return account == null ? Refuse(401, "Wrong email or password.") : Session(account, Guid.NewGuid().ToString("N"));
            case "leaderboard":
                return Results.Json(scores.Where(s => s.App == r.AppId).OrderByDescending(s => s.Score)
                    .Select(s => new { s.Player.Nickname, s.Score }));
        }
        if (player == null) {
            return Refuse(401, "Not logged in.");
        }
        switch (action) {
            case "session":
                return Session(player, r.Token);
            case "logout":
                sessions.Remove(r.Token);
                return Results.Ok();
            case "profile":
                return Results.Json(new { player.Nickname, player.Email, player.Pid });
            case "score":
                scores.Add((r.AppId, player, r.Score));
                return Results.Ok();
            case "post":
                saved[(r.AppId, player.Pid, r.Key)] = r.Value;
                return Results.Ok();
            case "get":
                return Results.Json(new { r.Key, value = saved.GetValueOrDefault((r.AppId, player.Pid, r.Key)) });
            case "delete":
                saved.Remove((r.AppId, player.Pid, r.Key));
                return Results.Ok();
            case "achievements":
                return Results.Json(achievements.Select(a => new { a.Name, unlocked = unlocked.Contains((r.AppId, player.Pid, a.Name)) }));
            case "unlock":
                if (!achievements.Any(a => a.Name == r.Name && a.Value.GetString() == r.Key)) {
                    return Refuse(403, "Wrong achievement name or key.");
                }
                unlocked.Add((r.AppId, player.Pid, r.Name));
                return Results.Ok();
        }
        return Refuse(404, "Unknown call.");
    }
});

// The banner service: /json/pre_roll-1/TRACKER//games/idnet-APP/DOMAIN/content.json, where an
// empty TRACKER asks for a new one.
app.MapGet("/json/pre_roll-1/{**rest}", (HttpContext context) => {
    var parts = context.Request.Path.Value.Substring("/json/pre_roll-1/".Length).Split('/');
    var tracker = parts[0] == "" ? Guid.NewGuid().ToString("N") : parts[0];
    object banners = known.GetProperty("banners").TryGetProperty(parts[^2], out var groups) ? groups : Array.Empty<object>();
    return Results.Json(new { tracker_id = tracker, banners });
});

app.Run();

record Account(string Email, string Nickname, string Password, string Pid);

record Request(string AppId, string Token, string Email, string Nickname, string Password, int Score, string Key, string Value, string Name);
