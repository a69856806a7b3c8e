// Stand-in for DOTween (DG.Tweening): nothing moves in between; a tween lands on its end value when its
// duration has passed in simulated time; WaitForCompletion waits for it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, OutBack, InBack }
	public enum PathType { Linear, CatmullRom }
	public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }
	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
	public delegate T DOGetter<T>();
	public delegate void DOSetter<T>(T value);

	public class Tween
	{
		internal float duration;
		internal float elapsed;
		internal int loops = 1;
		internal bool started, completed, killed;
		internal Action land = delegate { };

		internal Tween() { }
		internal Tween(float duration, Action land)
		{
			this.duration = duration;
			this.land = land;
			Start();
		}

		internal void Start()
		{
			if (started) return;
			started = true;
			Engine.AddTicker(Tick, loops < 0);
		}

		internal virtual bool Tick()
		{
			if (killed) return false;
			elapsed += Time.deltaTime;
			if (elapsed < duration && !(duration <= 0f)) return true;
			land();
			if (loops < 0 || --loops > 0) { elapsed = 0f; return true; }
			Complete();
			return false;
		}

		internal void Complete() { completed = true; }

		/// <summary>
		/// The complete argument is ignored in this stub: the tween just stops, and
		/// WaitForCompletion then finishes. In DOTween, Kill(true) first sets the target to its end
		/// value.
		/// </summary>
		public void Kill(bool complete) { killed = true; }
		public YieldInstruction WaitForCompletion() { return new WaitUntil(() => completed || killed); }
	}

	public class Tweener : Tween
	{
		internal Tweener(float duration, Action land) : base(duration, land) { }
	}

	public class Sequence : Tween
	{
		readonly List<Tween> parts = new List<Tween>();
		int index;

		internal Sequence() { }

		public Sequence Append(Tween t)
		{
			t.killed = true; // the sequence runs it
			parts.Add(t);
			return this;
		}

		public Sequence Play() { Start(); return this; }

		internal override bool Tick()
		{
			if (killed) return false;
			if (parts.Count == 0) { Complete(); return false; }
			Tween current = parts[index];
			current.elapsed += Time.deltaTime;
			if (current.elapsed < current.duration) return true;
			current.land();
			current.elapsed = 0f;
			if (++index < parts.Count) return true;
			index = 0;
			if (loops < 0 || --loops > 0) return true;
			Complete();
			return false;
		}
	}

	public static class DOTween
	{
		public static Sequence Sequence() { return new Sequence(); }
		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return new Tweener(duration, () => setter(endValue));
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { return t; }
		public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
		/// <summary>
		/// This is ignored here. In DOTween, SetLookAt turns the target to face along its path, so
		/// with this stub a DOPath leaves the rotation unchanged.
		/// </summary>
		public static T SetLookAt<T>(this T t, float lookAhead) where T : Tween { return t; }
	}

	public static class ShortcutExtensions
	{
		public static Tweener DORotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast) { return new Tweener(duration, () => t.eulerAngles = end); }
		public static Tweener DOScale(this Transform t, float end, float duration) { return new Tweener(duration, () => t.localScale = new Vector3(end, end, end)); }
		public static Tweener DOAnchorPosY(this RectTransform t, float end, float duration, bool snapping = false) { return new Tweener(duration, () => t.anchoredPosition = new Vector2(t.anchoredPosition.x, end)); }
		public static Tweener DOPivotY(this RectTransform t, float end, float duration) { return new Tweener(duration, () => t.pivot = new Vector2(t.pivot.x, end)); }
		public static Tweener DOFade(this Graphic g, float end, float duration) { return new Tweener(duration, () => g.color = new Color(g.color.r, g.color.g, g.color.b, end)); }
		public static Tweener DOFade(this CanvasGroup g, float end, float duration) { return new Tweener(duration, () => g.alpha = end); }

		// The unit lands on the path's last point, facing along its last leg.
		public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
		{
			return new Tweener(duration, () =>
			{
				if (path.Length == 0) return;
				Vector3 end = path[path.Length - 1];
				t.position = end;
			});
		}
	}
}
