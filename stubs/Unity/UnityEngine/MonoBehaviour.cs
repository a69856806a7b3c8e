// Stand-in for UnityEngine.MonoBehaviour, coroutines and their yield instructions (WaitForSeconds on scaled
// simulated time, WaitUntil, nested IEnumerator, a started Coroutine, CustomYieldInstruction).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine(this, routine);
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}
	}

	public class YieldInstruction
	{
		// True while the coroutine that yields this must wait.
		internal virtual bool KeepWaiting { get { return false; } }
		// True while the wait is one that frames end by themselves (time passing), not one for the user.
		internal virtual bool Pending { get { return true; } }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		readonly float until;
		/// <summary>
		/// Timed from construction here, not from the yield as in Unity.
		/// </summary>
		public WaitForSeconds(float seconds) { until = Time.time + seconds; }
		internal override bool KeepWaiting { get { return Time.time < until; } }
		internal override bool Pending { get { return Time.timeScale > 0f; } }
	}

	public abstract class CustomYieldInstruction : YieldInstruction, IEnumerator
	{
		public abstract bool keepWaiting { get; }
		internal override bool KeepWaiting { get { return keepWaiting; } }
		internal override bool Pending { get { return false; } }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingOn;
		internal bool finished;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		internal override bool KeepWaiting { get { return !finished; } }
		internal override bool Pending { get { return !finished && IsPending(); } }

		internal bool IsPending()
		{
			if (finished) return false;
			if (waitingOn is YieldInstruction)
			{
				YieldInstruction wait = (YieldInstruction)waitingOn;
				return !wait.KeepWaiting || wait.Pending;
			}
			return true;
		}

		// Runs the routine until its next wait; returns when it waits or ends.
		internal void Step()
		{
			if (finished) return;
			if (waitingOn is YieldInstruction && ((YieldInstruction)waitingOn).KeepWaiting) return;
			waitingOn = null;
			while (stack.Count > 0)
			{
				if (owner == null || !owner.gameObject.activeInHierarchy) { finished = true; return; }
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); finished = true; return; }
				if (!more) { stack.Pop(); continue; }
				object y = top.Current;
				if (y is YieldInstruction)
				{
					// A wait already over resumes in this same step; Unity resumes a frame later
					// at the earliest.
					if (((YieldInstruction)y).KeepWaiting) { waitingOn = y; return; }
					continue;
				}
				if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
				waitingOn = null;
				return;
			}
			finished = true;
		}
	}
}
