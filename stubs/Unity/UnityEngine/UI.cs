// Stand-in for UnityEngine.UI and UnityEngine.Events: Text, Image, RawImage, Button, Toggle, Slider (clamped,
// whole numbers), Dropdown, InputField, CanvasGroup, ScrollRect, Canvas, CanvasScaler. They hold their values;
// onValueChanged and onClick listeners fire when a value changes or a button is clicked.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	// Instantiate gives a copy its own event, whose listeners on objects inside the copied tree point at the copies.
	internal interface ICopiedEvent
	{
		object CopyFor(Func<object, object> map);
	}

	public class UnityEvent : ICopiedEvent
	{
		readonly List<Action> listeners = new List<Action>();
		public void AddListener(Action a) { listeners.Add(a); }
		public void Invoke() { foreach (Action a in listeners.ToArray()) a(); }
		object ICopiedEvent.CopyFor(Func<object, object> map)
		{
			UnityEvent copy = (UnityEvent)Activator.CreateInstance(GetType());
			foreach (Action a in listeners) copy.listeners.Add(a.Target == null ? a : (Action)Delegate.CreateDelegate(typeof(Action), map(a.Target), a.Method));
			return copy;
		}
	}

	public class UnityEvent<T> : ICopiedEvent
	{
		readonly List<Action<T>> listeners = new List<Action<T>>();
		public void AddListener(Action<T> a) { listeners.Add(a); }
		public void Invoke(T value) { foreach (Action<T> a in listeners.ToArray()) a(value); }
		object ICopiedEvent.CopyFor(Func<object, object> map)
		{
			UnityEvent<T> copy = (UnityEvent<T>)Activator.CreateInstance(GetType());
			foreach (Action<T> a in listeners) copy.listeners.Add(a.Target == null ? a : (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), map(a.Target), a.Method));
			return copy;
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public void SetNativeSize() { }
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public Sprite overrideSprite;
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		// A click as the user makes it: nothing happens unless the button is interactable and active.
		public void Click() { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
	}

	public class ToggleGroup : MonoBehaviour
	{
		internal readonly List<Toggle> toggles = new List<Toggle>();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool on;
		ToggleGroup groupField;
		public ToggleGroup group
		{
			get { return groupField; }
			set { if (groupField != null) groupField.toggles.Remove(this); groupField = value; if (value != null) value.toggles.Add(this); }
		}
		public bool isOn
		{
			get { return on; }
			set
			{
				// As in Unity's group without switch-off, the group's last toggle that is on stays on.
				if (on == value || (!value && groupField != null && !groupField.toggles.Exists(t => t != this && t.on))) return;
				on = value;
				if (value && groupField != null)
					foreach (Toggle t in groupField.toggles.ToArray())
						if (t != this) t.isOn = false;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		[SerializeField] float current, min, max = 1f;
		// As in Unity, a new minimum or maximum clamps the value again, and a change is announced.
		public float minValue { get { return min; } set { if (min == value) return; min = value; this.value = current; } }
		public float maxValue { get { return max; } set { if (max == value) return; max = value; this.value = current; } }
		public bool wholeNumbers;
		public float value
		{
			get { return current; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers) v = Mathf.Round(v);
				if (v == current) return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Dropdown : Selectable
	{
		public class OptionData
		{
			public string text;
			public OptionData(string text) { this.text = text; }
		}
		public class DropdownEvent : UnityEvent<int> { }
		public DropdownEvent onValueChanged = new DropdownEvent();
		public List<OptionData> options = new List<OptionData>();
		int current;
		public int value
		{
			get { return current; }
			set
			{
				int v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
				if (v == current) return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
		public void ClearOptions() { options.Clear(); current = 0; }
		public void AddOptions(List<string> names) { foreach (string n in names) options.Add(new OptionData(n)); }
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		string current = "";
		public string text
		{
			get { return current; }
			set
			{
				string v = value ?? "";
				if (v == current) return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content;
		public Vector2 normalizedPosition;
	}

	public class CanvasScaler : MonoBehaviour { }

}

namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}

	public class Canvas : Behaviour { }
}
