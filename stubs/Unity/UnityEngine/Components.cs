// Stand-in for UnityEngine's scene components: Camera, Renderer, colliders, Rigidbody and Physics (no
// simulation: a Rigidbody sleeps at once, clear of the other bodies, and a ray hits the nearest active
// collider) and Animator. They hold what they are given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{

		// Screen point (x, y) looks straight down at the map point (x, z) = (x, y).
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(new Vector3(p.x, 50f, p.y), Vector3.down); }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
	}
	public class MeshRenderer : Renderer { }

	public class Collider : Component
	{
		public bool enabled = true;
		// The collider's extent around its transform, in world units.
		public Vector3 size = Vector3.one;

		// The ray against the box of `size` around the transform, turned and scaled with it.
		public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = new RaycastHit();
			if (!enabled || !gameObject.activeInHierarchy) return false;
			Vector3 scale = transform.lossyScale;
			Quaternion inverse = Quaternion.Inverse(transform.rotation);
			Vector3 o = inverse * (ray.origin - transform.position), d = inverse * ray.direction;
			float[] oo = { o.x / scale.x, o.y / scale.y, o.z / scale.z }, dd = { d.x / scale.x, d.y / scale.y, d.z / scale.z };
			float[] half = { size.x * 0.5f, size.y * 0.5f, size.z * 0.5f };
			float tMin = 0f, tMax = maxDistance;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(dd[i]) < 1e-9f) { if (Math.Abs(oo[i]) > half[i]) return false; continue; }
				float t1 = (-half[i] - oo[i]) / dd[i], t2 = (half[i] - oo[i]) / dd[i];
				tMin = Math.Max(tMin, Math.Min(t1, t2));
				tMax = Math.Min(tMax, Math.Max(t1, t2));
				if (tMin > tMax) return false;
			}
			hit = new RaycastHit { point = ray.GetPoint(tMin), distance = tMin, collider = this, textureCoord = new Vector2(0.5f, 0.5f) };
			return true;
		}
	}
	public class BoxCollider : Collider { }
	public class MeshCollider : Collider { }

	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public class Rigidbody : Component
	{
		public void AddForce(Vector3 force) { Wake(); }
		public void AddForce(Vector3 force, ForceMode mode) { Wake(); }
		public void AddTorque(Vector3 torque) { Wake(); }
		public void AddTorque(Vector3 torque, ForceMode mode) { Wake(); }
		public bool IsSleeping() { return true; }

		// Bodies pushed since the last physics step. The step lets each come to rest clear of the other bodies, as
		// Unity's collisions keep bodies from resting inside one another.
		internal static readonly List<Rigidbody> woken = new List<Rigidbody>();
		void Wake() { if (!woken.Contains(this)) woken.Add(this); }

		// The radius of a sphere around the body that holds its colliders.
		float Radius()
		{
			float r = 0f;
			foreach (Collider c in gameObject.GetComponentsInChildren<Collider>())
				r = Math.Max(r, Vector3.Distance(c.transform.position, transform.position) + Vector3.Scale(c.size, c.transform.lossyScale).magnitude * 0.5f);
			return r;
		}

		internal static void Settle()
		{
			if (woken.Count == 0) return;
			Rigidbody[] bodies = Object.FindObjectsOfType<Rigidbody>();
			foreach (Rigidbody body in woken)
			{
				if (body.destroyed || !body.gameObject.activeInHierarchy) continue;
				for (int pass = 0, moved = 1; pass < 10 && moved > 0; pass++)
				{
					moved = 0;
					foreach (Rigidbody other in bodies)
					{
						if (other == body) continue;
						float apart = body.Radius() + other.Radius();
						Vector3 d = body.transform.position - other.transform.position;
						if (d.magnitude >= apart) continue;
						body.transform.position = other.transform.position + (d.magnitude > 0f ? d.normalized : Vector3.right) * apart;
						moved++;
					}
				}
			}
			woken.Clear();
		}
	}

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int i) { return new LayerMask { value = i }; }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { return Raycast(ray.origin, ray.direction, out hit, maxDistance); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) { return Raycast(ray.origin, ray.direction, out hit, maxDistance); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) { return Raycast(origin, direction, out hit, maxDistance); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) { return Raycast(origin, direction, out hit, Mathf.Infinity); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
		{
			Ray ray = new Ray(origin, direction);
			hit = new RaycastHit();
			bool found = false;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				RaycastHit h;
				if (c.Raycast(ray, out h, maxDistance) && (!found || h.distance < hit.distance)) { hit = h; found = true; }
			}
			return found;
		}
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public float speed = 1f;
		public void SetFloat(string n, float v) { parameters[n] = v; }
		public void SetBool(string n, bool v) { parameters[n] = v; }
		public void SetTrigger(string n) { parameters[n] = true; }
		public void Play(string state) { parameters["state"] = state; }
		public float GetFloat(string n) { object v; return parameters.TryGetValue(n, out v) && v is float ? (float)v : 0f; }
	}

}
