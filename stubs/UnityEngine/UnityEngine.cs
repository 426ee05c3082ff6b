// Stand-in for the Unity engine: only the members that the scripts in src/ call, so that they
// build and run outside Unity. The GUI is drawn as numbered text, WWW does real HTTP and
// PlayerPrefs are kept in a file. The example program plays the host that Unity would be.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine {
    /// <summary>
    ///     An object of the scene, found by its name.
    /// </summary>
    public class GameObject {
        private static readonly List<GameObject> All = new List<GameObject>();

        public string name;

        public GameObject(string name) {
            this.name = name;
            All.Add(this);
        }

        /// <summary>
        ///     Adds the behaviour and runs its Awake, as Unity does.
        /// </summary>
        public T AddComponent<T>() where T : MonoBehaviour, new() {
            var component = new T { gameObject = this };
            MonoBehaviour.All.Add(component);
            component.Call("Awake");
            return component;
        }

        public static GameObject Find(string name) {
            return All.Find(g => g.name == name);
        }

        /// <summary>
        ///     Calls the method on every behaviour of this object that has it.
        /// </summary>
        public void SendMessage(string methodName, object value) {
            var received = MonoBehaviour.All.Where(b => b.gameObject == this).Count(b => b.Call(methodName, value));
            if (received == 0) {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }

    /// <summary>
    ///     Base of the scripts. All and Coroutines are what the host runs each frame.
    /// </summary>
    public class MonoBehaviour {
        public static readonly List<MonoBehaviour> All = new List<MonoBehaviour>();
        public static readonly List<IEnumerator> Coroutines = new List<IEnumerator>();

        public GameObject gameObject { get; internal set; }

        public string name => gameObject.name;

        /// <summary>
        ///     Runs the routine up to its first yield; the host resumes it each frame.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) {
            Coroutines.Add(routine);
            Step(routine);
        }

        /// <summary>
        ///     Resumes every routine whose WWW is done, as a frame of Unity does.
        /// </summary>
        public static void StepCoroutines() {
            foreach (var routine in Coroutines.ToArray()) {
                if (!(routine.Current is WWW www) || www.isDone) {
                    Step(routine);
                }
            }
        }

        private static void Step(IEnumerator routine) {
            try {
                if (routine.MoveNext()) {
                    return;
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
            Coroutines.Remove(routine);
        }

        internal bool Call(string methodName, params object[] args) {
            var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, args.Select(a => a.GetType()).ToArray(), null);
            try {
                method?.Invoke(this, args);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
            }
            return method != null;
        }

        public override string ToString() {
            return name + " (" + GetType().Name + ")";
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }

        public static void LogError(object message) {
            Console.WriteLine("ERROR: " + message);
        }

        public static void LogException(Exception exception) {
            Console.WriteLine("EXCEPTION: " + exception.GetType().Name + ": " + exception.Message);
        }
    }

    public static class Application {
        /// <summary>
        ///     There is no page hosting the player here: the script is printed.
        /// </summary>
        public static void ExternalEval(string script) {
            Console.WriteLine("ExternalEval: " + script);
        }
    }

    /// <summary>
    ///     Kept in the file that UNITY_PLAYERPREFS names, else PlayerPrefs.json.
    /// </summary>
    public static class PlayerPrefs {
        private static readonly string Path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? "PlayerPrefs.json";
        private static readonly Dictionary<string, string> Values = System.IO.File.Exists(Path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(Path))
            : new Dictionary<string, string>();

        public static bool HasKey(string key) {
            return Values.ContainsKey(key);
        }

        public static string GetString(string key) {
            return Values.TryGetValue(key, out var value) ? value : "";
        }

        public static void SetString(string key, string value) {
            Values[key] = value;
            Save();
        }

        public static void DeleteKey(string key) {
            Values.Remove(key);
            Save();
        }

        private static void Save() {
            System.IO.File.WriteAllText(Path, JsonSerializer.Serialize(Values));
        }
    }

    /// <summary>
    ///     A GET, or a POST when there is data, done with HttpClient (which honours HTTP_PROXY).
    /// </summary>
    public class WWW {
        private static readonly HttpClient Client = new HttpClient();
        private readonly Task _request;

        public WWW(string url) : this(url, null, null) {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) {
                request.Content = new ByteArrayContent(postData);
                foreach (var header in headers) {
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            _request = Send(request);
        }

        public string text { get; private set; } = "";
        public string error { get; private set; }
        public bool isDone => _request.IsCompleted;

        private async Task Send(HttpRequestMessage request) {
            try {
                var response = await Client.SendAsync(request);
                text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode) {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            } catch (Exception e) {
                error = e.Message;
            }
        }
    }

    /// <summary>
    ///     Draws each control as a numbered line of Drawn; Press(n) clicks control n in the next pass.
    /// </summary>
    public static class GUI {
        public static bool enabled = true;
        public static Color color;
        public static readonly List<string> Drawn = new List<string>();
        private static int _pressed;
        private static string _typed;

        public static void Press(int number, string typed) {
            _pressed = number;
            _typed = typed;
        }

        public static void NewFrame() {
            Drawn.Clear();
        }

        public static void Box(Rect position, string text) {
            Draw("box", text);
        }

        /// <summary>
        ///     Returns true when this control was pressed and is enabled.
        /// </summary>
        internal static bool Draw(string kind, string text) {
            Drawn.Add(string.Format("{0,3} {1}{2}: {3}", Drawn.Count + 1, kind, enabled ? "" : " (disabled)", text));
            var pressed = _pressed == Drawn.Count;
            if (pressed) {
                _pressed = 0;
            }
            return pressed && enabled;
        }

        internal static string Field(string shown, string text) {
            return Draw("field", shown) ? _typed ?? "" : text;
        }
    }

    public static class GUILayout {
        public static void BeginArea(Rect screenRect) {
        }

        public static void EndArea() {
        }

        public static void BeginHorizontal() {
        }

        public static void EndHorizontal() {
        }

        public static void BeginVertical() {
        }

        public static void EndVertical() {
        }

        public static void Space(float pixels) {
        }

        public static void FlexibleSpace() {
        }

        public static void Label(string text, GUIStyle style = null) {
            GUI.Draw("label", text);
        }

        public static bool Button(string text, params GUILayoutOption[] options) {
            return GUI.Draw("button", text);
        }

        public static bool Toggle(bool value, string text) {
            return GUI.Draw(value ? "toggle [x]" : "toggle [ ]", text) ? !value : value;
        }

        public static string TextField(string text) {
            return GUI.Field(text, text);
        }

        public static string PasswordField(string password, char maskChar) {
            return GUI.Field(new string(maskChar, password.Length), password);
        }

        public static GUILayoutOption MaxHeight(float maxHeight) {
            return new GUILayoutOption();
        }
    }

    public class GUILayoutOption {
    }

    public class GUIStyle {
        public int fontSize;
        public bool wordWrap;
    }

    public struct Rect {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Screen {
        public static int width = 1024;
        public static int height = 768;
    }

    /// <summary>
    ///     Only named: nothing is rendered here.
    /// </summary>
    public struct Color {
        public static Color cyan, green, yellow, red;
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
        }
    }

    public static class Random {
        private static readonly System.Random Generator = new System.Random();

        /// <summary>
        ///     A whole number from min up to, not including, max.
        /// </summary>
        public static int Range(int min, int max) {
            return Generator.Next(min, max);
        }
    }
}
