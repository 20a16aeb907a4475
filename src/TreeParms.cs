using UnityEngine;

/// <summary>
/// Settings asset for one kind of tree: its branch and flower parms, prefabs, sounds and effects.
/// </summary>
[System.Serializable]
public class TreeParms : ScriptableObject
{
	public BranchParms branchParms;
	public FruitParms fruitParms;
	public TreeBranch branchPrefab;
	public TreeParms rootsParms;
	public bool isRoots;
	public bool isRed;
	public bool isWhite;
	public bool autoGrow;
	/// <summary>
	/// -1 seeds by the scene index, -2 leaves the generator unseeded.
	/// </summary>
	public int randomSeed = -1;
	public bool hasFruit = true;
	public bool hideTrunk;
	public bool instantDecay;
	public AudioClip[] plantClips;
	public AudioClip growLoopClip;
	public ParticleSystem pruneEffectPrefab;
	public ParticleSystem infectionEffectPrefab;
	public ParticleSystem pollenEffectPrefab;
	public FruitRedistEffect fruitRedistEffectPrefab;
}
