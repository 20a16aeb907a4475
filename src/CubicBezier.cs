using UnityEngine;

public static class CubicBezier
{
	/// <summary>
	/// The point at t (0 to 1) of the curve from p0 to p3 with control points p1 and p2.
	/// </summary>
	public static Vector3 Curve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float u = 1 - t;
		return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
	}
}
