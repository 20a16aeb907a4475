/*
 * Runs one tree's life cycle. OnEnable resets a pooled instance, and Setup picks parameters from
 * the seed, zone, level or chapter. Growth then starts either at once (auto-grow and roots) or
 * after Placement, where the finger drags the seed until it breaks through a surface and Planted
 * is called. Each frame Update snapshots the branches dictionary into branchesArray. LateUpdate
 * then rebuilds camera and full bounds from those branches. Energy and a pruned-fruit reserve are
 * kept here for branches to draw on. Decay tears down branches, seed and roots, then marks the
 * tree so Update can finish recycling once the trunk is gone.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tree : LittleMissBehaviour
{

	/// <summary>
	/// Used as the end pitch that the grow loop sound ramps to in GrowSound.
	/// </summary>
	public const float TREENGLISH_TIME = 2.5f;

	/// <summary>
	/// Any value of zero or more wins over every other seed source in SetInitialRandomSeed; -1
	/// defers to the zone, level and parms.
	/// </summary>
	public int randomSeedOverride = -1;

	/// <summary>
	/// Size of the pollen effect pool created in Pool.
	/// </summary>
	public const int MAX_POLLEN = 25;

	[HideInInspector] public bool canPlant = true;

	/// <summary>
	/// Inspector value is saved as defaultTreeParms in Awake and restored in OnEnable; Setup may
	/// replace it with an override for one life of the tree.
	/// </summary>
	public TreeParms parms;
	[HideInInspector] public int id;
	/// <summary>
	/// Index of the last entry in branchDepths, so five depth entries give 4.
	/// </summary>
	[HideInInspector] public int maxDepth;
	[HideInInspector] public Player player;
	[HideInInspector] public Dictionary<int, TreeBranch> branches;
	/// <summary>
	/// Per-frame copy of branches.Values filled in Update; slots past the branch count stay null.
	/// </summary>
	[HideInInspector] private TreeBranch[] branchesArray;
	[HideInInspector] public int nextOpenBranchID = 1000;
	[HideInInspector] public bool currentlyGrowing;
	[HideInInspector] public bool finishedGrowing;
	[HideInInspector] public bool placementMode;
	[HideInInspector] public bool locked;
	[HideInInspector] public bool brokeThroughSurface;
	[HideInInspector] public Seed seed;
	[HideInInspector] public float startTime;
	[HideInInspector] public int initialRandomSeed;
	/// <summary>
	/// Second Tree spawned rotated 180 degrees in Grow_Internal when parms.rootsParms is set; it is
	/// decayed along with this tree.
	/// </summary>
	[HideInInspector] public Tree roots;

	public bool forceAutogrow;
	private bool planted;
	private bool hasPruned;
	private Vector3 startScale;
	private TreeParms defaultTreeParms;

	[HideInInspector] public TreeBranch trunkBranch;
	/// <summary>
	/// Clamped so it never goes below zero; only fruit trees change it.
	/// </summary>
	private int prunedFruitReserve;
	/// <summary>
	/// Added through AddEnergy or AddEnergyFirstLevel and drawn down by UseEnergy, which keeps it
	/// at zero or above.
	/// </summary>
	private float energy;
	/// <summary>
	/// Subtracted from the player's fruit score when the tree decays.
	/// </summary>
	private int fruitCashedIn;
	[HideInInspector] public int currentFruitTotal;
	[HideInInspector] public int currentRegularFruitTotal;
	/// <summary>
	/// camBounds leaves out dead and too-shallow branches; fullBounds includes every branch.
	/// </summary>
	private Bounds camBounds;
	private Bounds fullBounds;
	[HideInInspector] public bool paused;
	private bool startedGrowing;
	private Zone myZone;
	private TreeNode myTreeNode;
	[HideInInspector] public int maxBranches;
	[HideInInspector] public Vector2 treenglishSwipePower;
	[HideInInspector] public float treenglishSwipeTime;
	[HideInInspector] public int currMaxDepth;
	[HideInInspector] public bool isDecaying;
	public ParticleSystem whiteTreeEffect;
	/// <summary>
	/// Set by RecycleMe; Update finishes the recycle once the trunk is null or recycled.
	/// </summary>
	bool markedForRecycle;
	/// <summary>
	/// Inspector value captured in Awake so OnEnable can undo a forceAutogrow turned on by Setup.
	/// </summary>
	bool forceAutogrowDefault;
	/// <summary>
	/// One-shot flag: the next OnEnable clears it and skips the whole reset.
	/// </summary>
	[HideInInspector] public bool dontResetOnEnable;
	float currHeliotropism;
	[HideInInspector] public int pollenCount;
	bool treeIsLost;
	public Signal onPruned;

	/// <summary>
	/// maxDepth is computed here from the inspector parms; Setup recomputes it after any parms
	/// swap.
	/// </summary>
	void Awake()
	{
		maxDepth = parms.branchParms.branchDepths.Length - 1;
		startScale = transform.localScale;
		player = GameState.Instance.player;
		defaultTreeParms = parms;
		forceAutogrowDefault = forceAutogrow;
	}

	void OnEnable()
	{
		// Lets a caller re-enable the tree once without losing its current state.
		if (dontResetOnEnable)
		{
			dontResetOnEnable = false;
			return;
		}
		// Pooled trees are re-enabled rather than created, so every per-life field is reset here
		// to start fresh.
		forceAutogrow = forceAutogrowDefault;
		branches = new Dictionary<int, TreeBranch>(700);
		branchesArray = new TreeBranch[1000];
		seed = null;
		parms = defaultTreeParms;
		canPlant = true;
		currentlyGrowing = false;
		finishedGrowing = false;
		placementMode = false;
		locked = false;
		brokeThroughSurface = false;
		startTime = 0;
		roots = null;
		planted = false;
		hasPruned = false;
		paused = false;
		startedGrowing = false;
		myTreeNode = null;
		transform.localScale = startScale;
		trunkBranch = null;
		prunedFruitReserve = 0;
		fruitCashedIn = 0;
		maxBranches = 100;
		camBounds = new Bounds();
		fullBounds = new Bounds();
		// Auto-growing trees set themselves up one frame later. This test reads parms already
		// restored above. Other trees wait for an outside call to Setup.
		if (parms.autoGrow || forceAutogrow)
		{
			StartCoroutine(DelayedSetup());
		}
		currMaxDepth = 0;
		isDecaying = false;
		markedForRecycle = false;
		nextOpenBranchID = 1000;
		currentFruitTotal = currentRegularFruitTotal = 0;
		treeIsLost = false;
	}

	IEnumerator DelayedSetup()
	{
		// Waits until the end of the current frame before running Setup.
		yield return new WaitForEndOfFrame();
		Setup();
	}

	/// <summary>
	/// Parms precedence: keep current parms when forceAutogrow is already on, else parmsOverride,
	/// else the level override, else the chapter table; a zone override found through the seed
	/// replaces any of them. _forceAutoGrow is applied only after this choice, so it does not
	/// change which parms this call picks.
	/// </summary>
	public void Setup(Seed _seed = null, TreeParms parmsOverride = null, bool _forceAutoGrow = false)
	{
		seed = _seed;
		// The id is one above the highest id of the live trees, so no two live trees share one.
		id = GameState.Instance.trees.Count == 0 ? 0 : GameState.Instance.trees.Max(t => t.id) + 1;
		if (forceAutogrow)
        {
			//Already set
		}
		else if (parmsOverride != null)
		{
			parms = parmsOverride;
		}
		else if (LevelState.Instance.treeParmsOverride != null)
		{
			parms = LevelState.Instance.treeParmsOverride;
		}
		else
		{
			parms = GameState.Instance.perChapterTreeParms[GameState.Instance.chapterIndex];
		}
		if (_forceAutoGrow) {
			forceAutogrow = _forceAutoGrow;
		}
		if (seed != null)
		{
			// The node or zone comes from the seed; SetTreeAngleAndPosition and
			// CheckBrokeThroughSurface use whichever is set.
			myTreeNode = seed.GetTreeNode();
			myZone = seed.GetZone();
		}
		if (myZone != null && myZone.treeParmsOverride != null)
		{
			parms = myZone.treeParmsOverride;
		}
		// Must follow the parms and zone choice because the seed chain reads both.
		SetInitialRandomSeed();
		maxDepth = parms.branchParms.branchDepths.Length - 1;
		maxBranches = GetMaxBranches();
		energy = 0;
		currHeliotropism = parms.branchParms.heliotropism;
		pollenCount = 0;
		// White trees go into the whiteTree slot, roots trees are not registered, and every other
		// tree joins the trees list and becomes the active tree.
		if (parms.isWhite)
		{
			GameState.Instance.whiteTree = this;
		}
		else if (!parms.isRoots)
		{
			GameState.Instance.trees.Add(this);
			GameState.Instance.activeTree = this;
		}
		if (parms.autoGrow || forceAutogrow)
		{
			if (seed != null)
			{
				SetTreeAngleAndPosition();
			}
			Grow();
		}
	}

	/// <summary>
	/// Pre-creates pooled instances before play. A white tree pools only its branch prefab. Other
	/// trees size the branch pool by chapter index, and chapters outside 0–4 create no branch pool
	/// here.
	/// </summary>
	public void Pool(bool whiteTree)
	{
		if (whiteTree)
		{
			parms.branchPrefab.CreatePool(50);
			return;
		}
		int maxBranches = GetMaxBranches();
		if (GameState.Instance.chapterIndex == 0)
		{
			parms.branchPrefab.CreatePool(500);
		}
		else if (GameState.Instance.chapterIndex == 1)
		{
			parms.branchPrefab.CreatePool(900);
		}
		else if (GameState.Instance.chapterIndex == 2)
		{
			parms.branchPrefab.CreatePool(800);
		}
		else if (GameState.Instance.chapterIndex == 3 || GameState.Instance.chapterIndex == 4)
		{
			parms.branchPrefab.CreatePool(1200, true);
		}
		if (parms.rootsParms != null)
		{
			// Roots are pooled for a full binary tree of their depth plus 10: a depth array of
			// length 4 gives 1+2+4+8 = 15, plus 10 = 25.
			int rootsMaxDepth = parms.rootsParms.branchParms.branchDepths.Length - 1;
			maxBranches = 0;
			for (int i = 0; i <= rootsMaxDepth; i++)
			{
				maxBranches += (int)Mathf.Pow(2, i);
			}
			maxBranches += 10;
			parms.rootsParms.branchPrefab.CreatePool(maxBranches);
		}
		if (IsFruitTree())
		{
			int fruitMax = 32;
			fruitMax += 50;
			parms.fruitParms.fruitPrefab.CreatePool(fruitMax);
		}

		// Other effects
		if (parms.pruneEffectPrefab != null) {
			parms.pruneEffectPrefab.CreatePool(30);
		}
		if (parms.infectionEffectPrefab != null) {
			parms.infectionEffectPrefab.CreatePool(33);
		}
		if (parms.fruitRedistEffectPrefab != null) {
			parms.fruitRedistEffectPrefab.CreatePool(40);
		}
		if (parms.pollenEffectPrefab != null) {
			parms.pollenEffectPrefab.CreatePool(MAX_POLLEN);
		}
	}

	/// <summary>
	/// Branch cap. The last level gets 500, red trees 600, and roots 500. Other trees are capped by
	/// zone count: more than 3 zones gives 200, exactly 3 gives 275, and fewer gives 375.
	/// </summary>
	int GetMaxBranches()
	{
		int max = 500;
		if (GameState.Instance.IsLastLevel())
		{
			return 500;
		}
		else if (parms.isRed)
		{
			max += 100;
		}
		else if (!parms.isRoots)
		{
			if (LevelState.Instance.zones.Count > 3)
			{
				return Mathf.Min(max, 200);
			}
			else if (LevelState.Instance.zones.Count > 2)
			{
				return Mathf.Min(max, 275);
			}
			return Mathf.Min(max, 375);
		}
		return max;
	}

	/// <summary>
	/// Picks Unity's global random seed by precedence: tree override, zone override, level override
	/// plus zone id, then parms. A parms or level value of -2 skips the last step and keeps
	/// whatever seed is current. Whatever results is stored in initialRandomSeed.
	/// </summary>
	void SetInitialRandomSeed()
	{
		if (randomSeedOverride >= 0) {
			UnityEngine.Random.seed = randomSeedOverride;
		}
		else if (myZone != null && myZone.randomSeedOverride != -1) {
			UnityEngine.Random.seed = myZone.randomSeedOverride;
		}
		else if (LevelState.Instance.randomSeedOverride >= 0)
		{
			// For example, a level override of 7 with zone id 2 gives seed 9, so each zone grows
			// differently under one level seed.
			UnityEngine.Random.seed = LevelState.Instance.randomSeedOverride;
			if(myZone != null)
			{
				UnityEngine.Random.seed += myZone.id;
			}
		}
		else if (parms.randomSeed != -2 && LevelState.Instance.randomSeedOverride != -2)
		{
			if (parms.randomSeed == -1)
			{
				// A parms seed of -1 falls back to the loaded scene index.
				UnityEngine.Random.seed = Application.loadedLevel;
			}
			else
			{
				UnityEngine.Random.seed = parms.randomSeed;
			}
		}
		initialRandomSeed = UnityEngine.Random.seed;
		if (GameState.DEBUG_MODE && !parms.isRoots && LevelState.Instance.randomSeedOverride == -1 && parms.randomSeed == -1)
		{
			GameGUI.Instance.ShowMessage("<color=gray>need to set random seed! (currently " + initialRandomSeed + ")</color>", 0);
		}
	}

	/// <summary>
	/// Reseeds deterministically per branch so a branch's random choices repeat across runs.
	/// Initial seed 9, branch id 1003 and extra 5 give 1017. An extra of -1 means none, and a parms
	/// seed of -2 leaves the seed untouched.
	/// </summary>
	public void SetRandomSeed(TreeBranch branch, int extra = -1)
	{
		if (parms.randomSeed == -2)
		{
			return;
		}
		UnityEngine.Random.seed = initialRandomSeed + branch.id;
		if (extra != -1)
		{
			UnityEngine.Random.seed += extra;
		}
	}

	void Update()
	{
		// Clearing first stops slots from branches removed since the last frame from lingering
		// past the new count.
		Array.Clear(branchesArray, 0, branchesArray.Length);
		branches.Values.CopyTo(branchesArray, 0);
		if (markedForRecycle)
        {
			if (trunkBranch == null || trunkBranch.recycled) {
				RecycleMe_Internal();
			}
        }
	}

	/// <summary>
	/// Runs after the branches' own updates so the bounds reflect this frame's positions.
	/// </summary>
	void LateUpdate()
	{
		UpdateBounds();
		// Checked every tenth frame; a full height over 13 units unlocks the achievement.
		if (Time.frameCount % 10 == 0) {
			if (fullBounds.size.y > 13) {
				GameState.Instance.GooglePlay_UnlockAchievement_TallTree();
			}
		}
	}

	/// <summary>
	/// Roots are skipped, so their bounds stay empty. When there are no branches, the previous
	/// bounds are kept.
	/// </summary>
	void UpdateBounds()
	{
		if (parms.isRoots)
		{
			return;
		}
		Vector3 endPos;
		Vector3 minCamPoint = camBounds.min;
		Vector3 maxCamPoint = camBounds.max;
		Vector3 minFullPoint = fullBounds.min;
		Vector3 maxFullPoint = fullBounds.max;
		if (branches.Count > 0)
		{
			// Seeds both boxes with a real branch point instead of the default Bounds at the
			// origin, so min never exceeds max and each else-if only needs to move one side.
			minCamPoint = maxCamPoint = branches.ElementAt(branches.Count - 1).Value.GetEndPos();
			minFullPoint = minCamPoint;
			maxFullPoint = maxCamPoint;
		}
		foreach (TreeBranch branch in branches.Values)
		{
			bool boundsAdjust = true;
			if (branch.IsDead())
			{
				boundsAdjust = false;
			}
			int maxDepth = this.maxDepth;
			if (GameState.Instance.chapterIndex == 2)
			{
				maxDepth -= 3; // fruit don't show anymore
			}
			else if (GameState.Instance.chapterIndex == 3 || GameState.Instance.chapterIndex == 4)
			{
				maxDepth -= 3; // fruit don't show anymore
			}
			maxDepth++;
			// Before the level is won, branches far below the growing tip drop out of camBounds.
			// With maxDepth 9 in chapter 2 the window is 9-3+1 = 7, so at currMaxDepth 12 branches
			// of depth under 5 are excluded.
			if (!LevelState.Instance.HasWonLevel() && branch.depth < currMaxDepth - maxDepth)
			{
				boundsAdjust = false;
			}
			if (branch.isTrunk)
			{
				// The trunk contributes its start point, keeping the base of the tree inside the
				// bounds.
				endPos = branch.GetStartPos();
			}
			else
			{
				endPos = branch.GetEndPos();
			}
			if (boundsAdjust)
			{
				if (endPos.x < minCamPoint.x)
				{
					minCamPoint.x = endPos.x;
				}
				else if (endPos.x > maxCamPoint.x)
				{
					maxCamPoint.x = endPos.x;
				}
				if (endPos.y > maxCamPoint.y)
				{
					maxCamPoint.y = endPos.y;
				}
				else if (endPos.y < minCamPoint.y)
				{
					minCamPoint.y = endPos.y;
				}
			}
			if (endPos.x < minFullPoint.x)
			{
				minFullPoint.x = endPos.x;
			}
			else if (endPos.x > maxFullPoint.x)
			{
				maxFullPoint.x = endPos.x;
			}
			if (endPos.y > maxFullPoint.y)
			{
				maxFullPoint.y = endPos.y;
			}
			else if (endPos.y < minFullPoint.y)
			{
				minFullPoint.y = endPos.y;
			}
		}
		camBounds.SetMinMax(minCamPoint, maxCamPoint);
		fullBounds.SetMinMax(minFullPoint, maxFullPoint);
	}

	public void StartPlacement()
	{
		StartCoroutine(Placement());
	}

	/// <summary>
	/// Stops the placement coroutines and recycles at once with updateSeeds false, so no seed is
	/// returned to a node or zone.
	/// </summary>
	public void CancelPlacement()
	{
		this.placementMode = false;
		this.StopAllCoroutines();
		if (trunkBranch != null)
		{
			trunkBranch.RecycleMe();
		}
		RecycleMe_Internal(false);
	}

	/// <summary>
	/// placementMode is set before MakeTree can run, so ShouldGrowGesturalTrunk passes for this
	/// trunk. The loop then waits frame by frame for the level to allow planting and for Planted to
	/// be called before growing.
	/// </summary>
	IEnumerator Placement()
	{
		yield return new WaitForEndOfFrame();
		placementMode = true;
		if (LevelState.Instance.isTutorialTreenglish)
		{
			GameGUI.Instance.StopTutorialTreenglish();
		}
		while (true)
		{
			if (!brokeThroughSurface)
			{
				SetTreeAngleAndPosition();
				CheckBrokeThroughSurface();
			}
			if (!LevelState.Instance.canPlant)
			{
				yield return null;
				continue;
			}
			if (!planted)
			{
				yield return null;
				continue;
			}
			break;
		}
		Grow();
	}
	
	/// <summary>
	/// With a node, the tree is turned so its up axis points from the node centre to the finger. It
	/// sits on the node's rim, with the seed 0.05 inside. Vector3.Angle is unsigned, so its sign
	/// comes from the dot with right: a finger straight right gives -90 degrees and straight left
	/// gives 90. With a zone, the tree takes the zone direction and sits on its surface line.
	/// </summary>
	void SetTreeAngleAndPosition()
	{
		if (myTreeNode != null)
		{
			var directionNoSeed = seed.fingerPos - (Vector2)myTreeNode.transform.position;
			var uiNodePos = (Vector2)myTreeNode.transform.position;
			float angleToCenter = -Vector3.Angle(Vector3.up, directionNoSeed);
			float crossSign = Mathf.Sign(Vector3.Dot(directionNoSeed, Vector3.right));
			angleToCenter = crossSign * angleToCenter;
			transform.eulerAngles = seed.transform.eulerAngles = new Vector3(0, 0, angleToCenter);
			transform.position = uiNodePos + directionNoSeed.normalized * myTreeNode.radius;
			seed.transform.position = uiNodePos + directionNoSeed.normalized * (myTreeNode.radius - 0.05f);
		}
		else if (myZone != null)
		{
			transform.eulerAngles = new Vector3(0, 0, myZone.direction);
			Vector3 pos = Util.ClampToLine(seed.transform.position, myZone.surfaceLine);
			transform.position = pos;
			seed.transform.position = pos + (myZone.transform.rotation * Vector3.up) * 0.05f;
			seed.transform.SetRotZ(myZone.direction);
		}
	}

	public void Planted()
	{
		planted = true;
	}

	public bool IsPlanted()
	{
		return planted;
	}

	/// <summary>
	/// In a zone the zone decides when the finger is through; on a node the finger only has to
	/// leave the node's collider.
	/// </summary>
	void CheckBrokeThroughSurface()
	{
		if (brokeThroughSurface)
		{
			return;
		}
		if (myZone != null)
		{
			if (myZone.CheckBrokeThroughSurface(seed.fingerPos))
			{
				BrokeThroughSurface();
			}
		}
		else if (myTreeNode != null)
		{
			if (!PruneUtil.IsInside(myTreeNode.collider2D, seed.fingerPos))
			{
				BrokeThroughSurface();
			}
		}
	}

	/// <summary>
	/// Creates the trunk if placement has not yet done so. The early return keeps the seed, kernel
	/// and effect calls from repeating.
	/// </summary>
	void BrokeThroughSurface()
	{
		if (brokeThroughSurface)
		{
			return;
		}
		if (trunkBranch == null)
		{
			MakeTree();
		}
		brokeThroughSurface = true;
		seed.HideKernel();
		seed.DecayTree();
		GameGUI.Instance.ShowTreenglishEffect(transform.position);
	}

	void ResetBrokeThroughSurface() {
		if (!brokeThroughSurface)
        {
			return;
        }
		brokeThroughSurface = false;
		seed.ShowKernel();
		seed.transform.eulerAngles = Vector3.zero;
		GameGUI.Instance.HideTreenglishEffect();
	}

	public void Grow(float delay = 0)
	{
		StartCoroutine(Grow_Internal(delay));
	}

	/// <summary>
	/// startedGrowing makes repeated Grow calls start growth once per life. Auto-grow and roots
	/// trees build their trunk here, while player-planted trees already got one when breaking
	/// through.
	/// </summary>
	IEnumerator Grow_Internal(float delay = 0)
	{
		if (startedGrowing)
        {
			yield break;
        }
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		startedGrowing = true;
		currentlyGrowing = true;
		placementMode = false;
		startTime = Time.time;
		if (parms.isRoots || parms.autoGrow || forceAutogrow)
		{
			planted = true;
			MakeTree();
			if (parms.isRoots)
			{
				// Roots stop here, with no sound, no seed count and no further roots of their own.
				yield break;
			}
		}
		if (myTreeNode != null)
		{
			// Parenting to the node makes the tree and seed follow the node's transform.
			transform.parent = myTreeNode.transform;
			seed.transform.parent = myTreeNode.transform;
		}
		camBounds.center = transform.position;
		camBounds.extents = Vector3.zero;
		// Only player-planted trees use up a seed; red trees in a zone do not call Plant.
		if (IsPlayerPlanted())
		{
			if (myTreeNode != null)
			{
				myTreeNode.DecrementSeeds();
			}
			else if (!parms.isRed && myZone != null)
			{
				myZone.Plant(this);
			}
			LevelState.Instance.PlantedTree(player);
		}
		if (!parms.isWhite)
		{
			StartCoroutine(GrowSound());
		}
		StartCoroutine(FinishedGrowing());
		if (LevelState.Instance.IsWind() && !parms.isWhite)
		{
			StartCoroutine(WindSoundLoop());
		}
		if (parms.rootsParms != null)
		{
			Vector3 rootsPos = transform.position;
			roots = player.treePrefab.Spawn(rootsPos, Quaternion.Euler(0, 0, transform.eulerAngles.z + 180));
			roots.Setup(null, parms.rootsParms);
			if (myTreeNode != null)
			{
				roots.transform.parent = myTreeNode.transform;
			}
			if (seed != null)
			{
				// Reads trunkBranch, so a trunk must exist by this point for roots to be aligned
				// opposite it.
				seed.transform.eulerAngles = Vector3.forward * trunkBranch.containerTransform.eulerAngles.z;
			}
			roots.transform.eulerAngles = Vector3.forward * (trunkBranch.containerTransform.eulerAngles.z + 180);
		}
	}

	/// <summary>
	/// Polls every 0.1 s; red trees never run it. When a tree is lost it is marked finished, its
	/// roots stop and its audio stops. Otherwise the grow sound pauses and resumes as branch growth
	/// stops and starts.
	/// </summary>
	IEnumerator FinishedGrowing()
	{
		if (parms.isRed)
		{
			yield break;
		}
		while (true)
        {
			if (finishedGrowing)
            {
				// Auto-grown trees left with no fruit decay a second after finishing. Decay stops
				// this coroutine along with the others.
				if (!isDecaying && forceAutogrow && currentFruitTotal == 0)
                {
					yield return new WaitForSeconds(1.0f);
					Decay(1.5f);
                }
			}
			else if (UpdateTreeLost())
            {
				finishedGrowing = true;
				if (roots != null)
				{
					roots.StopGrowth();
				}
				audio.Stop();
			}
			else if (currentlyGrowing && !IsCurrentlyGrowing())
            {
				PauseGrowSound();
				currentlyGrowing = false;
			}
			else if (!currentlyGrowing && IsCurrentlyGrowing())
            {
				PlayGrowSound();
				currentlyGrowing = true;
			}
			yield return new WaitForSeconds(0.1f);
		}
	}

	public void StopGrowth()
	{
		StopAllCoroutines();
		foreach (TreeBranch branch in branches.Values)
		{
			branch.Stop();
		}
	}

	void MakeTree()
	{
		float z_rotation = transform.eulerAngles.z;
		TreeBranch branch = GetTreeBranch(parms.branchPrefab.Spawn(transform.position, Quaternion.Euler(0, 0, z_rotation)).gameObject);
		branch.Setup(true, this, 0, null);
		trunkBranch = branch;
		if (parms.hideTrunk)
		{
			branch.renderer.enabled = false;
		}
		
		if (ShouldGrowGesturalTrunk(branch))
		{
			StartCoroutine(GrowGesturalTrunk());
		}
	}

	/// <summary>
	/// The trunk follows the finger only for a player-planted tree while it is being placed.
	/// </summary>
	bool ShouldGrowGesturalTrunk(TreeBranch branch)
    {
		return !parms.isRoots && 
			!parms.autoGrow && 
			!forceAutogrow && 
			placementMode && branch == trunkBranch;
	}

	/// <summary>
	/// Each frame measures how far the finger is past the surface, capped at 0.5. Reaching the cap
	/// breaks through, and going back below the surface after breaking through undoes it. Runs
	/// until Planted is called.
	/// </summary>
	IEnumerator GrowGesturalTrunk()
	{
		trunkBranch.ManualGrow(0);
		float gestureTime = 0;
		do
		{
			float dist;
			if (myTreeNode != null)
			{
				dist = Vector2.Distance(seed.fingerPos, myTreeNode.transform.position) - myTreeNode.radius;
			}
			else
			{
				dist = Util.DistToRay(myZone.surfaceLine, seed.fingerPos);
			}
			dist = Mathf.Min(dist, 0.5f);
			if (dist > 0)
			{
			}
			else if (dist < 0 && brokeThroughSurface)
            {
				trunkBranch.ManualGrow(0);
				ResetBrokeThroughSurface();
			}
			if (dist == 0.5f)
			{
				BrokeThroughSurface();
			}

			if (LevelState.Instance.allowTreenglish)
			{
				Vector2 vec = seed.fingerPos - (Vector2)transform.position;
				float gestureAngle = 0;
				float deltaAngle = -Vector2.Angle(transform.rotation * Vector2.up, vec);
				float sign = Mathf.Sign(Vector2.Dot(vec, transform.rotation * Vector2.right));
				float limitAngle = 16 * LevelState.Instance.GetTreenglishFactor();
				if (myTreeNode != null)
				{
					// Tilts the trunk by a fifth of the finger's angle from the tree's up, clamped
					// to ±16 × treenglish factor. A finger 45 degrees right with factor 1 gives -9
					// degrees, so normalizedEnglish = -9/16 × 0.5 + 0.5 ≈ 0.22.
					deltaAngle = Mathf.Clamp(sign * 0.2f * deltaAngle, -limitAngle, limitAngle);
					gestureAngle = transform.eulerAngles.z + deltaAngle;
				}
				else
				{
					deltaAngle = Mathf.Clamp(sign * 0.2f * deltaAngle, -limitAngle, limitAngle);
					gestureAngle = transform.eulerAngles.z + deltaAngle;
				}

				trunkBranch.containerTransform.eulerAngles = Vector3.forward * gestureAngle;

				// dist is negative below the surface, so this value can drop below 0 despite the
				// note.
				float normalizedHeight = dist / 0.5f; // 0 to 1
				float normalizedEnglish = limitAngle == 0 ? 0.5f : (deltaAngle / limitAngle) * 0.5f * LevelState.Instance.GetTreenglishFactor() + 0.5f; // 0 to 1

				if (myTreeNode != null)
				{
					GameGUI.Instance.UpdateTreenglishEffect(transform.eulerAngles.z, normalizedHeight, normalizedEnglish);
				}
				else
				{
					GameGUI.Instance.UpdateTreenglishEffect(myZone.transform.eulerAngles.z, normalizedHeight, normalizedEnglish);
				}
			}
			yield return null;
			if (brokeThroughSurface)
			{
				seed.transform.rotation = Quaternion.Euler(Vector3.forward * trunkBranch.containerTransform.eulerAngles.z);
				gestureTime += Time.deltaTime;
			}
		} while (!planted);
		if (!planted)
		{
			seed.StopDrag();
		}
		GameGUI.Instance.HideTreenglishEffect();
	}

	public bool FruitInReserve()
	{
		return prunedFruitReserve > 0;
	}

	public void FruitReserveAdd(int amt)
	{
		if (!IsFruitTree())
        {
			return;
        }
		prunedFruitReserve = Mathf.Max(prunedFruitReserve + amt, 0);
	}

	public void FruitReserveAddPotential(TreeBranch branch)
	{
		if (!IsFruitTree())
		{
			return;
		}
		int amt = branch.GetPotentialFruit();
		prunedFruitReserve = Mathf.Max(prunedFruitReserve + amt, 0);
	}

	/// <summary>
	/// Returns false only when the reserve is already empty. Otherwise it floors at zero, so
	/// reserve 2 minus 5 leaves 0 and returns true.
	/// </summary>
	public bool FruitReserveRemove(int amt)
	{
		if (!IsFruitTree() || !FruitInReserve())
        {
			return false;
        }
		prunedFruitReserve = Mathf.Max(prunedFruitReserve - amt, 0);
		return true;
	}

	/// <summary>
	/// An amount of 0 asks for any energy at all; any other amount needs at least that much.
	/// </summary>
	public bool HasEnergy(float amt = 0)
	{
		if (amt == 0)
		{
			return this.energy > 0;
		}
		return this.energy >= amt;
	}

	public float GetEnergy()
	{
		return this.energy;
	}

	public void AddEnergy(float energyAmt, bool inShadow = false)
	{
		// On the last level heliotropism moves by the raw amount, before the scaling below.
		if (GameState.Instance.IsLastLevel())
        {
			AdjustHeliotropism(energyAmt);
		}
		if (LevelState.Instance.isTeaser)
		{
			energyAmt *= inShadow ? 0.51f : 0.85f;   // completely arbitrary scaler for now
		}
		else if (GameState.Instance.IsLastLevel())
		{
			if (LevelState.Instance.postCivTouchedFirstStar)
			{
				energyAmt *= 1.1f;
			}
			else
			{
				energyAmt *= 0.5f;
			}
		}
		else
		{
			// Outside the teaser and last level, the chapter's rate scales the amount, and it
			// depends on whether the branch is in shadow.
			energyAmt *= GameState.Instance.GetChapterEnergyDecay(inShadow);
		}
		this.energy += energyAmt;
	}

	/// <summary>
	/// After a win energy drops to a tenth. A minibranch gets 3.5× with a floor of 0.05, so 0.01
	/// becomes 0.05; other branches get half.
	/// </summary>
	public void AddEnergyFirstLevel(float energyAmt, bool isOnMinibranch)
    {
		if (LevelState.Instance.HasWonLevel())
		{
			energyAmt *= 0.1f;
		}
		else if (isOnMinibranch)
		{
			energyAmt *= 3.5f;
			energyAmt = Mathf.Max(energyAmt, 0.05f);
		}
		else
        {
			energyAmt *= 0.5f;
        }
		this.energy += energyAmt;
	}

	/// <summary>
	/// Returns what was actually taken: with energy 0.3, a request of 1 returns 0.3 and leaves 0.
	/// </summary>
	public float UseEnergy(float amt)
	{
		float energyUsed = Mathf.Min(this.energy, amt);
		this.energy = Mathf.Max(this.energy - energyUsed, 0);
		return energyUsed;
	}

	/// <summary>
	/// Plots energy as a vertical line whose x sweeps from -2 to 2 every 8 seconds, one unit of
	/// height per 4 energy.
	/// </summary>
	IEnumerator DebugEnergy()
	{
		float scale = 4.0f;
		Vector3 currPosBase = Vector3.zero;
		float startTime = Time.time;
		float time = 0;
		while (true)
        {
			time = Mathf.Repeat((Time.time - startTime) / 2.0f, 4.0f);
			currPosBase.y = -1;
			Vector3 currPos = new Vector3(-2.0f + time, energy / scale + currPosBase.y, 0);
			currPosBase.x = currPos.x;
			if (time != 0 && time < 4.0f)
			{
				Util.DrawLine(currPosBase, currPos, new Color(0, 0, 1, 0.5f), 6);
			}
			Util.Print(energy);
			yield return null;
		}
	}

	public void OnWin(float delay)
	{
		StartCoroutine(OnWin_Internal(delay));
	}

	IEnumerator OnWin_Internal(float delay)
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		foreach (TreeBranch branch in branches.Values)
		{
			if (branch != null)
			{
				branch.OnWin();
			}
		}
		yield break;
	}

	public TreeBranch GetTreeBranch(GameObject obj)
	{
		return obj.GetComponentInChildren<TreeBranch>();
	}

	/// <summary>
	/// Returns the shared array itself, as snapshotted in this frame's Update and padded with
	/// nulls.
	/// </summary>
	public TreeBranch[] GetTreeBranches()
	{
		return branchesArray;
	}

	public TreeBranch GetTreeBranch(int id)
	{
		if (branches.ContainsKey(id))
		{
			return branches[id];
		}
		return null;
	}

	public Bounds GetCamBounds()
	{
		return camBounds;
	}

	public Bounds GetFullBounds()
	{
		return fullBounds;
	}

	/// <summary>
		/// Using this to determine whether tree is currently on screen.
		/// </summary>
	public bool IsInFullBounds(Bounds bounds)
	{
		return fullBounds.Intersects(bounds);
	}

	bool IsCurrentlyGrowing()
	{
		foreach (TreeBranch branch in branches.Values)
		{
			if(branch && branch.currentlyGrowing)
            {
				return true;
            }
		}
		return false;
	}

	public bool IsTreeLost()
	{
		return treeIsLost;
	}

	/// <summary>
	/// Sticky once true. It is also true when no branch remains, since the loop then finds none
	/// that can grow.
	/// </summary>
	public bool UpdateTreeLost()
	{
		if (treeIsLost)
        {
			return true;
        }
		foreach (TreeBranch branch in branches.Values)
		{
			if (branch && branch.CanGrow())
			{
				return false;
			}
		}
		treeIsLost = true;
		return true;
	}

	public bool IsInfected()
	{
		foreach (TreeBranch branch in branches.Values)
		{
			if (branch != null && branch.infected)
			{
				return true;
			}
		}
		return false;
	}

	Vector3 GetCenter()
	{
		// A point 2 units along the up axis of the branch stored under key 0.
		return transform.position + branches[0].transform.rotation * Vector3.up * 2;
	}

	/// <summary>
	/// Plays a random plant clip. After a second, unless the tree is lost, the grow loop fades in
	/// over 1 s, then ramps pitch up and volume to zero over 8 s.
	/// </summary>
	IEnumerator GrowSound()
	{
		if (parms.isRoots || audio == null)
		{
			yield break;
		}
		iTween.Stop(gameObject);
		if (parms.plantClips.Length > 0)
		{
			audio.volume = UnityEngine.Random.Range(0.075f, 0.15f);
			audio.pitch = 1;
			// Reseeding from the frame count makes the clip choice vary between plantings instead
			// of following the tree's seed.
			UnityEngine.Random.seed = Time.frameCount;
			audio.clip = parms.plantClips[UnityEngine.Random.Range(0, parms.plantClips.Length)];
			audio.Play();

		}
		WindSound(UnityEngine.Random.Range(0.05f, 0.2f));
		yield return new WaitForSeconds(1.0f); // wait a bit
		if (IsTreeLost())
		{
			audio.Stop();
			yield break;
		}
		float startPitch = 1;
		float endPitch = Tree.TREENGLISH_TIME; // yup it's a math joke
		float startVolume = 0.08f;
		float endVolume = 0;
		audio.clip = parms.growLoopClip;
		audio.loop = true;
		audio.volume = 0;
		audio.pitch = 1;
		audio.Play();
		iTween.AudioTo(gameObject, iTween.Hash("pitch", startPitch, "volume", startVolume, "easetype", iTween.EaseType.easeInQuad, "time", 1f));
		yield return new WaitForSeconds(1);
		iTween.AudioTo(gameObject, iTween.Hash("pitch", endPitch, "volume", endVolume, "easetype", iTween.EaseType.easeInOutQuad, "time", 8));
		yield return new WaitForSeconds(8);
		audio.Stop();
	}

	void PauseGrowSound()
	{
		audio.Pause();
	}

	void PlayGrowSound()
	{
		audio.Play();
	}

	public void FadeGrowSound(float time)
	{
		iTween.AudioTo(gameObject, iTween.Hash("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", time));
	}

	/// <summary>
	/// Schedules WindSound at random intervals of 4 to 8 seconds for as long as the tree's
	/// coroutines run.
	/// </summary>
	IEnumerator WindSoundLoop()
	{
		while (true)
		{
			yield return new WaitForSeconds(UnityEngine.Random.Range(4.0f, 8.0f));
			WindSound();
		}
	}

	void WindSound(float volumeOverride = -1)
	{
	}

	public void OnPruned(TreeBranch branch)
	{
		if (GameState.Instance.IsLevelMainMenu())
		{
			// specialized case so that only first branch pruned triggers OnPruned.
			if (hasPruned)
			{
				return;
			}
			hasPruned = true;
            onPruned.Invoke();
        }
        else {
			// Outside the main menu every prune fires the signal.
			hasPruned = true;
			onPruned.Invoke();
		}
	}

	public TreeNode GetTreeNode()
	{
		return myTreeNode;
	}

	/// <summary>
	/// isDecaying makes repeat calls no-ops. Stopping all coroutines halts growth, sound and
	/// FinishedGrowing. Cashed-in fruit is taken back off the player's score. A zero time or
	/// instantDecay parms skips the timed teardown.
	/// </summary>
	public void Decay(float time = 1.5f)
	{
		if (isDecaying)
        {
			return;
        }
        if (parms.isWhite)
        {
            whiteTreeEffect.Stop();
        }
		isDecaying = true;

		if (GameState.Instance.activeTree == this)
        {
			GameState.Instance.activeTree = null;
        }

		this.StopAllCoroutines();

		if (IsFruitTree())
		{
			GameState.Instance.player.UpdateFruitScore(-fruitCashedIn);
		}
		fruitCashedIn = currentFruitTotal = currentRegularFruitTotal = 0;
        if (parms.instantDecay || time == 0)
        {
            StartCoroutine(InstantDecay());
        }
        else
        {
		    StartCoroutine(Decay_Internal(time));
        }
	}

	/// <summary>
	/// Waits to the end of the frame, then decays seed and roots with zero time and recycles.
	/// </summary>
	IEnumerator InstantDecay()
    {
		yield return new WaitForEndOfFrame();
		if (seed != null)
		{
			seed.Decay(0f);
		}
		if (!parms.isRoots && roots != null)
		{
			roots.Decay(0f);
		}
		RecycleMe();
	}

	IEnumerator Decay_Internal(float time)
	{
		foreach (TreeBranch branch in branches.Values)
		{
			if (branch != null && branch.gameObject.activeInHierarchy)
			{
				branch.Decay(time);
			}
		}
		// Clearing after starting each branch's decay empties the next Update snapshot and stops
		// later loops from touching decaying branches.
		branches.Clear();
		if (seed != null)
		{
			seed.Decay(time);
		}
		if (!parms.isRoots && roots != null)
		{
			roots.Decay(time);
		}
		// Recycling begins after a third of the decay time; the branches' own decay carries on.
		yield return new WaitForSeconds(time / 3);
		isDecaying = false;
		RecycleMe();
	}

	/// <summary>
	/// Only marks the tree; Update completes the recycle once the trunk is null or recycled.
	/// </summary>
	void RecycleMe()
    {
		if (trunkBranch != null)
        {
			trunkBranch.RecycleMe();
		}

		markedForRecycle = true;
		
	}

	/// <summary>
	/// For player-planted trees the seed goes back to the node or zone. A forced auto-grow tree in
	/// a zone makes that zone dormant instead. The tree is then returned to the pool and dropped
	/// from the trees list and its node.
	/// </summary>
	void RecycleMe_Internal(bool updateSeeds = true)
	{
		markedForRecycle = false;
		if (updateSeeds)
		{
			if (myTreeNode != null)
			{
				myTreeNode.IncrementSeeds();
			}
			else if (myZone != null)
			{
				if (IsPlayerPlanted())
				{
					myZone.IncrementSeeds();
				}
                else if (forceAutogrow && !parms.isRoots)
                {
                    myZone.MakeDormant(0.5f);
                }
			}
		}
		// In debug mode, any child beyond one still attached is treated as an error.
		if (GameState.DEBUG_MODE && transform.childCount > 1)
        {
			throw new UnityException();
        }
		this.Recycle();
		if (!parms.isRoots)
		{
			GameState.Instance.trees.RemoveSwapLast(this);
		}
		if (myTreeNode != null)
		{
			myTreeNode.RemoveTree(this);
		}
		this.StopAllCoroutines();
		iTween.Stop(gameObject);
	}

	public bool IsPlayerPlanted()
	{
		return !parms.isRoots && !parms.autoGrow && !forceAutogrow;
	}

	public bool IsFruitTree()
	{
		return parms.hasFruit;
	}

	public void UpdateFruitCashedIn(int amt)
	{
		fruitCashedIn += amt;
	}

	void TogglePause(bool value)
	{
		paused = value;
	}

	/// <summary>
	/// Requires Planted, and stays under the maxBranches cap counted over live dictionary entries.
	/// </summary>
	public bool CanBranch()
	{
		if (!planted)
		{
			return false;
		}
		return branches.Count < maxBranches;
	}

	public Zone GetZone()
	{
		return myZone;
	}

	public bool IsBoosted()
	{
		foreach (TreeBranch branch in branches.Values)
		{
			if (branch.boosted)
			{
				return true;
			}
		}
		return false;
	}

	public float GetHeliotropism()
	{
		return currHeliotropism;
	}

	public void AdjustHeliotropism(float amt)
	{
		currHeliotropism += amt;
	}

	/// <summary>
	/// Walks down the trunk's first-child chain and returns the first non-solo child on the
	/// requested side. It returns null when the chain ends or the trunk is missing.
	/// </summary>
	public TreeBranch GetFirstNonTrunkBranch(bool right)
	{
		TreeBranch branch = trunkBranch;
		while (true)
		{
			if (branch == null)
			{
				return null;
			}
			for (int i = 0; i < branch.directChildren.Count; i++)
			{
				TreeBranch child = branch.directChildren[i];
				if (!child.IsSolo() && right == child.IsRight())
				{
					return child;
				}
			}
			if (branch.directChildren.Count > 0)
			{
				branch = branch.directChildren[0];
			}
			else
			{
				return null;
			}
		}
	}

	/// <summary>
	/// The 3.3 s wait after release lets a caller that yields on this coroutine wait for the
	/// pollen.
	/// </summary>
	public IEnumerator ReleasePollen(Zone targetZone)
	{
		foreach (TreeBranch branch in branches.Values)
		{
			if (branch.HasPollen(targetZone))
			{
				branch.ReleasePollen(targetZone);
			}
		}
		yield return new WaitForSeconds(3.3f);
	}

	/// <summary>
	/// Looks only in the first registered tree, so at least one tree must be in the list.
	/// </summary>
	public static TreeBranch Get(int id)
	{
		return GameState.Instance.trees[0].GetBranch(id);
	}

	/// <summary>
	/// Scans branch.id values linearly, whereas GetTreeBranch(int) looks up the dictionary key.
	/// </summary>
	public TreeBranch GetBranch(int id)
	{
		foreach (TreeBranch branch in branches.Values)
		{
			if (branch.id == id)
			{
				return branch;
			}
		}
		return null;
	}
}
