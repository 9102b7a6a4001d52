// The start's commands: each line a player's action or a look at the scene (see README.md).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using EngineStandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Commands
{
    /// <summary>Runs one command line. Actions (key, click, enter, collide) are followed by one frame.</summary>
    public static void Execute(string line, TextWriter output)
    {
        int comment = line.IndexOf('#');
        string[] words = (comment >= 0 ? line.Substring(0, comment) : line).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        output.WriteLine("> " + string.Join(' ', words));
        string rest = string.Join(' ', words.Skip(1));
        try
        {
            switch (words[0])
            {
                case "wait":
                    Host.Run(Seconds(words[1]));
                    break;
                case "key":
                    Host.Press(Enum.Parse<KeyCode>(words[1]));
                    Host.Frame();
                    break;
                case "hold":
                    KeyCode key = Enum.Parse<KeyCode>(words[1]);
                    Host.Hold(key, true);
                    Host.Run(Seconds(words[2]));
                    Host.Hold(key, false);
                    break;
                case "click":
                    Button button = FindButton(rest);
                    string refused = button == null ? $"No shown button {rest}" : Host.Click(button);
                    if (refused != null) output.WriteLine(refused);
                    Host.Frame();
                    break;
                case "enter":
                    GameObject other = words.Length > 2 ? Find(words[2]) : Host.SceneObjects.FirstOrDefault(o => o.CompareTag("Player"));
                    Host.TriggerEnter(Find(words[1]), other);
                    Host.Frame();
                    break;
                case "collide":
                    Host.CollisionEnter(Find(words[1]), Find(words[2]));
                    Host.Frame();
                    break;
                case "show":
                    foreach (TMP_Text text in UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
                        output.WriteLine($"{PathOf(text.transform)}: {text.text.Replace("\n", " | ")}");
                    break;
                case "inspect":
                    output.WriteLine(Host.Describe(Find(rest)));
                    break;
                default:
                    output.WriteLine($"Unknown command {words[0]}: wait S, key K, hold K S, click NAME, enter NAME [OTHER], collide A B, show, inspect NAME");
                    break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
        {
            output.WriteLine($"Cannot run '{string.Join(' ', words)}': {e.Message}");
        }
    }

    private static float Seconds(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    private static GameObject Find(string name) =>
        Host.Find(name) ?? throw new ArgumentException($"no shown object named {name}");

    /// <summary>The button on the shown object of that name, or else the shown button whose text reads it.</summary>
    private static Button FindButton(string name)
    {
        Button[] buttons = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None);
        return buttons.FirstOrDefault(b => b.name == name)
            ?? buttons.FirstOrDefault(b => b.GetComponentInChildren<TMP_Text>()?.text == name);
    }

    private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
}
