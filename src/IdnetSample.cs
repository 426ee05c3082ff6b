using UnityEngine;

/// <summary>
///     Example usage and logic.
/// </summary>
public class IdnetSample : MonoBehaviour {
    /// <summary>
    ///     Allows some API calls regardless of being logged in.
    /// </summary>
    private bool _allowErroneousApiCalls;

    /// <summary>
    ///     For GUI used for less clutter.
    /// </summary>
    private const int BORDER = 10;

    /// <summary>
    ///     For GUI used for less clutter.
    /// </summary>
    private const int BORDER_X2 = 20;

    /// <summary>
    ///     For GUI used for less clutter.
    /// </summary>
    private const int BOX_WIDTH = 600;

    /// <summary>
    ///     For GUI used for less clutter.
    /// </summary>
    private const int BOX_WIDTH_SMALL = 400;

    /// <summary>
    ///     For GUI used for less clutter.
    /// </summary>
    private const int BOX_HEIGHT_SMALL = 90;

    /// <summary>
    ///     For GUI used for less clutter.
    /// </summary>
    private const float BUTTON_HEIGHT = 30f;

    /// <summary>
    ///     Show the auto login window if needed based on setting in Properties.
    /// </summary>
    public static bool AutoLoginDisplayWindow { get; set; }
    /// <summary>
    ///     Player's level for (game-specific functionality.)
    /// </summary>
    private PlayerLevel _testLevel;

    /// <summary>
    /// Initialization comes before AutoLogin so that call goes out with this app id and the
    /// non-sandboxed setting.
    /// </summary>
    private void Awake() {
        Idnet.I.Initialize("YOUR_APP_ID", false); // setting isSandboxed = false.

        // Example: Automatically log-in user if already logged in to id.net/Framework
        AutoLoginExampleCode();
    }

    /// <summary>
    /// An error is logged. Success is reported only when the user is actually logged in, and no
    /// error with no login logs nothing.
    /// </summary>
    private static void AutoLoginExampleCode() {
        // Init user as current user (hopefully logged in to IDNET Framework.)
        Idnet.I.AutoLogin((user, autoLoginException) => {
            if (autoLoginException != null) {
                Debug.LogError("Autologin failed,probably user is not logged-in to http://id.net  website");
            } else if (Idnet.User.LoggedIn()) {
                Debug.Log("Auto login success. " + DisplayUser());
            }
        });
    }

    /// <summary>
    /// Failures and a window closed without logging in are not reported.
    /// </summary>
    private static void LoginRegisterExampleCode() {
        // Modally show a login / register window in the current game scene (for those games that don't have login/reg UI)
        Idnet.I.LoginRegister(loginRegisterException => {
            if (loginRegisterException == null && Idnet.User.LoggedIn()) {
                Debug.Log("User logged in: " + DisplayUser());
            }
        });
    }

    /// <summary>
    ///     Display all of the user properties in a convenient fashion.
    /// </summary>
    private static string DisplayUser() {
        // Reads the cached Current values, which are shown even when not logged in.
        return "Nickname: " + Idnet.User.Current.Nickname + " Email: " + Idnet.User.Current.Email + " Logged In: " + Idnet.User.LoggedIn();
    }

    private static void ProfileExampleCode() {
        // Get the user profile
        Idnet.I.Profile();
    }

    private static void LogoutExampleCode() {
        // Clear and cache and logout 
        Idnet.I.Logout();
    }

    private static void PostScoreExampleCode() {
        // Post a score to the leaderboard
        int dummyscore = 1001 + Random.Range(0, 1000); //This random piece is just so that a new high score is posted every time
        Idnet.I.PostHighscore(dummyscore);
    }

    private static void LeaderboardExampleCode() {
        // Get the Leaderboard
        Idnet.I.Leaderboard();
    }

    private static void GetUserDataExampleCode() {
        // Get the string value of key 'MessageOfTheDay" stored in the builder panel for Data
        Idnet.I.Get<string>("MessageOfTheDay", (keyValuePair, getException) => {
            if (getException != null) {
                Debug.LogError("Get failed for '" + keyValuePair.Key + "'");
            } else if (!string.IsNullOrEmpty(keyValuePair.Key)) {
                Debug.Log("Retrieved '" + keyValuePair.Key + "' with value '" + keyValuePair.Value);
            }
        });

        // Get the int array value of key 'ProgressData' stored in the builder panel for Data
        Idnet.I.Get<int[]>("ProgressData", (keyValuePair, getException) => {
            if (getException != null) {
                Debug.LogError("Get failed for '" + keyValuePair.Key + "'");
                Debug.LogException(getException);
            } else if (!string.IsNullOrEmpty(keyValuePair.Key)) {
                Debug.Log("Retrieved '" + keyValuePair.Key + "' with value '" + keyValuePair.Value);
            }
        });

        // Get the Vector3 value of key 'VectorPos" stored in the builder panel for Data
        Idnet.I.Get<Vector3>("VectorPos", (keyValuePair, getException) => {
            if (getException != null) {
                Debug.LogError("Get failed for '" + keyValuePair.Key + "'");
                Debug.LogException(getException);
            } else if (!string.IsNullOrEmpty(keyValuePair.Key)) {
                Debug.Log("Retrieved '" + keyValuePair.Key + "' with value '" + keyValuePair.Value + "'.");
            }
        });

        // Get the Custom class object of key 'UserProgress" stored in the builder panel for Data
        Idnet.I.Get<UserProgressExampleData>("UserProgress", (keyValuePair, getException) => {
            if (getException != null) {
                Debug.LogError("Get failed for '" + keyValuePair.Key + "'");
                Debug.LogException(getException);
            } else if (!string.IsNullOrEmpty(keyValuePair.Key)) {
                // Value fields are read only on this success path.
                Debug.Log("Retrieved '" + keyValuePair.Key + "' with value '" + keyValuePair.Value);
                Debug.Log("Example UserProgress: \n" + keyValuePair.Value.NumOfLevelsUnlocked + "\n"
                          + keyValuePair.Value.TotalCoins + "\n" + keyValuePair.Value.Lives + "\n"
                          + keyValuePair.Value.MaxDistanceTravelled + "\n" + keyValuePair.Value.UnlockedCharacterName + "\n"
                          + keyValuePair.Value.IsTutorialCompleted);
            }
        });

        // Get the Custom class object of key 'UserData" stored in the builder panel for Data
        Idnet.I.Get<UserDataExampleClass>("UserData", (keyValuePair, getException) => {
            if (getException != null) {
                Debug.LogError("Get failed for '" + keyValuePair.Key + "'");
                Debug.LogException(getException);
            } else if (!string.IsNullOrEmpty(keyValuePair.Key)) {
                Debug.Log("Retrieved '" + keyValuePair.Key + "' with value '" + keyValuePair.Value);
                Debug.Log("Example UserData: \n" + keyValuePair.Value.FirstName + "\n" + keyValuePair.Value.Surname
                    + "\n" + keyValuePair.Value.Life + "\n" + keyValuePair.Value.IsAwesome);
            }
        });
    }

    /// <summary>
    /// The same type is used to write and to read 'UserProgress', so changing its fields affects
    /// both sides.
    /// </summary>
    internal class UserProgressExampleData {
        /// <summary>
        ///     Constructor
        /// </summary>
        public UserProgressExampleData(int numlevels, int totalcoins, int lives, float maxdistance, string charactername,
            bool istutorialcompleted) {
            NumOfLevelsUnlocked = numlevels;
            TotalCoins = totalcoins;
            Lives = lives;
            MaxDistanceTravelled = maxdistance;
            UnlockedCharacterName = charactername;
            IsTutorialCompleted = istutorialcompleted;
        }

        public int NumOfLevelsUnlocked;

        public int TotalCoins;
        public int Lives;
        public float MaxDistanceTravelled;
        public string UnlockedCharacterName;
        public bool IsTutorialCompleted;
    }

    internal class UserDataExampleClass {
        /// <summary>
        ///     Constructor
        /// </summary>
        public UserDataExampleClass(string firstName, string surname, int life, bool isAwesome) {
            FirstName = firstName;
            Surname = surname;
            Life = life;
            IsAwesome = isAwesome;
        }

        public string FirstName;
        public string Surname;
        public int Life;
        public bool IsAwesome;
    }

    /// <summary>
    /// No callbacks are passed, so failures of these saves are not reported here.
    /// </summary>
    private static void SaveUserDataExampleCode() {
        // Save string value with key 'MessageOfTheDay'
        Idnet.I.Post("MessageOfTheDay", "Hello World");

        // Save int array with key 'ProgressData'
        Idnet.I.Post("ProgressData", new[] {-5, 7, 1000, 2});

        // Save Unity.Vector3 value with key 'VectorPos'
        Idnet.I.Post("VectorPos", new Vector3(1.2f, 1.2f, 1.2f));

        // Save Custom Class object with key 'UserProgress'
        Idnet.I.Post("UserProgress", new UserProgressExampleData(5, 545, 3, 20.5f, "Big Character", true));
        Idnet.I.Post("UserData", new UserDataExampleClass("Sample", "Player", 100, true));
    }

    private static void DeleteUserDataExampleCode() {
        // Delete data of key 'MessageOfTheDay'
        Idnet.I.DeleteKey("MessageOfTheDay");
    }

    private void ListAchievementsExampleCode() {
        //List all achievements (shows 'unlocked' false by default)
        Idnet.I.ListAchievements();
    }

    private void UnlockAchievementExampleCode() {
        //Unlock an achievement (of key 'Unity Test Achievement 1')
        var unlocker = new Idnet.AchievementUnlocker("Unity Test Achievement 1", "YOUR_ACHIEVEMENT_KEY");
        Idnet.I.UnlockAchievement(unlocker);
    }

    /// <summary>
    ///     Whether the sample console is minimized.
    /// </summary>
    private bool _minimized;

    /// <summary>
    ///     GUI for testing examples and messages.
    /// </summary>
    private void OnGUI() {
        // Full height minus the top and bottom border. It shrinks to 400 by 90 while Idnet's own
        // window shows or when minimized.
        var area = new Rect(BORDER, BORDER, BOX_WIDTH, (Screen.height - BORDER_X2));
        if (Idnet.I.IsShowingGui() || _minimized) {
            area.height = BOX_HEIGHT_SMALL;
            area.width = BOX_WIDTH_SMALL;
        }
        GUI.Box(area, "IDNET");
        // Inset by BORDER on every side. The space below clears the box title.
        GUILayout.BeginArea(new Rect(area.x + BORDER, area.y + BORDER, area.width - BORDER_X2, area.height - BORDER_X2));
        GUILayout.Space(BORDER_X2);
        GUILayout.BeginHorizontal();
        {
            GUILayout.BeginVertical();
            {
                // -- User Profile properties (logged in)   ------------------
                var upp = new GUIStyle { fontSize = 9, wordWrap = true };
                GUILayout.Label((Idnet.User.LoggedIn() ? "LOGGED IN" : "CACHED (PlayerPrefs)") + " User Properties", upp);
                GUILayout.Label("Nickname:" + Idnet.User.Current.Nickname, upp);
                GUILayout.Label("Email:" + Idnet.User.Current.Email, upp);
                GUILayout.Label("Session Token:" + Idnet.User.Current.SessionToken, upp);
                GUILayout.Label("Pid:" + Idnet.User.Current.Pid, upp);
            }
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            // Minimizing is hidden while Idnet's window is shown, because the box is already small
            // then.
            if (!Idnet.I.IsShowingGui()) {
                if (GUILayout.Button(_minimized ? "Maximize" : "Minimize")) {
                    _minimized = !_minimized;
                }
            }
        }
        GUILayout.EndHorizontal();
        // Each early return must close the area opened above, or GUILayout reports unbalanced
        // calls.
        if (Idnet.I.IsShowingGui()) {
            GUILayout.EndArea();
            return;
        }
        if (_minimized) {
            GUILayout.Label(" Minimized.");
            GUILayout.EndArea();
            return;
        }
        // The toggle and the buttons below are drawn only when the console is fully shown.
        _allowErroneousApiCalls = GUILayout.Toggle(_allowErroneousApiCalls, "Allow erroneous Api calls");
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();
        {
            GUILayout.BeginVertical();
            {
                GUI.color = Color.cyan;
                // -- Login API
                GUI.enabled = _allowErroneousApiCalls;
                GUI.enabled = true;
                GUILayout.Label("Users (Authentication)");
                if (GUILayout.Button("AutoLogin", GUILayout.MaxHeight(BUTTON_HEIGHT))) {
                    AutoLoginExampleCode();
                }

                // Login is enabled only while logged out, unless erroneous calls are allowed.
                GUI.enabled = _allowErroneousApiCalls || !Idnet.User.LoggedIn();
                if (GUILayout.Button("Login / Register", GUILayout.MaxHeight(BUTTON_HEIGHT))) {
                        LoginRegisterExampleCode();
                }
                // Inverts the login state set above. Without the toggle this enables Logout and
                // User Profile only while logged in, and with it both stay enabled.
                GUI.enabled = _allowErroneousApiCalls || !GUI.enabled;
                if (GUILayout.Button("Logout", GUILayout.MaxHeight(BUTTON_HEIGHT))) {
                    LogoutExampleCode();
                }
                if (GUILayout.Button("User Profile", GUILayout.MaxHeight(BUTTON_HEIGHT))) {
                    ProfileExampleCode();
                }
                GUILayout.FlexibleSpace();
                GUI.color = Color.green;
                // Re-enabled so the section label is not greyed out.
                GUI.enabled = true;
                // --  Leaderboard / Highscore API
                GUILayout.Label("Users (Leaderboards / Highscores)");
                // Posting a score needs a login unless erroneous calls are allowed.
                GUI.enabled = _allowErroneousApiCalls || Idnet.User.LoggedIn();
                if (GUILayout.Button("Post Score to IDNET's Leaderboard", GUILayout.MaxHeight(BUTTON_HEIGHT))) {
                    PostScoreExampleCode();
                }
                GUI.enabled = true;
                // The leaderboard stays enabled whether or not the user is logged in.
                if (GUILayout.Button("Show IDNET'S Leaderboard", GUILayout.MaxHeight(BUTTON_HEIGHT))) {
                    LeaderboardExampleCode();
                }
                GUILayout.FlexibleSpace();
                GUI.color = Color.yellow;
                GUI.enabled = true;
                // --  UserData API           
                GUILayout.Label("User (Data)");
                // Save, Get and Delete share this state and need a login unless erroneous calls
                // are allowed.
                GUI.enabled = _allowErroneousApiCalls || Idnet.User.LoggedIn();
                if (GUILayout.Button("Save Data to IDNET'S Server", GUILayout.MaxHeight(BUTTON_HEIGHT))) {
                    SaveUserDataExampleCode();
                }
                if (GUILayout.Button("Get Data from IDNET's Server", GUILayout.MaxHeight(BUTTON_HEIGHT))) {
                    GetUserDataExampleCode();
                }
                if (GUILayout.Button("Delete data from IDNET's Server", GUILayout.MaxHeight(BUTTON_HEIGHT))) {
                    DeleteUserDataExampleCode();
                }

                GUILayout.FlexibleSpace();
                GUI.color = Color.red;
                // Both achievement buttons share this state.
                GUI.enabled = _allowErroneousApiCalls || Idnet.User.LoggedIn();

                
                GUILayout.Label("User (Achievements)");
                if (GUILayout.Button("Show IDNET User Achievements", GUILayout.MaxHeight(BUTTON_HEIGHT))) {
                    ListAchievementsExampleCode();
                }

                if (GUILayout.Button("Unlock Random IDNET User Achievement", GUILayout.MaxHeight(BUTTON_HEIGHT))) {
                    UnlockAchievementExampleCode();
                }
                GUILayout.FlexibleSpace();
            }
            GUILayout.EndVertical();
        }
        GUILayout.EndHorizontal();

        GUILayout.EndArea();
    }
}
