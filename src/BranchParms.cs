/*
 * Holds tuning values for branch growth as a ScriptableObject asset, grouped under inspector
 * headers for angles, size, extended growth, audio and meshes, debug toggles, timing, curving and
 * mini-branches; none of the values are read in this file.
 */
using UnityEngine;

[System.Serializable]
public class BranchParms : ScriptableObject
{
    [Header("ANGLES")]
    public float    heliotropism;
    public AnimationCurve branchAngles;
    /// <summary>
    /// Initializers here and below set the values a freshly created asset starts with; values saved
    /// in an existing asset override them.
    /// </summary>
    public float    angleRandom              = 5;
    public float    maxAngleRelativeToParent = 60;
    public float    minAngleRelativeToSister = 15;
    public AnimationCurve chanceSkipBranch;
    public AnimationCurve chanceContinueTrunk;
    public bool enableBranchesPerDepth;
    public AnimationCurve branchesPerDepth;
    [Header("SIZE")]
    public AnimationCurve   branchWidths;
    public AnimationCurve   branchLengths;
    public float    lengthVariance = 0.1f;
    public float    widthVariance  = 0.1f;
    public AnimationCurve   maxWidth;
    public AnimationCurve   maxLength;
    [Header("EXTENDED")]
    public AnimationCurve   extraGrowthAccel;
    public AnimationCurve   extraGrowthMaxRate;
    public AnimationCurve   extraThickenAccel;
    public AnimationCurve   extraThickenMaxRate;
    [Header("OTHER")]
    public Mesh             meshCenter;
    public AudioClip[]      branchBreakClips;
    public AudioClip[]      pollenClips;
    public BranchDepthParms[] branchDepths;
	public bool useOrderedIDs = true;
    [Header("DEBUG")]
    public bool             flattenTopOnLengthen      = true;
    public bool             makeLeafBranchesPointy    = true;
    public bool             snapTrunkVertsToGround    = true;
    public bool             snapToParent = true;
    [Header("MISC")]
    public float branchLengthenTimeVariance = 0.5f;
    public float branchSplitTimeVariance = 0.5f;
    public float branchSplitTimeRatio = 0.33f;
    /// <summary>
    /// Evaluates to 0.25.
    /// </summary>
    public float startThicknessRatio = 0.5f / 2;
    [Header("CURVES")]
    [Range(0, 1)] public float ratioOfMaxAngleToStartCurving = 0.5f;
    [Range(0, 1)] public float maxCurveAmount = 0.1f;
    [Header("MINIBRANCHES")]
    public float miniBranchChance = 0.5f;
    public int miniBranchMinDepth = 1;
	public int maxMiniBranchesPerBranch = 1;
    public float miniBranchFruitChance = 1f;
    public float minLengthToSplit = 0.15f;
}

/// <summary>
/// Serializable so that each entry of the branchDepths array is stored inline inside the
/// BranchParms asset and edited in its inspector.
/// </summary>
[System.Serializable]
public class BranchDepthParms
{
	/// <summary>
	/// A newly constructed entry starts with 2 here and 4 for thickenTime.
	/// </summary>
	public float growthTime = 2f;
    public float thickenTime = 4f;
}
