// Stand-in for UnityEngine.SceneManagement, UnityEngine.Audio, AudioSource and UnityEngine.EventSystems:
// a scene is content that the host registers by name; LoadScene removes the scene's objects (not the
// DontDestroyOnLoad ones) and builds that content at the end of the frame.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get { return isDone ? 1f : 0f; } }
		internal override bool KeepWaiting { get { return !isDone; } }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		float playStarted = -1f;
		/// <summary>
		/// If Play runs with no clip, this stub reports the source as playing from then on, unlike
		/// Unity, where a source without a clip plays nothing.
		/// </summary>
		public bool isPlaying { get { return playStarted >= 0f && (clip == null || Time.time - playStarted < clip.length); } }
		public void Play() { playStarted = Time.time; }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		public IEnumerable<KeyValuePair<string, float>> Values { get { return values; } }
		public bool SetFloat(string n, float value) { values[n] = value; return true; }
		public bool GetFloat(string n, out float value) { return values.TryGetValue(n, out value); }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static string pendingScene;
		static AsyncOperation pendingOperation;

		// The host registers each scene's content by name.
		public static void Register(string name, Action build) { scenes[name] = build; }

		public static void LoadScene(string name) { LoadSceneAsync(name); }

		public static AsyncOperation LoadSceneAsync(string name)
		{
			if (!scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not registered");
			pendingScene = name;
			pendingOperation = new AsyncOperation();
			Engine.EndOfFrame -= LoadPending;
			Engine.EndOfFrame += LoadPending;
			return pendingOperation;
		}

		internal static void Reset() { pendingScene = null; pendingOperation = null; }

		public static bool IsLoading { get { return pendingScene != null; } }

		static void LoadPending()
		{
			Engine.EndOfFrame -= LoadPending;
			if (pendingScene == null) return;
			string name = pendingScene;
			AsyncOperation op = pendingOperation;
			pendingScene = null;
			Engine.UnloadScene();
			Engine.BuildScene(scenes[name]);
			op.isDone = true;
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		static EventSystem currentField;
		public static EventSystem current
		{
			// When no event system exists, this stub creates one, unlike Unity, where current is
			// then null.
			get { if (currentField == null) currentField = new GameObject("EventSystem").AddComponent<EventSystem>(); return currentField; }
		}
		// The host's clicks on map areas are never over the interface.
		public bool IsPointerOverGameObject() { return false; }
		public bool IsPointerOverGameObject(int pointerId) { return false; }
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }
		public InputButton button;
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}
}
