// Host example: plays the engine's part for the client and no more. It sets the data folder, the
// resources folder and the screen, creates the Main component, and runs the frames, calling Main's
// Update and OnGUI as the engine does (OnApplicationFocus once at start).
// dotnet run --project examples/UnityHost -- [--frames N] [--acc ACCOUNT --pass PASSWORD] [--data FOLDER] [--draws]
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;

int frames = -1;
bool draws = false;
for (int i = 0; i < args.Length; i++)
{
	switch (args[i])
	{
	case "--frames": frames = int.Parse(args[++i]); break;
	case "--acc": GameCanvas.acc = args[++i]; break;
	case "--pass": GameCanvas.pass = args[++i]; break;
	case "--data": Application.persistentDataPath = System.IO.Path.GetFullPath(args[++i]); break;
	case "--draws": draws = true; break;
	default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
	}
}
Application.isPlaying = true;
Screen.width = 800;
Screen.height = 480;
Main main = new GameObject("Main").AddComponent<Main>();
Action<string, object[]> call = (name, arguments) => typeof(Main).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(main, arguments);
call("OnApplicationFocus", new object[] { true });
Stopwatch clock = Stopwatch.StartNew();
for (int frame = 0; frames < 0 || frame < frames; frame++)
{
	Time.frameCount = frame + 1;
	Time.realtimeSinceStartup = (float)clock.Elapsed.TotalSeconds;
	DrawLog.Clear();
	call("Update", null);
	call("OnGUI", null);
	Thread.Sleep(16);
}
if (draws)
{
	foreach (DrawRecord record in DrawLog.Draws)
	{
		Console.WriteLine(record);
	}
}
return 0;
