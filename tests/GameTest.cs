// Test helpers: every test starts from a fresh engine stand-in with empty prefs, builds its scene with the
// start's own builder and drives it with the start's own commands.
using System;
using System.IO;
using System.Linq;
using EngineStandIn;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Host.Reset();
        Host.Echo = false;
        Scenes.Register();
    }

    public void Dispose() => Host.Reset();

    /// <summary>Builds the scene and runs its first frame, so every Start has run.</summary>
    protected static void Load(string scene)
    {
        Host.LoadScene(scene);
        Host.Frame();
    }

    /// <summary>Runs the start's commands; returns what they printed.</summary>
    protected static string Run(params string[] lines)
    {
        var output = new StringWriter();
        foreach (string line in lines) Commands.Execute(line, output);
        return output.ToString();
    }

    /// <summary>The text of the shown object of that name, or null when it is not shown.</summary>
    protected static string Text(string name) => Host.Find(name)?.GetComponent<TMP_Text>()?.text;

    protected static bool Shown(string name) => Host.Find(name) != null;

    protected static bool Logged(string part) => Host.Logs.Any(l => l.Contains(part));

    protected static T Get<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();

    /// <summary>Boost messages currently shown by the message pool.</summary>
    protected static string[] Messages() =>
        UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None).Where(t => t.name.StartsWith("BoostText")).Select(t => t.text).ToArray();

    protected static void NoExceptions() => Assert.Equal(0, Host.Exceptions);
}
