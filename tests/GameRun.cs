using System;
using System.Collections.Generic;
using System.IO;
using HexWar.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One run of the host, as README starts it: a data folder of its own, Random seeded, frames in simulated time.
public sealed class GameRun : IDisposable
{
	public readonly StringWriter output = new StringWriter();
	public readonly Host host;
	public readonly string folder;

	public GameRun(int seed = 1, string folder = null, Dictionary<string, int> prefs = null)
	{
		// Engine and the current game state are static, so each run clears them first; a game left
		// from an earlier run would otherwise carry into this one. Tests in this assembly also run
		// one at a time for the same reason.
		Engine.Reset();
		GameState.currentGameState = null;
		UnityEngine.Random.InitState(seed);
		// A given folder lets a second run reuse the data of an earlier one; without it every run
		// gets a fresh temporary folder.
		this.folder = folder ?? Directory.CreateTempSubdirectory("hexwar").FullName;
		Application.persistentDataPath = this.folder;
		if (prefs != null)
		{
			foreach (KeyValuePair<string, int> p in prefs) PlayerPrefs.SetInt(p.Key, p.Value);
			// Prefs are saved before the Host is built, so its Start already sees them.
			PlayerPrefs.Save();
		}
		host = new Host(output);
		host.Start();
	}

	// Every tutorial panel already seen, as for a player who has played before.
	public static Dictionary<string, int> TutorialsSeen()
	{
		return new Dictionary<string, int> { { Defines.Setting.Tutorial.ToString(), -1 } };
	}

	// Runs input lines as a user types them; returns what the host printed meanwhile.
	public string Run(params string[] lines)
	{
		// Measured before the lines run, so the result holds only what these lines printed.
		int start = output.GetStringBuilder().Length;
		foreach (string line in lines) host.Execute(line);
		return output.ToString().Substring(start);
	}

	public string Show(string name) { return host.Show(name); }

	public static T Find<T>(string name) where T : Component { return Host.Find(name).GetComponent<T>(); }

	public void Dispose() { Engine.Reset(); }
}
