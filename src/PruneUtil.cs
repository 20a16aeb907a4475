using UnityEngine;

/// <summary>
/// Inside tests of points and branch tips against colliders, for obstacles and planting surfaces.
/// </summary>
public static class PruneUtil
{
	// A look-ahead test reaches this far past the tip, so a branch turns before it touches.
	private const float LOOK_AHEAD_DIST = 0.4f;

	public static bool IsInside(Collider2D collider, Vector2 point)
	{
		return collider.OverlapPoint(point);
	}

	/// <summary>
	/// Tests the branch tip: with edgePoints, its distance to that line of the collider against
	/// radiusSqr; else with radiusSqr of zero or more, its distance to the collider's centre; else
	/// the collider's own shape.
	/// </summary>
	public static bool IsInside(Collider2D collider, TreeBranch branch, float radiusSqr = -1, bool lookAhead = false, Vector2[] edgePoints = null)
	{
		Vector2 tip = branch.GetEndPos();
		if (lookAhead)
		{
			tip += (Vector2)branch.containerTransform.up * LOOK_AHEAD_DIST;
		}
		if (edgePoints != null)
		{
			Vector2 start = collider.transform.TransformPoint(edgePoints[0]);
			Vector2 end = collider.transform.TransformPoint(edgePoints[edgePoints.Length - 1]);
			float dist = Util.DistToLine(start, end, tip);
			return dist * dist <= radiusSqr;
		}
		if (radiusSqr >= 0)
		{
			return (tip - (Vector2)collider.bounds.center).sqrMagnitude <= radiusSqr;
		}
		return IsInside(collider, tip);
	}

	public static bool IsInsideBounds(Collider2D collider, TreeBranch branch, Bounds bounds)
	{
		Vector3 tip = branch.GetEndPos();
		tip.z = bounds.center.z;
		return bounds.Contains(tip);
	}
}
