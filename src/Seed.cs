using UnityEngine;
using System.Collections;

/// <summary>
/// The seed the player presses into the ground: it places a new tree while the finger drags it
/// out, plants it once the trunk has broken through the surface, and then stays at its base.
/// </summary>
public class Seed : LittleMissBehaviour
{
	public GameObject kernel;
	[HideInInspector] public Vector2 fingerPos;
	[HideInInspector] public bool isDragging;

	private Tree tree;
	private Zone zone;
	private TreeNode treeNode;
	private Vector3 defaultScale;
	private bool decayedTree;

	void Awake()
	{
		defaultScale = transform.localScale;
	}

	public void Setup(Vector3 pos, Zone _zone, TreeNode _treeNode)
	{
		zone = _zone;
		treeNode = _treeNode;
		transform.position = pos;
		transform.eulerAngles = Vector3.zero;
		transform.localScale = defaultScale;
		gameObject.SetActive(true);
		ShowKernel();
		fingerPos = pos;
		isDragging = true;
		decayedTree = false;
		tree = GameState.Instance.player.treePrefab.Spawn(pos, Quaternion.identity);
		if (treeNode != null)
		{
			treeNode.trees.Add(tree);
		}
		tree.Setup(this);
		tree.StartPlacement();
	}

	public void OnDrag(Vector3 pos)
	{
		fingerPos = pos;
	}

	/// <summary>
	/// A trunk that broke through is planted and the seed stays with it; otherwise the placement is
	/// cancelled and the player keeps the seed for the next touch.
	/// </summary>
	public void StopDrag()
	{
		isDragging = false;
		if (tree.brokeThroughSurface)
		{
			tree.Planted();
			tree.player.seed = null;
		}
		else
		{
			tree.CancelPlacement();
			gameObject.SetActive(false);
		}
	}

	public void HideKernel()
	{
		kernel.SetActive(false);
	}

	public void ShowKernel()
	{
		kernel.SetActive(true);
	}

	/// <summary>
	/// With no seed left where this one is planted, the oldest tree there decays to make room;
	/// once a planting, however often its trunk breaks through.
	/// </summary>
	public void DecayTree()
	{
		if (decayedTree)
		{
			return;
		}
		decayedTree = true;
		Tree oldTree = null;
		if (treeNode != null && !treeNode.AvailableSeeds())
		{
			foreach (Tree t in treeNode.trees)
			{
				if (t != tree && !t.isDecaying)
				{
					oldTree = t;
					break;
				}
			}
		}
		else if (zone != null && !zone.AvailableSeeds())
		{
			oldTree = zone.GetPlantedTree();
		}
		if (oldTree != null)
		{
			oldTree.Decay();
		}
	}

	public void Decay(float time)
	{
		StartCoroutine(Decay_Internal(time));
	}

	IEnumerator Decay_Internal(float time)
	{
		LeanTween.scale(gameObject, Vector3.zero, time);
		yield return new WaitForSeconds(time);
		this.Recycle();
	}

	public Zone GetZone()
	{
		return zone;
	}

	public TreeNode GetTreeNode()
	{
		return treeNode;
	}
}
