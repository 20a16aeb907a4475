using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A round planting surface: trees grow outward from its rim at the angle of the touch. With no
/// seed left, planting anew replaces its oldest tree.
/// </summary>
public class TreeNode : LittleMissBehaviour
{
	public float radius = 1;
	public int seeds = 1;
	[HideInInspector] public List<Tree> trees;

	void Start()
	{
		GameState.Instance.treeNodes.Add(this);
	}

	public bool CanPlant(Vector2 pos)
	{
		return PruneUtil.IsInside(collider2D, pos) && (AvailableSeeds() || trees.Count > 0);
	}

	public bool AvailableSeeds()
	{
		return seeds > 0;
	}

	public void DecrementSeeds()
	{
		seeds--;
	}

	public void IncrementSeeds()
	{
		seeds++;
	}

	public void RemoveTree(Tree tree)
	{
		trees.Remove(tree);
	}
}
