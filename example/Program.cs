// The host's part, as Unity plays it for these scripts: a GameObject with IdnetSample, then
// frames (OnGUI of every behaviour, the coroutines). After each typed line it runs frames until
// the coroutines are done and prints the controls drawn. Lines: N (press control N), N TEXT
// (type into field N), send OBJECT METHOD TEXT (the page's SendMessage), quit.
using System;
using System.Reflection;
using System.Threading;
using UnityEngine;

new GameObject("IdnetSample").AddComponent<IdnetSample>();
RunFrames();
for (var line = Console.ReadLine(); line != null && line != "quit"; line = Console.ReadLine()) {
    var words = line.Split(' ', 4);
    if (words[0] == "send" && words.Length == 4) {
        GameObject.Find(words[1])?.SendMessage(words[2], words[3]);
    } else if (int.TryParse(words[0], out var number)) {
        GUI.Press(number, line.Length > words[0].Length ? line.Substring(words[0].Length + 1) : null);
    }
    RunFrames();
}

static void RunFrames() {
    var frames = 0;
    do {
        MonoBehaviour.StepCoroutines();
        GUI.NewFrame();
        foreach (var behaviour in MonoBehaviour.All.ToArray()) {
            GUI.enabled = true;
            var onGui = behaviour.GetType().GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            try {
                onGui?.Invoke(behaviour, null);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
            }
        }
        if (MonoBehaviour.Coroutines.Count > 0) {
            Thread.Sleep(10);
        }
    } while (MonoBehaviour.Coroutines.Count > 0 || ++frames < 2);
    Console.WriteLine("\n" + string.Join("\n", GUI.Drawn) + "\n>");
}
