// The start: does the engine's part alone. It builds the MainMenu or ViaLatina scene from the game's own
// classes, then reads a player's commands from standard input, one a line (see README.md).
using System;
using System.IO;
using EngineStandIn;
using UnityEngine;

Host.UsePrefsFile(Path.Combine(Directory.GetCurrentDirectory(), "game.prefs"));
Scenes.Register();
Host.RunBeforeSceneLoad(typeof(UIManager).Assembly);
Host.LoadScene(args.Length > 0 ? args[0] : "MainMenu");
string line;
while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
{
    Commands.Execute(line, Console.Out);
}
PlayerPrefs.Save();
Console.WriteLine(Host.QuitRequested ? "Application quit." : "End of input.");
