// The host example: does Unity's part for the game's scripts. It registers the scenes and prefabs, starts
// "Splash", then reads one user action a line from standard input and runs frames after each.
using System;
using System.IO;

namespace HexWar.Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Host host = new Host(Console.Out);
			if (args.Length > 0) UnityEngine.Application.persistentDataPath = Path.GetFullPath(args[0]);
			host.Start();
			string line;
			while (!host.Quit && (line = Console.ReadLine()) != null)
				host.Execute(line);
			if (!host.Quit) UnityEngine.Application.Quit();
			return 0;
		}
	}
}
