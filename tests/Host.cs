using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>
///     Starts the stand-in server on loopback and runs the example against it, as the README's start
///     command joins them: one example process a run, so each run is a fresh Unity world.
/// </summary>
public sealed class Host : IDisposable {
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    private static readonly string Bin = Path.GetRelativePath(Path.Combine(Root, "tests"), AppContext.BaseDirectory);
    private readonly Process _server;
    private readonly StringBuilder _log = new StringBuilder();

    public Host() : this(null) {
    }

    internal Host(string apps) {
        var start = Start("stubs/Server", "Server", "--urls http://127.0.0.1:0" + (apps == null ? "" : " --apps " + apps));
        _server = Process.Start(start);
        _server.OutputDataReceived += (sender, e) => { lock (_log) _log.AppendLine(e.Data); };
        _server.BeginOutputReadLine();
        Url = Regex.Match(WaitForLog("Now listening on: "), "Now listening on: (\\S+)").Groups[1].Value;
    }

    public string Url { get; }

    /// <summary>
    ///     The server's log once it holds the text, or after ten seconds.
    /// </summary>
    public string WaitForLog(string text) {
        for (var i = 0; i < 100; i++) {
            lock (_log) {
                if (_log.ToString().Contains(text)) {
                    break;
                }
            }
            Thread.Sleep(100);
        }
        lock (_log) return _log.ToString();
    }

    /// <summary>
    ///     Runs the example with these PlayerPrefs, types the lines, quits and returns what it printed.
    /// </summary>
    public string Run(string prefs, params string[] lines) {
        var start = Start("example", "Example", "");
        start.RedirectStandardInput = true;
        start.Environment["HTTP_PROXY"] = start.Environment["http_proxy"] = Url;
        start.Environment["UNITY_PLAYERPREFS"] = prefs;
        using var example = Process.Start(start);
        example.StandardInput.Write(string.Join("\n", lines) + "\nquit\n");
        example.StandardInput.Close();
        var output = example.StandardOutput.ReadToEnd();
        example.WaitForExit();
        return output;
    }

    /// <summary>
    ///     Saves the JSON under the key for the app, as another client of the service would.
    /// </summary>
    public void Save(string token, string key, string json) {
        var body = JsonSerializer.Serialize(new { appId = "YOUR_APP_ID", token, key, value = json });
        using var client = new HttpClient();
        client.PostAsync(Url + "/api/post", new StringContent(body, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
    }

    public static string NewPrefs() {
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
    }

    /// <summary>
    ///     The typed lines that register through Idnet's window from the sample's console.
    /// </summary>
    public static string[] Register(string email, string nickname, params string[] then) {
        string[] lines = { "11", "9 " + email, "11 " + nickname, "13 secret", "15" };
        return lines.Concat(then).ToArray();
    }

    public void Dispose() {
        _server.Kill(true);
    }

    private static ProcessStartInfo Start(string folder, string name, string arguments) {
        return new ProcessStartInfo("dotnet", Path.Combine(Root, folder, Bin, name + ".dll") + " " + arguments) {
            RedirectStandardOutput = true
        };
    }
}
