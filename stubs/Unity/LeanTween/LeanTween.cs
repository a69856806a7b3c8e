// Stand-in for LeanTween's LTSpline and LeanTweenPath: a path of points kept on a map area and placing a
// transform on it.
using UnityEngine;

public class LeanTweenPath : MonoBehaviour
{
	public Vector3[] vec3 = new Vector3[0];
}

public class LTSpline
{
	public Vector3[] pts;
	public bool orientToPath;

	public LTSpline(params Vector3[] pts) { this.pts = pts; }

	// Places the transform at the fraction ratio of the path (0 the start, 1 the end), along the points.
	public void place(Transform transform, float ratio)
	{
		if (pts.Length == 0) return;
		// This stub moves in straight lines between the points, unlike LeanTween, whose LTSpline
		// follows a curve through them.
		float at = Mathf.Clamp01(ratio) * (pts.Length - 1);
		int i = Mathf.Min(Mathf.FloorToInt(at), pts.Length - 1);
		int j = Mathf.Min(i + 1, pts.Length - 1);
		transform.position = Vector3.Lerp(pts[i], pts[j], at - i);
		if (orientToPath && j != i) transform.LookAt(pts[j]);
	}
}
