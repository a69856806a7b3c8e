// Stand-in for UnityEngine's assets and Resources.Load: text assets read from the game data folder (Resources
// beside the build), prefabs that the host registers, and blank placeholders for art (Texture, Texture2D,
// Sprite, Material, Shader, AudioClip).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Text assets come only from files with one of five text extensions in the data folder, and
	/// all other art is a blank 1×1 or empty object, so nothing here draws or sounds as Unity's
	/// assets do.
	/// </summary>
	public class TextAsset : Object
	{
		public byte[] bytes { get; private set; }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public TextAsset(byte[] bytes) { this.bytes = bytes; }
		public TextAsset(string text) { bytes = Encoding.UTF8.GetBytes(text); }
		public override string ToString() { return text; }
	}

	public class Texture : Object
	{
		public int width = 1, height = 1;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>
		/// Always white, whatever the coordinates; Unity samples the texture's pixels.
		/// </summary>
		public Color GetPixelBilinear(float u, float v) { return Color.white; }
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		/// <summary>
		/// The rect and pivot are ignored, and the sprite keeps only the texture.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture }; }
	}

	public class Shader : Object { }

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Shader shader;
		public Texture mainTexture = new Texture2D(1, 1);
		public void SetColor(string n, Color c) { colors[n] = c; }
		public Color GetColor(string n) { Color c; return colors.TryGetValue(n, out c) ? c : Color.white; }
	}

	public class AudioClip : Object
	{
		float[] data = new float[0];
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
		}
		public bool GetData(float[] buffer, int offset) { Array.Copy(data, offset, buffer, 0, Math.Min(buffer.Length, data.Length - offset)); return true; }
		public bool SetData(float[] buffer, int offset) { Array.Copy(buffer, 0, data, offset, Math.Min(buffer.Length, data.Length - offset)); return true; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static readonly string[] textExtensions = { ".xml", ".txt", ".json", ".bytes", ".csv" };

		// The game data folder: Resources beside the build.
		static readonly string dataFolder = Path.Combine(AppContext.BaseDirectory, "Resources");

		// Registers a prefab under its Resources path; build makes it as an asset (no frames, not found by Find).
		public static void AddPrefab(string path, Func<GameObject> build) { prefabs[path] = Engine.CreateAsset(build); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			GameObject prefab;
			if (prefabs.TryGetValue(path, out prefab) && type.IsAssignableFrom(typeof(GameObject))) return prefab;
			if (type == typeof(Object) || type == typeof(TextAsset))
				foreach (string ext in textExtensions)
				{
					string file = Path.Combine(dataFolder, path + ext);
					if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
				}
			if (prefab != null) return prefab;
			if (type == typeof(Sprite)) return new Sprite { name = path, texture = new Texture2D(1, 1) };
			if (type == typeof(AudioClip)) return AudioClip.Create(path, 0, 1, 44100, false);
			if (type == typeof(Material)) return new Material { name = path };
			if (type == typeof(Shader)) return new Shader { name = path };
			if (type == typeof(Object) && (path.StartsWith("Prefabs/") || path.Contains("Prefab"))) return null;
			if (type == typeof(Object) || typeof(Texture).IsAssignableFrom(type)) return new Texture2D(1, 1) { name = path };
			return null;
		}
	}

	// Stand-in for Unity's WWWForm: the fields of a form post.
	public class WWWForm
	{
		public readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}
}
