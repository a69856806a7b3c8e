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
		public bool allowSceneActivation = true;
		internal override bool KeepWaiting { get { return !isDone; } }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop, playOnAwake = true, mute;
		public Audio.AudioMixerGroup outputAudioMixerGroup;
		float playStarted = -1f;
		public bool isPlaying { get { return playStarted >= 0f && (loop || clip == null || Time.time - playStarted < clip.length); } }
		public void Play() { playStarted = Time.time; }
		public void PlayOneShot(AudioClip c) { }
		public void Stop() { playStarted = -1f; }
		public void Pause() { playStarted = -1f; }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }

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
	public struct Scene
	{
		public string name;
		public bool IsValid() { return name != null; }
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static string activeScene;
		static string pendingScene;
		static AsyncOperation pendingOperation;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		// The host registers each scene's content by name.
		public static void Register(string name, Action build) { scenes[name] = build; }

		public static Scene GetActiveScene() { return new Scene { name = activeScene }; }

		public static void LoadScene(string name) { LoadSceneAsync(name); }
		public static void LoadScene(int index) { throw new NotSupportedException("scenes are loaded by name"); }

		public static AsyncOperation LoadSceneAsync(string name)
		{
			if (!scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not registered");
			pendingScene = name;
			pendingOperation = new AsyncOperation();
			Engine.EndOfFrame -= LoadPending;
			Engine.EndOfFrame += LoadPending;
			return pendingOperation;
		}

		internal static void Reset() { pendingScene = null; pendingOperation = null; activeScene = null; }

		public static bool IsLoading { get { return pendingScene != null; } }

		static void LoadPending()
		{
			Engine.EndOfFrame -= LoadPending;
			if (pendingScene == null) return;
			string name = pendingScene;
			AsyncOperation op = pendingOperation;
			pendingScene = null;
			Engine.UnloadScene();
			activeScene = name;
			Engine.BuildScene(scenes[name]);
			op.isDone = true;
			if (sceneLoaded != null) sceneLoaded(new Scene { name = name }, LoadSceneMode.Single);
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
			get { if (currentField == null) currentField = new GameObject("EventSystem").AddComponent<EventSystem>(); return currentField; }
			set { currentField = value; }
		}
		public GameObject currentSelectedGameObject { get; private set; }
		// The host's clicks on map areas are never over the interface.
		public bool IsPointerOverGameObject() { return false; }
		public bool IsPointerOverGameObject(int pointerId) { return false; }
		public void SetSelectedGameObject(GameObject go) { currentSelectedGameObject = go; }
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }
		public InputButton button;
		public Vector2 position;
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

	public class EventTrigger : MonoBehaviour { }
}
