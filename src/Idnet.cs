using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
///     Client of the id.net account service: player accounts, scores, saved data and achievements.
///     Shows its own window for logging in and for the lists that the service returns.
/// </summary>
public class Idnet : MonoBehaviour {
    private const string LIVE_URL = "http://account.id.net/api/";
    private const string SANDBOX_URL = "http://sandbox.account.id.net/api/";

    private static Idnet _instance;

    private string _baseUrl;

    /// <summary>
    ///     Title of Idnet's own window, null while it is hidden.
    /// </summary>
    private string _title;

    private List<string> _lines = new List<string>();
    private bool _loginForm;
    private string _email = "";
    private string _nickname = "";
    private string _password = "";
    private Action<Exception> _loginCallback;

    /// <summary>
    ///     The one instance, on a GameObject of its own, made on first use.
    /// </summary>
    public static Idnet I {
        get {
            if (_instance == null) {
                _instance = new GameObject("Idnet").AddComponent<Idnet>();
            }
            return _instance;
        }
    }

    public static string AppId { get; private set; }

    /// <summary>
    ///     Sets the app and the service, then asks the page for the pre-roll banner.
    /// </summary>
    public void Initialize(string appId, bool isSandboxed) {
        AppId = appId;
        _baseUrl = isSandboxed ? SANDBOX_URL : LIVE_URL;
        gameObject.AddComponent<IdnetPreloaderAd>().Initialize(this);
    }

    /// <summary>
    ///     Logs in again with the session token cached in PlayerPrefs.
    /// </summary>
    public void AutoLogin(Action<User, Exception> callback) {
        if (string.IsNullOrEmpty(User.Current.SessionToken)) {
            callback(null, new Exception("No cached session token."));
            return;
        }
        Call("session", new { token = User.Current.SessionToken }, User.LogIn, callback);
    }

    /// <summary>
    ///     Shows the login / register window. The callback runs when the window closes.
    /// </summary>
    public void LoginRegister(Action<Exception> callback) {
        _loginCallback = callback;
        _loginForm = true;
        Show("Login / Register", new List<string>());
    }

    /// <summary>
    ///     Ends the session and clears the cached user.
    /// </summary>
    public void Logout() {
        Call("logout", new { }, "Logout");
        User.LogOut();
    }

    public void Profile() {
        ShowFromService("User Profile", "profile", profile => new List<string> {
            "Nickname: " + profile["nickname"], "Email: " + profile["email"], "Pid: " + profile["pid"]
        });
    }

    public void PostHighscore(int score) {
        Call("score", new { score }, "Post highscore " + score);
    }

    public void Leaderboard() {
        ShowFromService("Leaderboard", "leaderboard",
            scores => scores.Select((entry, i) => (i + 1) + ". " + entry["nickname"] + " " + entry["score"]).ToList());
    }

    /// <summary>
    ///     Hands back the value saved under the key, read as T. A key that the service does not hold
    ///     gives an empty pair; a value that does not read as T gives the key and the exception.
    /// </summary>
    public void Get<T>(string key, Action<KeyValuePair<string, T>, Exception> callback) {
        Call("get", new { key }, result => {
            var value = (string)result["value"];
            return value == null ? new KeyValuePair<string, T>() : new KeyValuePair<string, T>(key, JsonConvert.DeserializeObject<T>(value));
        }, (pair, e) => callback(e == null ? pair : new KeyValuePair<string, T>(key, default(T)), e));
    }

    /// <summary>
    ///     Saves the value as JSON under the key, for this user.
    /// </summary>
    public void Post<T>(string key, T value) {
        Call("post", new { key, value = JsonConvert.SerializeObject(value) }, "Save '" + key + "'");
    }

    public void DeleteKey(string key) {
        Call("delete", new { key }, "Delete '" + key + "'");
    }

    public void ListAchievements() {
        ShowFromService("Achievements", "achievements",
            achievements => achievements.Select(a => a["name"] + " unlocked: " + a["unlocked"]).ToList());
    }

    public void UnlockAchievement(AchievementUnlocker unlocker) {
        Call("unlock", new { name = unlocker.Name, key = unlocker.Key }, "Unlock '" + unlocker.Name + "'");
    }

    /// <summary>
    ///     Whether Idnet's own window shows.
    /// </summary>
    public bool IsShowingGui() {
        return _title != null;
    }

    /// <summary>
    ///     Waits for the request, parses its text as JSON and runs process on it. The callback gets
    ///     the result, or the failure of the request, the parse or process as the exception.
    /// </summary>
    public IEnumerator CR_ProcessAsync<T>(WWW www, Func<JToken, T> process, Action<T, Exception> callback) {
        yield return www;
        var result = default(T);
        Exception failure = null;
        try {
            var json = string.IsNullOrEmpty(www.text) ? null : JToken.Parse(www.text);
            if (!string.IsNullOrEmpty(www.error)) {
                throw new Exception(json?["error"]?.ToString() ?? www.error);
            }
            result = process(json);
        } catch (Exception e) {
            failure = e;
        }
        callback?.Invoke(result, failure);
    }

    public static string RemoveQuotes(string text) {
        return text.Replace("\"", string.Empty);
    }

    /// <summary>
    ///     Posts the body as JSON to the service, with the app id and, when logged in, the session token.
    /// </summary>
    private void Call<T>(string action, object body, Func<JToken, T> process, Action<T, Exception> callback) {
        var json = JObject.FromObject(body);
        json["appId"] = AppId;
        if (json["token"] == null) {
            json["token"] = User.LoggedIn() ? User.Current.SessionToken : null;
        }
        var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
        StartCoroutine(CR_ProcessAsync(new WWW(_baseUrl + action, Encoding.UTF8.GetBytes(json.ToString()), headers), process, callback));
    }

    private void ShowFromService(string title, string action, Func<JToken, List<string>> lines) {
        Call(action, new { }, lines, (result, e) => {
            if (e != null) {
                Debug.LogError(title + " failed: " + e.Message);
            } else {
                Show(title, result);
            }
        });
    }

    /// <summary>
    ///     A call whose outcome is only logged.
    /// </summary>
    private void Call(string action, object body, string what) {
        Call(action, body, result => result, (result, e) => {
            if (e != null) {
                Debug.LogError(what + " failed: " + e.Message);
            } else {
                Debug.Log(what + " done.");
            }
        });
    }

    private void Show(string title, List<string> lines) {
        _title = title;
        _lines = lines;
    }

    /// <summary>
    ///     Hides the window; a login window hands its callback on.
    /// </summary>
    private void Close() {
        _title = null;
        _loginForm = false;
        _password = "";
        var callback = _loginCallback;
        _loginCallback = null;
        callback?.Invoke(null);
    }

    /// <summary>
    ///     Login or register with the fields; a refusal shows in the window.
    /// </summary>
    private void Authenticate(string action) {
        Call(action, new { email = _email, nickname = _nickname, password = _password }, User.LogIn, (user, e) => {
            if (e != null) {
                _lines = new List<string> { e.Message };
            } else {
                Close();
            }
        });
    }

    private void OnGUI() {
        if (_title == null) {
            return;
        }
        var area = new Rect(Screen.width - 410, 10, 400, Screen.height - 20);
        GUI.Box(area, _title);
        GUILayout.BeginArea(new Rect(area.x + 10, area.y + 30, area.width - 20, area.height - 40));
        if (_loginForm) {
            GUILayout.Label("Email");
            _email = GUILayout.TextField(_email);
            GUILayout.Label("Nickname (to register)");
            _nickname = GUILayout.TextField(_nickname);
            GUILayout.Label("Password");
            _password = GUILayout.PasswordField(_password, '*');
            if (GUILayout.Button("Login")) {
                Authenticate("login");
            }
            if (GUILayout.Button("Register")) {
                Authenticate("register");
            }
        }
        foreach (var line in _lines) {
            GUILayout.Label(line);
        }
        if (GUILayout.Button("Close")) {
            Close();
        }
        GUILayout.EndArea();
    }

    /// <summary>
    ///     Names an achievement and the key that the app registered for it.
    /// </summary>
    public class AchievementUnlocker {
        public AchievementUnlocker(string name, string key) {
            Name = name;
            Key = key;
        }

        public string Name { get; private set; }
        public string Key { get; private set; }
    }

    /// <summary>
    ///     A player's account. Current is cached in PlayerPrefs and shown even when not logged in.
    /// </summary>
    public class User {
        private const string PREFS_KEY = "idnet_user";
        private static bool _loggedIn;

        public static User Current { get; private set; } = PlayerPrefs.HasKey(PREFS_KEY)
            ? JsonConvert.DeserializeObject<User>(PlayerPrefs.GetString(PREFS_KEY))
            : new User();

        public string Nickname { get; set; }
        public string Email { get; set; }
        public string SessionToken { get; set; }
        public string Pid { get; set; }

        /// <summary>
        ///     Whether the service has accepted this user's session since the start.
        /// </summary>
        public static bool LoggedIn() {
            return _loggedIn;
        }

        internal static User LogIn(JToken account) {
            Current = account.ToObject<User>();
            _loggedIn = true;
            PlayerPrefs.SetString(PREFS_KEY, JsonConvert.SerializeObject(Current));
            return Current;
        }

        internal static void LogOut() {
            Current = new User();
            _loggedIn = false;
            PlayerPrefs.DeleteKey(PREFS_KEY);
        }
    }
}
