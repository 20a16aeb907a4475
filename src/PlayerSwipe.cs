using UnityEngine;

/// <summary>
/// A finger's swipe: while active it follows the finger, and if the player may prune, it cuts
/// every branch that its last move crossed.
/// </summary>
public class PlayerSwipe : LittleMissBehaviour
{
	[HideInInspector] public Player player;

	private int fingerIndex = -1;
	private Vector2 lastPos;

	public bool IsFree()
	{
		return fingerIndex == -1;
	}

	public void Reserve(int finger, Vector3 pos)
	{
		fingerIndex = finger;
		lastPos = pos;
	}

	public bool IsActive(int finger)
	{
		return !IsFree() && fingerIndex == finger;
	}

	public void Release()
	{
		fingerIndex = -1;
	}

	void Update()
	{
		if (IsFree())
		{
			return;
		}
		Vector2 pos = transform.position;
		if (pos != lastPos && player.CanPrune())
		{
			foreach (Tree tree in GameState.Instance.trees.ToArray())
			{
				foreach (TreeBranch branch in tree.GetTreeBranches())
				{
					if (branch == null)
					{
						break;
					}
					Vector2 cut = Vector2.zero;
					if (!branch.IsDead() && branch.IntersectsLine(lastPos, pos, ref cut))
					{
						branch.Prune();
					}
				}
			}
		}
		lastPos = pos;
	}
}
