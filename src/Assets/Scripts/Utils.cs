using UnityEngine;

public class Utils
{
	// Instantiates a prefab, placed under the parent keeping its world position
	public static GameObject Instantiate(GameObject prefab, GameObject parent = null)
	{
		// With no parent, the instance stays at the scene root.
		GameObject instance = Object.Instantiate(prefab);
		if (parent != null)
		{
			// SetParent keeps the world position, so the local values change to compensate.
			instance.transform.SetParent(parent.transform);
		}
		return instance;
	}

	// Instantiates a UI prefab, placed under the parent keeping its local position, rotation and scale
	public static GameObject Instantiate2D(GameObject prefab, GameObject parent = null)
	{
		GameObject instance = Object.Instantiate(prefab);
		if (parent != null)
		{
			// Passing false keeps the prefab's local layout relative to the new parent.
			instance.transform.SetParent(parent.transform, false);
		}
		return instance;
	}
}
