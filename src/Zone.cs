using UnityEngine;

/// <summary>
/// A stretch of ground that seeds are planted in: its surface line, the direction trees grow from
/// it, and the seeds it has left. With none left, planting anew replaces its oldest tree.
/// </summary>
public class Zone : LittleMissBehaviour
{
	// The finger must be this far above the surface for a trunk to break through it.
	public const float BREAK_THROUGH_DIST = 0.5f;

	public int id;
	public int seeds = 1;
	public float direction;
	/// <summary>
	/// x1, y1, x2, y2 of the surface, with the zone's up on its left.
	/// </summary>
	public Vector4 surfaceLine;
	public TreeParms treeParmsOverride;
	public int randomSeedOverride = -1;
	public Obstacle[] obstaclesForTrunkToIgnore;

	private float dormantUntil;

	public bool CanPlant(Vector2 pos)
	{
		if (Time.time < dormantUntil || !PruneUtil.IsInside(collider2D, pos))
		{
			return false;
		}
		return AvailableSeeds() || GetPlantedTree() != null;
	}

	public bool CheckBrokeThroughSurface(Vector2 fingerPos)
	{
		Vector2 surfaceStart = new Vector2(surfaceLine.x, surfaceLine.y);
		bool above = Vector2.Dot(transform.up, fingerPos - surfaceStart) > 0;
		return above && Util.DistToRay(surfaceLine, fingerPos) >= BREAK_THROUGH_DIST;
	}

	/// <summary>
	/// The oldest tree the player planted here that is not decaying.
	/// </summary>
	public Tree GetPlantedTree()
	{
		Tree oldest = null;
		foreach (Tree tree in GameState.Instance.trees)
		{
			if (tree.GetZone() == this && tree.IsPlanted() && tree.IsPlayerPlanted() && !tree.isDecaying && (oldest == null || tree.startTime < oldest.startTime))
			{
				oldest = tree;
			}
		}
		return oldest;
	}

	public void Plant(Tree tree)
	{
		seeds--;
	}

	public void IncrementSeeds()
	{
		seeds++;
	}

	public bool AvailableSeeds()
	{
		return seeds > 0;
	}

	public void MakeDormant(float time)
	{
		dormantUntil = Time.time + time;
	}
}
