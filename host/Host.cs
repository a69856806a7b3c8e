// The host's frame loop and input lines (../shared/DESIGN.md, "The host"):
//   <object> <method> [args]   calls that public method of the named object's component (or of the object, e.g.
//                              SetActive), as a button would
//   set <object> <value>       types into an InputField, or sets a Toggle, Slider or Dropdown
//   click [<map area>] [right] a mouse click, taken by MapArea.Update's own mouse and ray check
//   key <KeyCode>              a key press
//   show <object>              prints whether it is active and visible, and the texts and values under it
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace HexWar.Host
{
	public class Host
	{
		readonly TextWriter output;

		// Frames run after an input line until nothing is pending, or this many have run.
		public int frameCap = 200000;
		// A user's next action comes at least this long (simulated seconds) after the last one: what moves in
		// frames without a coroutine or tween to wait on (a card sliding to the centre, the camera) has arrived.
		public float userDelay = 1f;
		public bool Quit { get { return Application.isQuitting; } }

		public Host(TextWriter output)
		{
			this.output = output;
			Debug.output = line => output.WriteLine(line);
		}

		public void Start()
		{
			Scenes.Register();
			SceneManager.LoadScene("Splash");
			RunUntilIdle();
		}

		// Runs frames until nothing waits on them; returns the count run.
		public int RunUntilIdle(float minTime = 0f)
		{
			int frames = 0;
			do
			{
				Engine.RunFrame();
				frames++;
			} while ((frames * Engine.FrameTime < minTime || Engine.Pending || SceneManager.IsLoading) && frames < frameCap && !Quit);
			return frames;
		}

		public void Execute(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return;
			output.WriteLine("> " + line);
			try
			{
				List<string> words = Split(line);
				switch (words[0])
				{
					case "set": Set(words[1], string.Join(" ", words.Skip(2))); break;
					case "click": Click(words.Skip(1).ToList()); return;
					case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); break;
					case "show": output.Write(Show(string.Join(" ", words.Skip(1)))); return;
					default: Call(words[0], words[1], words.Skip(2).ToList()); break;
				}
			}
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				output.WriteLine("error: " + e.Message);
			}
			RunUntilIdle(userDelay);
		}

		static List<string> Split(string line)
		{
			List<string> words = new List<string>();
			StringBuilder word = null;
			bool quoted = false;
			foreach (char c in line)
			{
				if (c == '"') { quoted = !quoted; if (word == null) word = new StringBuilder(); continue; }
				if (char.IsWhiteSpace(c) && !quoted) { if (word != null) words.Add(word.ToString()); word = null; continue; }
				if (word == null) word = new StringBuilder();
				word.Append(c);
			}
			if (word != null) words.Add(word.ToString());
			return words;
		}

		// Finds a scene object by name or path, active ones first; "name#2" is the second of that name.
		public static GameObject Find(string name)
		{
			int hash = name.LastIndexOf('#');
			if (hash > 0)
			{
				string n = name.Substring(0, hash);
				return Engine.SceneRoots().SelectMany(r => r.GetComponentsInChildren<Transform>(false))
					.Where(t => t.name == n.Split('/').Last() && Path(t).EndsWith(n)).ElementAt(int.Parse(name.Substring(hash + 1)) - 1).gameObject;
			}
			GameObject go = GameObject.Find(name);
			if (go != null) return go;
			string last = name.Split('/').Last();
			foreach (GameObject root in Engine.SceneRoots())
				foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
					if (t.name == last && (last == name || Path(t).EndsWith(name))) return t.gameObject;
			throw new ArgumentException("no object '" + name + "'");
		}

		static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

		void Call(string objectName, string methodName, List<string> args)
		{
			GameObject go = Find(objectName);
			foreach (object c in go.GetComponents<MonoBehaviour>().Cast<object>().Append(go))
				foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
				{
					if (m.Name != methodName) continue;
					ParameterInfo[] ps = m.GetParameters();
					int needed = ps.Count(p => p.ParameterType != typeof(BaseEventData) && p.ParameterType != typeof(PointerEventData));
					if (needed != args.Count) continue;
					object[] values = new object[ps.Length];
					int a = 0;
					for (int i = 0; i < ps.Length; i++)
					{
						Type t = ps[i].ParameterType;
						if (t == typeof(BaseEventData) || t == typeof(PointerEventData))
							values[i] = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
						else values[i] = Convert(args[a++], t);
					}
					m.Invoke(c, values);
					return;
				}
			throw new ArgumentException("'" + objectName + "' has no method " + methodName + " taking " + args.Count + " arguments");
		}

		static object Convert(string text, Type type)
		{
			if (type == typeof(string)) return text;
			if (type == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
			if (type == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture);
			if (type == typeof(bool)) return bool.Parse(text);
			if (type.IsEnum) return Enum.Parse(type, text, true);
			if (type == typeof(GameObject)) return Find(text);
			if (typeof(Component).IsAssignableFrom(type)) return Find(text).GetComponent(type);
			throw new ArgumentException("cannot pass '" + text + "' as " + type.Name);
		}

		void Set(string objectName, string value)
		{
			GameObject go = Find(objectName);
			InputField input = go.GetComponent<InputField>();
			Toggle toggle = go.GetComponent<Toggle>();
			Slider slider = go.GetComponent<Slider>();
			Dropdown dropdown = go.GetComponent<Dropdown>();
			if (input != null) input.text = value;
			else if (toggle != null) toggle.isOn = bool.Parse(value);
			else if (slider != null) slider.value = float.Parse(value, CultureInfo.InvariantCulture);
			else if (dropdown != null)
			{
				int index = dropdown.options.FindIndex(o => o.text == value);
				dropdown.value = index >= 0 ? index : int.Parse(value);
			}
			else throw new ArgumentException("'" + objectName + "' takes no value");
		}

		// A mouse click: pressed in one frame, released in the next, over the map area if one is named.
		void Click(List<string> words)
		{
			int button = words.Contains("right") ? 1 : 0;
			words.Remove("right");
			if (words.Count > 0)
			{
				Vector3 p = Find(words[0]).transform.position;
				Input.mousePosition = new Vector3(p.x, p.z, 0f);
			}
			Input.PressMouseButton(button);
			Engine.RunFrame();
			Input.ReleaseMouseButton(button);
			RunUntilIdle(userDelay);
		}

		// Whether the object is active and visible, and the texts and values under it.
		public string Show(string objectName)
		{
			GameObject go = Find(objectName);
			StringBuilder s = new StringBuilder();
			s.AppendLine(objectName + ": " + (go.activeInHierarchy ? "active" : "inactive") + ", " + (Visible(go) ? "visible" : "hidden"));
			foreach (Transform t in go.GetComponentsInChildren<Transform>(false))
			{
				if (Shrunk(t, go.transform)) continue;
				string path = t == go.transform ? "." : Path(t).Substring(Path(go.transform).Length + 1);
				string value = Describe(t.gameObject);
				if (value != null) s.AppendLine("  " + path + ": " + value);
			}
			return s.ToString();
		}

		// Whether t or a parent of it below top is scaled to nothing, as a pip that has shrunk away.
		static bool Shrunk(Transform t, Transform top)
		{
			for (; t != top; t = t.parent)
				if (t.localScale.x == 0f || t.localScale.y == 0f) return true;
			return false;
		}

		public static bool Visible(GameObject go)
		{
			if (!go.activeInHierarchy) return false;
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				CanvasGroup g = t.GetComponent<CanvasGroup>();
				if (g != null && g.alpha <= 0f) return false;
				if (t.localScale.x == 0f || t.localScale.y == 0f) return false;
			}
			return true;
		}

		static string Describe(GameObject go)
		{
			List<string> parts = new List<string>();
			Text text = go.GetComponent<Text>();
			if (text != null && text.text != "") parts.Add("\"" + text.text + "\"");
			TMP_Text tmp = go.GetComponent<TMP_Text>();
			if (tmp != null && tmp.text != "") parts.Add("\"" + tmp.text + "\"");
			InputField input = go.GetComponent<InputField>();
			if (input != null) parts.Add("input \"" + input.text + "\"");
			Toggle toggle = go.GetComponent<Toggle>();
			if (toggle != null) parts.Add("toggle " + (toggle.isOn ? "on" : "off"));
			Slider slider = go.GetComponent<Slider>();
			if (slider != null) parts.Add("slider " + slider.value.ToString(CultureInfo.InvariantCulture));
			Dropdown dropdown = go.GetComponent<Dropdown>();
			if (dropdown != null) parts.Add("dropdown " + (dropdown.options.Count > dropdown.value ? dropdown.options[dropdown.value].text : dropdown.value.ToString()));
			Image image = go.GetComponent<Image>();
			if (image != null && image.sprite != null) parts.Add("image " + (string.IsNullOrEmpty(image.sprite.name) && image.sprite.texture != null ? image.sprite.texture.name : image.sprite.name));
			MapArea area = go.GetComponent<MapArea>();
			if (area != null) parts.Add("colour " + (Color32)go.GetComponent<Renderer>().material.GetColor("_MainColor"));
			Selectable selectable = go.GetComponent<Selectable>();
			if (selectable != null && !selectable.interactable) parts.Add("not interactable");
			AudioSource audio = go.GetComponent<AudioSource>();
			if (audio != null && audio.clip != null) parts.Add("audio " + audio.clip.name + (audio.isPlaying ? " playing" : " stopped"));
			foreach (MonoBehaviour m in go.GetComponents<MonoBehaviour>())
				foreach (FieldInfo f in m.GetType().GetFields().Where(f => f.FieldType == typeof(UnityEngine.Audio.AudioMixer)))
				{
					UnityEngine.Audio.AudioMixer mixer = (UnityEngine.Audio.AudioMixer)f.GetValue(m);
					if (mixer != null) parts.Add("mixer " + string.Join(" ", mixer.Values.Select(v => v.Key + "=" + (v.Value + 0f).ToString("0.#", CultureInfo.InvariantCulture))));
				}
			UniWebView web = go.GetComponent<UniWebView>();
			if (web != null) parts.Add("web view " + (web.isShown ? "shown " : "hidden ") + web.loadedUrl);
			CanvasGroup group = go.GetComponent<CanvasGroup>();
			if (group != null && group.alpha <= 0f) parts.Add("hidden");
			if (image != null && image.overrideSprite != null) parts.Add("shows " + image.overrideSprite.name);
			Tooltip tooltip = go.GetComponent<Tooltip>();
			if (tooltip != null && !string.IsNullOrEmpty(tooltip.tip)) parts.Add("tooltip \"" + tooltip.tip + "\"");
			if (area != null && area.mapUnits.Count > 0) parts.Add("units " + string.Join(", ", area.mapUnits.Select(u => u.side + " " + u)));
			if (area != null && area.movingUnits.Count > 0) parts.Add("moving " + string.Join(", ", area.movingUnits.Select(u => u.side + " " + u)));
			if (area != null && area.highlighted) parts.Add("highlighted");
			return parts.Count == 0 ? null : string.Join(", ", parts);
		}
	}
}
