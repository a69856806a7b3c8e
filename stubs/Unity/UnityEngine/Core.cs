// Stand-in for UnityEngine's static services: Time (simulated), Debug (to standard output), Application,
// PlayerPrefs (kept in a file under Application.persistentDataPath), Random (one seeded System.Random),
// Screen, QualitySettings and Input (set by the host's input lines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Values come from the host, not the device: time moves only by the fixed steps the host runs,
	/// the screen size is fixed, and input holds only what the host presses, with no touches.
	/// </summary>
	public static class Time
	{
		static float scale = 1f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float timeScale { get { return scale; } set { scale = value; } }

		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			deltaTime = dt * scale;
			time += deltaTime;
		}
		internal static void Reset() { time = 0; deltaTime = 0; unscaledDeltaTime = 0; scale = 1f; }
	}

	public static class Debug
	{
		public static Action<string> output = Console.WriteLine;
		public static void Log(object message) { output(message == null ? "Null" : message.ToString()); }
		public static void Log(object message, Object context) { Log(message); }
		/// <summary>
		/// Writes an ordinary line that starts with "Error:", rather than a message at Unity's
		/// error level.
		/// </summary>
		public static void LogError(object message) { Log("Error: " + message); }
		public static void LogException(Exception e) { Log("Exception: " + e); }
	}


	public static class Application
	{
		static string dataPath = Path.Combine(Path.GetTempPath(), "HexWar");
		/// <summary>
		/// Unlike Unity, this can be set; setting it drops the cached PlayerPrefs, so the next read
		/// loads the file in the new folder.
		/// </summary>
		public static string persistentDataPath { get { Directory.CreateDirectory(dataPath); return dataPath; } set { dataPath = value; PlayerPrefs.Reload(); } }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		/// <summary>
		/// Only stored; nothing here caps the frame rate as Unity does.
		/// </summary>
		public static int targetFrameRate = -1;
		public static bool isQuitting { get; private set; }
		// As Unity does on quitting, the settings are written.
		public static void Quit() { isQuitting = true; PlayerPrefs.Save(); }
		internal static void Reset() { isQuitting = false; }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
						}
				}
				return values;
			}
		}

		internal static void Reload() { values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { string v; int i; return Values.TryGetValue(key, out v) && int.TryParse(v, out i) ? i : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }
		public static void Save()
		{
			File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
		}
	}

	public static class Random
	{
		static System.Random random = new System.Random();
		public static void InitState(int seed) { random = new System.Random(seed); }
		public static float value { get { return (float)random.NextDouble(); } }
		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
		/// <summary>
		/// NextDouble is below 1, so max itself never comes back, whereas Unity's float Range can
		/// return max.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
		// A uniformly random rotation (from three uniform numbers).
		public static Quaternion rotation
		{
			get
			{
				double u1 = random.NextDouble(), u2 = random.NextDouble() * 2 * Math.PI, u3 = random.NextDouble() * 2 * Math.PI;
				double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}
		public static Vector3 onUnitSphere { get { return new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)).normalized; } }
	}

	public struct Resolution { }

	public static class Screen
	{
		public static int width = 1920;
		public static int height = 1080;
	}

	public static class QualitySettings
	{
		public static int vSyncCount = 1;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space, Delete, UpArrow, DownArrow, RightArrow, LeftArrow,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, F1, F2, F3, F4, LeftShift, LeftControl
	}

	// The mouse, keys and touches of this frame, set by the host's input lines.
	public static class Input
	{
		public static Vector3 mousePosition;
		/// <summary>
		/// Always 0, and GetTouch gives an empty Touch for any index, so touch input never arrives.
		/// </summary>
		public static int touchCount { get { return 0; } }
		static readonly HashSet<int> buttonsDown = new HashSet<int>(), buttonsHeld = new HashSet<int>(), buttonsUp = new HashSet<int>();
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static Touch GetTouch(int i) { return new Touch(); }
		public static bool GetMouseButtonDown(int b) { return buttonsDown.Contains(b); }
		public static bool GetMouseButtonUp(int b) { return buttonsUp.Contains(b); }
		public static bool GetMouseButton(int b) { return buttonsHeld.Contains(b); }
		public static bool GetKeyDown(KeyCode k) { return keysDown.Contains(k); }

		public static void PressMouseButton(int b) { buttonsDown.Add(b); buttonsHeld.Add(b); }
		public static void ReleaseMouseButton(int b) { buttonsHeld.Remove(b); buttonsUp.Add(b); }
		public static void PressKey(KeyCode k) { keysDown.Add(k); }
		// Clears the presses of the frame that has run.
		public static void EndFrame() { buttonsDown.Clear(); buttonsUp.Clear(); keysDown.Clear(); }
		// No button held and the mouse at the corner, as when the player starts (between tests).
		internal static void Reset() { EndFrame(); buttonsHeld.Clear(); mousePosition = Vector3.zero; }
	}
}
