// Stand-in for UnityEngine.Transform and RectTransform: position, rotation and scale in a parent hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentField;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentField; }
			set { SetParent(value, true); }
		}

		public Transform root { get { Transform t = this; while (t.parentField != null) t = t.parentField; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			bool wasActive = gameObject.activeInHierarchy;
			if (parentField != null) parentField.children.Remove(this);
			else Engine.roots.Remove(gameObject);
			parentField = p;
			Engine.Changed();
			if (p != null) p.children.Add(this);
			else if (!gameObject.isAsset) Engine.roots.Add(gameObject);
			if (p != null && p.gameObject.isAsset != gameObject.isAsset) Engine.SetAsset(gameObject, p.gameObject.isAsset);
			if (p != null && p.gameObject.dontDestroy) gameObject.dontDestroy = true;
			// Only position and rotation are kept here; localScale is left as it was, unlike
			// Unity, which also adjusts the scale to keep the world size.
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
			}
			bool isActive = gameObject.activeInHierarchy;
			if (wasActive != isActive) Engine.ActiveChanged(gameObject, isActive);
		}

		public Vector3 position
		{
			get { return parentField == null ? localPosition : parentField.TransformPoint(localPosition); }
			set { localPosition = parentField == null ? value : parentField.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentField == null ? localRotation : parentField.rotation * localRotation; }
			set { localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
		}

		public void LookAt(Vector3 target)
		{
			Vector3 d = (target - position).normalized;
			float yaw = (float)(System.Math.Atan2(d.x, d.z) * 180.0 / System.Math.PI);
			float pitch = (float)(-System.Math.Asin(Mathf.Clamp(d.y, -1f, 1f)) * 180.0 / System.Math.PI);
			rotation = Quaternion.Euler(pitch, yaw, 0);
		}
		public void LookAt(Transform target) { LookAt(target.position); }

		// Finds a child by name, or by a path "A/B", among all children (active or not).
		public Transform Find(string n)
		{
			string[] parts = n.Split('/');
			Transform t = this;
			foreach (string part in parts)
			{
				Transform next = null;
				foreach (Transform c in t.children)
					if (c.gameObject.name == part && !c.destroyed) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string n) { return Find(n); }

		public void SetSiblingIndex(int i) { if (parentField == null) return; Engine.Changed(); parentField.children.Remove(this); parentField.children.Insert(Mathf.Clamp(i, 0, parentField.children.Count), this); }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition { get { return new Vector2(localPosition.x, localPosition.y); } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		/// <summary>
		/// The size always comes from sizeDelta here, unlike Unity, which also accounts for the
		/// anchors. The two agree only when anchorMin equals anchorMax.
		/// </summary>
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
	}
}
