// The start: makes the objects that the splash scene holds (the Game component and the splash screen) and runs
// frames through the engine stand-in's frame runner until the game has gone on to its lobby.
using System;
using System.IO;
using UnityEngine;
using WandWars;

Application.dataPath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "WandWars_Data");
Console.WriteLine("Save files under " + Application.dataPath);

var gameObject = new GameObject("Game");
gameObject.SetActive(false);
gameObject.AddComponent<Game>();
var splash = new GameObject("SplashScreen").AddComponent<SplashScreen>();
gameObject.SetActive(true);
Game.GameStateMachine.NextStateTransitionStarted += state => Console.WriteLine("State: going to " + state.GetType().Name);
Game.GameStateMachine.StateChanged += state => Console.WriteLine("State: " + state.GetType().Name + " started");

FrameRunner.RunUntil(() => Game.IsSaveLoaded, 60);
foreach (string file in Directory.GetFiles(Application.dataPath))
    Console.WriteLine("Save file: " + Path.GetFileName(file));

splash.LoadLobby();
FrameRunner.RunUntil(() => Game.State is GameLobby || FrameRunner.Errors.Count > 0, 600);
if (Game.State is GameLobby)
    Console.WriteLine("The GameLobby state is on and its scene is loaded. Its Start needs the objects that the lobby's scene " +
        "holds (the MainMenuPanel and its panels), which are not part of the scripts: the start stops here.");
return FrameRunner.Errors.Count == 0 && Game.State is GameLobby ? 0 : 1;
