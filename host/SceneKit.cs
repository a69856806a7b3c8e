// Small helpers that build scene content as Unity's editor would hold it: objects under parents, components,
// and a reflection helper that creates the plain objects that a component's public fields name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace HexWar.Host
{
	public static class SceneKit
	{
		static readonly Assembly game = typeof(GameController).Assembly;

		public static GameObject Obj(string name, GameObject parent = null, bool active = true)
		{
			GameObject go = new GameObject(name);
			if (parent != null) go.transform.SetParent(parent.transform, false);
			if (!active) go.SetActive(false);
			return go;
		}

		public static T Add<T>(string name, GameObject parent = null) where T : Component
		{
			return Obj(name, parent).AddComponent<T>();
		}

		public static Text Label(string name, GameObject parent, string text = "")
		{
			Text t = Add<Text>(name, parent);
			t.text = text;
			return t;
		}

		public static Slider Slider(string name, GameObject parent, float min, float max, float value)
		{
			Slider s = Add<Slider>(name, parent);
			s.wholeNumbers = true;
			s.minValue = min;
			s.maxValue = max;
			s.value = value;
			return s;
		}

		// A save slot: its button saves or loads; "Save" holds the time, scenario name and round, "NoSave" the empty slot.
		public static GameObject SaveSlot(string name, GameObject parent, Action click)
		{
			Button button = Add<Button>(name, parent);
			button.onClick.AddListener(click);
			GameObject save = Obj("Save", button.gameObject, false);
			Label("Time", save);
			Label("ScenarioName", save);
			Label("Round", save);
			Label("NoSave", button.gameObject, "No Save");
			return button.gameObject;
		}

		// Fills the null public fields of every game component under root (and of those it creates) with plain
		// objects named after the fields: game components already in the scene are found, others are made.
		public static void FillFields(GameObject root, bool searchScene = true)
		{
			scope = searchScene ? null : root;
			Queue<Component> queue = new Queue<Component>(root.GetComponentsInChildren<Component>(true).Where(IsGame));
			while (queue.Count > 0)
			{
				Component c = queue.Dequeue();
				foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					if (f.DeclaringType.Assembly != game) continue;
					Type t = f.FieldType;
					if (t.IsArray && typeof(Object).IsAssignableFrom(t.GetElementType()))
					{
						Array a = (Array)f.GetValue(c);
						if (a == null) continue;
						for (int i = 0; i < a.Length; i++)
							if ((Object)a.GetValue(i) == null) a.SetValue(Make(t.GetElementType(), Name(f.Name) + i, c.gameObject, queue), i);
						continue;
					}
					if (!typeof(Object).IsAssignableFrom(t) || (Object)f.GetValue(c) != null) continue;
					Object made = Make(t, Name(f.Name), c.gameObject, queue);
					if (made != null) f.SetValue(c, made);
				}
			}
		}

		static GameObject scope;

		static bool IsGame(Component c) { return c != null && c.GetType().Assembly == game; }

		static string Name(string field) { return char.ToUpperInvariant(field[0]) + field.Substring(1); }

		static Object Make(Type t, string name, GameObject owner, Queue<Component> queue)
		{
			if (t == typeof(GameObject)) return Obj(name, owner);
			if (t == typeof(RectTransform) || t == typeof(Transform)) return Obj(name, owner).transform;
			if (typeof(Component).IsAssignableFrom(t))
			{
				if (t.Assembly == game)
				{
					GameObject[] roots = scope == null ? Engine.SceneRoots() : new[] { scope };
					Object existing = roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).FirstOrDefault(x => t.IsInstanceOfType(x));
					if (existing != null) return existing;
				}
				if (t.IsAbstract) return null;
				Component made = Obj(name, owner).AddComponent(t);
				if (IsGame(made)) queue.Enqueue(made);
				return made;
			}
			if (t == typeof(Sprite)) return new Sprite { name = name, texture = new Texture2D(1, 1) };
			if (t == typeof(Texture) || t == typeof(Texture2D)) return new Texture2D(1, 1) { name = name };
			if (t == typeof(Material)) return new Material { name = name };
			if (t == typeof(Shader)) return new Shader { name = name };
			if (t == typeof(AudioClip)) return AudioClip.Create(name, 44100, 1, 44100, false);
			if (t == typeof(AudioMixer)) return Scenes.audioMixer;
			return null;
		}
	}
}
