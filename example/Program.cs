// The start: does the host's part, as the Unity player would. Runs the game's start-up methods,
// loads the first scene and runs frames until the game quits or the frame count is reached, then
// closes the game.
// Usage: dotnet run --project example -- [first scene] [frames]
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

string firstScene = args.Length > 0 ? args[0] : "PrivacyPolicyScene";
int frames = args.Length > 1 ? int.Parse(args[1]) : 600;

var game = typeof(game.GameController).Assembly;
Host.RunInitializers(game, RuntimeInitializeLoadType.BeforeSceneLoad);
SceneManager.LoadScene(firstScene);
Host.RunInitializers(game, RuntimeInitializeLoadType.AfterSceneLoad);
int run = Host.Run(frames);
// The player is closed when the frames are done, as a user would close it.
Application.Quit();

Console.WriteLine("Ran " + run + " frames; scene " + SceneManager.GetActiveScene().name + (Host.QuitRequested ? "; quit" : ""));
