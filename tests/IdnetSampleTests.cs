/*
 * Plays the example's console against a shared Host fixture: each run gets a prefs file and typed
 * lines (control numbers with optional text, or "send" messages), and the tests split the printed
 * output into frames and check what was drawn after each step. Host.Register prepends five sign-up
 * lines, so a test's first own step lands in frame 6. Several tests run the host again on the same
 * prefs file, relying on what the earlier run cached there.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
///     The buttons of IdnetSample's console, pressed as a player would in the example, against the
///     stand-in server. Controls are numbered as the console draws them.
/// </summary>
public class IdnetSampleTests : IClassFixture<Host> {
    private readonly Host _host;
    /// <summary>
    /// xUnit builds a new instance per test, so each test starts from its own empty prefs file.
    /// </summary>
    private readonly string _prefs = Host.NewPrefs();
    /// <summary>
    /// A fresh GUID per test keeps the shared server from reporting the email as already
    /// registered.
    /// </summary>
    private readonly string _email = Guid.NewGuid().ToString("N") + "@test";
    /// <summary>
    /// Six hex characters keep the nickname unique and free of regex metacharacters, which matters
    /// when it is embedded in a pattern.
    /// </summary>
    private readonly string _nickname = "Player" + Guid.NewGuid().ToString("N").Substring(0, 6);

    public IdnetSampleTests(Host host) {
        _host = host;
    }

    /// <summary>
    ///     What the example printed after the start (0) and after each typed line.
    /// </summary>
    private static string[] Frames(string output) {
        // Frame n is the output after the nth typed line; output with no prompt yields a single
        // frame.
        return output.Split("\n>\n");
    }

    [Fact]
    public void Start_AsksThePageForItsUrl_LogsTheAutoLoginErrorWithNoCache_AndDrawsTheConsole() {
        var start = Frames(_host.Run(_prefs))[0];
        Assert.Contains("unity.SendMessage('Idnet', functionName, message);", start);
        Assert.Contains("ERROR: Autologin failed", start);
        Assert.Contains("  2 label: CACHED (PlayerPrefs) User Properties", start);
    }

    [Fact]
    public void Console_MinimizesAndFollowsTheEnabledRules() {
        // Frames 1 and 2 follow the two presses of 7 (minimize, then maximize); frame 3 follows
        // toggle 8, which enables Logout with no login; frame 4 follows 11, whose login box takes
        // control 7.
        var frames = Frames(_host.Run(_prefs, "7", "7", "8", "11"));
        Assert.Contains(" 11 button: Login / Register", frames[0]);
        Assert.Contains(" 12 button (disabled): Logout", frames[0]);
        Assert.Contains(" 15 button (disabled): Post Score to IDNET's Leaderboard", frames[0]);
        Assert.Contains("  8 label:  Minimized.", frames[1]);
        Assert.Contains("  7 button: Maximize", frames[1]);
        Assert.Contains("  7 button: Minimize", frames[2]);
        Assert.Contains("  8 toggle [x]: Allow erroneous Api calls", frames[3]);
        Assert.Contains(" 12 button: Logout", frames[3]);
        Assert.Contains("  7 box: Login / Register", frames[4]);
        Assert.DoesNotContain("Minimize", frames[4]);
    }

    [Fact]
    public void AutoLogin_LogsInWithTheCachedToken_AndFailsWithOneTheServiceRefuses() {
        _host.Run(_prefs, Host.Register(_email, _nickname));
        // Second run on the same prefs file, so auto login uses the token cached by the
        // registering run.
        var restart = Frames(_host.Run(_prefs))[0];
        Assert.Contains("Auto login success. Nickname: " + _nickname + " Email: " + _email + " Logged In: True", restart);

        // The cached user is a JSON string inside the prefs JSON, which is why the quotes are
        // escaped twice.
        File.WriteAllText(_prefs, "{\"idnet_user\": \"{\\\"SessionToken\\\": \\\"expired\\\"}\"}");
        Assert.Contains("ERROR: Autologin failed", _host.Run(_prefs));
    }

    [Fact]
    public void LoginRegister_RefusesEmptyFieldsTakenEmailsAndWrongPasswords_ThenLogsIn() {
        // Pressing 15 with no nickname typed gives the required-fields message in frame 4.
        var frames = Frames(_host.Run(_prefs, "11", "9 " + _email, "13 secret", "15"));
        Assert.Contains("label: Email, nickname and password are required.", frames[4]);

        // Registers under a separate prefs file, so _prefs still starts logged out.
        _host.Run(Host.NewPrefs(), Host.Register(_email, _nickname));
        // Frame 5 follows 15 (register, email taken), frame 6 follows 14 with "wrong", frame 7
        // follows retyping "secret" and frame 8 follows 14 again.
        frames = Frames(_host.Run(_prefs, "11", "9 " + _email, "11 Other", "13 wrong", "15", "14", "13 secret", "14"));
        Assert.Contains("label: This email is already registered.", frames[5]);
        Assert.Contains("label: Wrong email or password.", frames[6]);
        Assert.Contains("User logged in: Nickname: " + _nickname, frames[8]);
    }

    [Fact]
    public void Logout_EndsTheSessionAndClearsTheCachedUser() {
        var frames = Frames(_host.Run(_prefs, Host.Register(_email, _nickname, "12")));
        Assert.Contains("Logout done.", frames[6]);
        // The nickname label is drawn empty once the user is gone.
        Assert.Contains("  3 label: Nickname:\n", frames[6]);
        // A further run on the same prefs finds no cached user.
        Assert.Contains("ERROR: Autologin failed", _host.Run(_prefs));
    }

    [Fact]
    public void Profile_ShowsTheLoggedInUserInIdnetsWindow() {
        var frames = Frames(_host.Run(_prefs, Host.Register(_email, _nickname, "13")));
        Assert.Contains("  7 box: User Profile", frames[6]);
        Assert.Contains("label: Email: " + _email, frames[6]);
    }

    [Fact]
    public void PostScoreAndLeaderboard_ShowTheScoresHighestFirstWithNicknames() {
        var output = _host.Run(_prefs, Host.Register(_email, _nickname, "15", "15", "16"));
        // The posted scores come from the example, so they are read back from its log, not fixed
        // in the test.
        var posted = Regex.Matches(output, "Post highscore (\\d+) done.").Select(m => int.Parse(m.Groups[1].Value)).ToList();
        Assert.Equal(2, posted.Count);
        // Frame 8 follows 16, the leaderboard; matching on the nickname skips other tests' scores.
        var shown = Regex.Matches(Frames(output)[8], " " + _nickname + " (\\d+)").Select(m => int.Parse(m.Groups[1].Value));
        Assert.Equal(posted.OrderByDescending(s => s), shown);
    }

    [Fact]
    public void PostScore_WithNoLogin_IsRefusedAndLogged() {
        // Toggle 8 enables the button while logged out, so frame 2 shows the server's refusal.
        Assert.Contains("failed: Not logged in.", Frames(_host.Run(_prefs, "8", "15"))[2]);
    }

    [Fact]
    public void SaveThenGet_HandsBackEachSavedType() {
        // Frame 6 follows 18 (save) and frame 7 follows 19 (get).
        var got = Frames(_host.Run(_prefs, Host.Register(_email, _nickname, "18", "19")))[7];
        Assert.Contains("Retrieved 'VectorPos' with value '(1.2, 1.2, 1.2)'.", got);
        Assert.Contains("Example UserProgress: \n5\n545\n3\n20.5\nBig Character\nTrue", got);
        Assert.Contains("Example UserData: \nSample\nPlayer\n100\nTrue", got);
        Assert.Contains("Retrieved 'MessageOfTheDay' with value 'Hello World", got);
    }

    [Fact]
    public void DeleteKey_RemovesTheValue_AndGetReportsAValueThatDoesNotReadAsT() {
        var output = _host.Run(_prefs, Host.Register(_email, _nickname));
        // The token is scraped from the registering run's output to write values directly on the
        // server.
        var token = Regex.Match(output, "Session Token:(\\w+)").Groups[1].Value;
        _host.Save(token, "MessageOfTheDay", "\"Hi\"");
        // A plain string under ProgressData cannot be read as the progress type, which produces
        // the serialization error checked below.
        _host.Save(token, "ProgressData", "\"Hi\"");
        // Frames 1, 2 and 3 follow get, delete and get again.
        var frames = Frames(_host.Run(_prefs, "19", "20", "19"));
        Assert.Contains("Retrieved 'MessageOfTheDay' with value 'Hi", frames[1]);
        Assert.Contains("ERROR: Get failed for 'ProgressData'\nEXCEPTION: JsonSerializationException", frames[1]);
        Assert.Contains("Delete 'MessageOfTheDay' done.", frames[2]);
        Assert.DoesNotContain("MessageOfTheDay", frames[3]);
    }

    [Fact]
    public void Achievements_ListLocked_UnlockWithTheRegisteredKey_ThenListUnlocked() {
        // Frame 6 follows the first 22, frame 8 follows 23 (unlock) and frame 9 follows the second
        // 22.
        var frames = Frames(_host.Run(_prefs, Host.Register(_email, _nickname, "22", "10", "23", "22")));
        Assert.Contains("label: Unity Test Achievement 1 unlocked: False", frames[6]);
        Assert.Contains("label: Unity Test Achievement 2 unlocked: False", frames[6]);
        Assert.Contains("Unlock 'Unity Test Achievement 1' done.", frames[8]);
        Assert.Contains("label: Unity Test Achievement 1 unlocked: True", frames[9]);
    }

    [Fact]
    public void UnlockAchievement_WithAKeyTheAppDidNotRegister_IsRefused() {
        var apps = Path.GetTempFileName();
        File.WriteAllText(apps, "{\"achievements\": {\"YOUR_APP_ID\": {\"Unity Test Achievement 1\": \"OTHER_KEY\"}}, \"banners\": {}}");
        // A separate host whose app config pairs the achievement with a different key; disposed at
        // the end of the test.
        using var host = new Host(apps);
        Assert.Contains("ERROR: Unlock 'Unity Test Achievement 1' failed: Wrong achievement name or key.",
            Frames(host.Run(_prefs, Host.Register(_email, _nickname, "23")))[6]);
    }

    [Fact]
    public void PreRollBanner_ShowsTheFirstBanner_KeepsTheTrackerOnce_AndReportsFailures() {
        // Each "send" line delivers a GetDomainResult message to the Idnet object, as the page
        // would, one frame per URL.
        var frames = Frames(_host.Run(_prefs, "send Idnet GetDomainResult http://example.com/games/1.html",
            "send Idnet GetDomainResult https://example.com/games/2.html", "send Idnet GetDomainResult http://unknown.test/",
            "send Idnet GetDomainResult http://example.com"));
        Assert.Contains("link.href = \"http://example.com/play\";", frames[1]);
        Assert.Contains("image.src = \"http://example.com/banners/pre-roll.png\";", frames[1]);
        Assert.Contains("TrafficFluxAPI Success.", frames[1]);
        // The tracker id is read back from the prefs file after the run.
        var tracker = JsonDocument.Parse(File.ReadAllText(_prefs)).RootElement.GetProperty("tracker_idYOUR_APP_ID").GetString();
        // The tracker shows up in the server's log, which is read through WaitForLog.
        Assert.Contains("pre_roll-1/" + tracker + "//games/idnet-YOUR_APP_ID/example.com/content.json", _host.WaitForLog(tracker));
        // The unknown domain in frame 3 makes the flux call fail.
        Assert.Contains("ERROR: TrafficFluxAPI failed.", frames[3]);
        Assert.Contains("failed to Get DomainURL", frames[4]);
        // A URL with no path fails before any flux call is made.
        Assert.DoesNotContain("CallTrafficFluxApi", frames[4]);
    }
}
