// Stand-in for Easy Save 2 (ES2): ES2.Exists and ES2.Delete of save files under Application.persistentDataPath.
using System.IO;
using UnityEngine;

public class ES2
{
	public static bool Exists(string path)
	{
		return File.Exists(GetFullPath(path));
	}

	public static void Delete(string path)
	{
		File.Delete(GetFullPath(path));
	}

	internal static string GetFullPath(string path)
	{
		return Path.Combine(Application.persistentDataPath, path);
	}
}
