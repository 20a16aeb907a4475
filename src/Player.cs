/*
 * Handles the player's touch input through a single Player instance that subscribes to EasyTouch
 * events while enabled. Each new touch gets one outcome, checked in priority order: a multi-touch
 * cancels a seed drag, draggable objects and the GUI are left alone, a cutscene is skipped, a seed
 * is started at a tree node or zone, or else a free PlayerSwipe is reserved. Touch-down moves the
 * active seed or swipe, and touch-up applies the planting flick to the new tree and releases
 * everything. Two-finger gestures pan and zoom the camera. Start builds the swipes and pre-fills
 * the tree and seed pools, and the class also keeps the fruit, secret and cut counts.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player : LittleMissBehaviour
{
	/// <summary>
	/// Start creates only this many swipes, so with 1 a second finger cannot start its own swipe
	/// while the first is held.
	/// </summary>
	private const int NUM_PLAYER_SWIPES = 1;
	public PlayerSwipe playerSwipePrefab;
	public Tree treePrefab;
	public Seed seedPrefab;

	public const float PLAYER_SWIPE_Z = -2f;
	/// <summary>
	/// Seconds after the win time before UpdateFruitScore lifts its decrement lock.
	/// </summary>
	private const float HOLD_WIN_SCORE_TIME = 1f;

	[HideInInspector] public List<PlayerSwipe> swipes;
	[HideInInspector] public int numActiveDragging;
	[HideInInspector] public bool plantedTree;
	[HideInInspector] public bool replantedTree;
	[HideInInspector] public float scrollPos;
	[HideInInspector] public Seed seed;
	[HideInInspector] public int fruitScore;
	[HideInInspector] public int secretScore;
	[HideInInspector] public bool isOverButtonPlanet;

	public AnimationCurve zoomCurve;

	[HideInInspector] public bool canSwipe = true;
	private bool isPlantingTree;
	private Vector3 plantingStartPos;
	/// <summary>
	/// Set when the fruit score first reaches the goal before the level is won; while it is set,
	/// negative score updates are ignored.
	/// </summary>
	private bool dontDecrementScore;
	[HideInInspector] public bool disablePruningBranches;
	private int numCuts;
	private float oldTwoFingerDistance;

	public static Player Instance { get; private set; }

	void OnEnable()
	{
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchDown += On_TouchDown;
		EasyTouch.On_TouchUp += On_TouchUp;
		EasyTouch.On_TouchStart2Fingers += On_TouchStart2Fingers;
		EasyTouch.On_TouchDown2Fingers += On_TouchDown2Fingers;
		EasyTouch.On_TouchUp2Fingers += On_TouchUp2Fingers;
		EasyTouch.On_DoubleTap += On_DoubleTap;
	}

	void OnDisable()
	{
		Unsubscribe();
	}

	void OnDestroy()
	{
		Unsubscribe();
	}

	void Unsubscribe()
	{
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_TouchUp -= On_TouchUp;
		EasyTouch.On_TouchStart2Fingers -= On_TouchStart2Fingers;
		EasyTouch.On_TouchDown2Fingers -= On_TouchDown2Fingers;
		EasyTouch.On_TouchUp2Fingers -= On_TouchUp2Fingers;
		EasyTouch.On_DoubleTap -= On_DoubleTap;
	}

	bool IsGestureObjectDraggable(GameObject gestureObj)
	{
		if(gestureObj == null)
		{
			return false;
		}

		DragNode dragNode = gestureObj.GetComponent<DragNode>();
		return dragNode != null && dragNode.isDraggable;
	}

	void On_TouchStart(Gesture gesture)
	{
		// A multi-finger start with nothing being dragged stops any seed drag and begins neither a
		// swipe nor a planting.
		if(gesture.touchCount > 1 && numActiveDragging == 0)
		{
			if(seed != null && seed.isDragging)
			{
				seed.StopDrag();
			}
			return;
		}

		if(IsGestureObjectDraggable(gesture.pickObject))
		{
			return;
		}

		if(GameGUI.Instance.cameraMode)
		{
			return;
		}

		if(!GameState.Instance.IsPlayingLevel() && !LevelState.Instance.isCutscene)
		{
			return;
		}

		// During a cutscene that is not a trailer, a touch only tries to skip it.
		if(LevelState.Instance.isCutscene && !LevelState.Instance.isTrailer)
		{
			GameGUI.Instance.TrySkip();
			return;
		}

		int fingerIndex = gesture.fingerIndex;

		// Don't make a player swipe if we're over GUI
		if(UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(fingerIndex))
		{
			return;
		}

		Vector3 worldPos = gesture.GetTouchToWordlPoint(0);
		Zone zone = null;
		TreeNode treeNode = null;

		if(GameGUI.Instance.HandleExitMenu(worldPos))
		{
			return;
		}

		// A short upward raycast finds a collider under the touch. If it carries a DragNode with
		// canDrag set, the touch is left to that node; the earlier pickObject test checks
		// isDraggable instead.
		RaycastHit2D hit2d = Physics2D.Raycast(worldPos, Vector2.up, 0.1f);
		if(hit2d.collider != null)
		{
			var dragger = hit2d.collider.GetComponent<DragNode>();
			if(dragger != null && dragger.canDrag)
			{
				return;
			}
		}

		// Tree nodes take precedence over zones. One Seed object is reused across plantings and
		// spawned only the first time. plantingStartPos marks where the flick measured in
		// TreeEnglish begins.
		if(CanPlantTree(worldPos, ref treeNode))
		{
			if(seed == null)
			{
				seed = seedPrefab.Spawn<Seed>(false);
			}
			seed.Setup(worldPos, null, treeNode);
			isPlantingTree = true;
			plantingStartPos = worldPos;
		}
		else if(CanPlantTree(worldPos, ref zone))
		{
			if(seed == null)
			{
				seed = seedPrefab.Spawn<Seed>(false);
			}
			seed.Setup(worldPos, zone, null);
			isPlantingTree = true;
			plantingStartPos = worldPos;
		}
		else if(canSwipe)
		{
			// Reached only when no planting spot is under the touch. The first free swipe is
			// reserved for this finger at PLAYER_SWIPE_Z; if none is free, the touch does nothing.
			PlayerSwipe choosenSwipe = null;
			foreach(var swipe in swipes)
			{
				if(swipe.IsFree())
				{
					choosenSwipe = swipe;
					break;
				}
			}

			if(choosenSwipe != null)
			{
				worldPos.z = PLAYER_SWIPE_Z;
				choosenSwipe.transform.position = worldPos;
				choosenSwipe.Reserve(gesture.fingerIndex, worldPos);
			}
		}
	}

	void On_TouchDown(Gesture gesture)
	{
		Vector3 pos = gesture.GetTouchToWordlPoint(0);

		if(seed != null && seed.isDragging)
		{
			seed.OnDrag(pos);
		}

		foreach(var swipe in swipes)
		{
			if(swipe.IsActive(gesture.fingerIndex))
			{
				// A second finger arriving mid-swipe with nothing dragged releases the swipe,
				// matching the multi-touch rule in On_TouchStart.
				if(gesture.touchCount > 1 && numActiveDragging == 0)
				{
					swipe.Release();
				}
				else
				{
					pos.z = PLAYER_SWIPE_Z;
					swipe.transform.position = pos;
				}
				break;
			}
		}
	}

	void On_TouchUp(Gesture gesture)
	{
		Vector3 worldPos = gesture.GetTouchToWordlPoint(0);
		// Runs before isPlantingTree is cleared at the end of this method, so only touches that
		// started a planting apply a flick.
		if(isPlantingTree && LevelState.Instance.allowTreenglish)
		{
			TreeEnglish(worldPos);
		}

		if(seed != null && seed.isDragging)
		{
			seed.StopDrag();
		}

		foreach(var swipe in swipes)
		{
			if(swipe.IsActive(gesture.fingerIndex))
			{
				swipe.Release();
				break;
			}
		}

		isPlantingTree = false;
	}

	void On_TouchStart2Fingers(Gesture gesture)
	{
		if(!LevelState.Instance.camController.CanPanZoom())
		{
			return;
		}
		LevelState.Instance.camController.StartPanning(gesture.position);
		// Baseline for the first per-frame distance delta in On_TouchDown2Fingers.
		oldTwoFingerDistance = gesture.twoFingerDistance;
	}

	void On_TouchDown2Fingers(Gesture gesture)
	{
		if(!LevelState.Instance.camController.CanPanZoom())
		{
			LevelState.Instance.camController.StopPanning();
			return;
		}
		LevelState.Instance.camController.UpdatePanning(gesture.position);

		// Zoom follows the change in finger distance since the previous frame as a fraction of
		// screen width, times a multiplier picked through zoomCurve from how far the camera is
		// zoomed out. For example, fingers spreading 100 px on a 1000 px screen give 0.1; if the
		// curve returns 0.5, the desktop multiplier is 10 and zoomDelta is 1.0.
		float dstDelta = gesture.twoFingerDistance - oldTwoFingerDistance;
		oldTwoFingerDistance = gesture.twoFingerDistance;

		Vector3 worldPos = gesture.GetTouchToWordlPoint(-10f);
		const float minZoomMult = 5, maxZoomMult = 15;

		float normalDelta = dstDelta / Screen.width;
		float zoomRatio = Camera.main.orthographicSize / LevelState.Instance.camController.GetMaxSmartCamSize();
		float zoomDelta;
		if(Util.IsPhone())
		{
			zoomDelta = Mathf.Lerp(3, 10, zoomCurve.Evaluate(zoomRatio)) * normalDelta;
		}
		else
		{
			zoomDelta = Mathf.Lerp(minZoomMult, maxZoomMult, zoomCurve.Evaluate(zoomRatio)) * normalDelta;
		}
		LevelState.Instance.camController.ManualZoomCamera(worldPos, zoomDelta);
	}

	void On_TouchUp2Fingers(Gesture gesture)
	{
		LevelState.Instance.camController.StopPanning();
	}

	void On_DoubleTap(Gesture gesture)
	{
		LevelState.Instance.camController.StartSmartCam(true);

		if(LevelState.Instance.isTrailer && !GameState.Instance.IsLevelMainMenu())
		{
			GameState.Instance.LoadLevelSelect(false);
		}
	}

	void Awake()
	{
		// A second Player destroys its own GameObject, so only the first one keeps Instance and
		// runs Setup.
		if(Instance != null && Instance != this)
		{
			Destroy(gameObject);
		}
		else
		{
			Instance = this;
			Setup();
		}
	}

	void Setup()
	{
		numActiveDragging = 0;
		plantedTree = replantedTree = false;
		scrollPos = 0;
		seed = null;
		fruitScore = secretScore = 0;
		isOverButtonPlanet = false;
		isPlantingTree = false;
		canSwipe = true;
		dontDecrementScore = false;
		// Emptied here so that Start refills it with freshly instantiated swipes.
		swipes.Clear();
		numCuts = 0;
	}

	void Start()
	{
		for(int i = 0; i < NUM_PLAYER_SWIPES; ++i)
		{
			var swipe = Instantiate(playerSwipePrefab);
			swipe.transform.parent = transform;
			swipe.player = this;
			swipes.Add(swipe);
		}

		Pool();
	}

	void Pool()
	{
		// One tree is pooled per zone plus one per Tree already in the scene, with one extra pool
		// slot for a split. Each tree is spawned, configured and recycled straight back. For
		// example, 3 zones and 2 scene trees give 5 prepared trees in a pool of 6, and a seed pool
		// of 8.
		int numTreeNodes = LevelState.Instance.zones.Count;
		var treeInSceneArray = GameObject.FindObjectsOfType<Tree>();
		int treesInScene = treeInSceneArray.Length;

		int numTrees = numTreeNodes + treesInScene;
		int numTreesWithSplit = numTrees + 1; // for split
		treePrefab.CreatePool<Tree>(numTreesWithSplit, false);
		for(int i = 0; i < numTrees; ++i)
		{
			Tree tree = treePrefab.Spawn<Tree>(false);

			if(LevelState.Instance.treeParmsOverride != null)
			{
				tree.parms = LevelState.Instance.treeParmsOverride;
			}

			bool inScene = i < treesInScene;
			tree.Pool(inScene);
			tree.Recycle<Tree>();
		}

		int numSeeds = numTrees + 3;
		seedPrefab.CreatePool<Seed>(numSeeds, false);
	}

	public bool CanPrune()
	{
		return !disablePruningBranches;
	}

	public bool IsOverGUI()
	{
		// Without a pointer id this checks the default mouse pointer, unlike the per-finger check
		// in On_TouchStart.
		return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
	}

	public bool AvailableSeeds()
	{
		// Zones are checked before tree nodes; the method returns true as soon as any one of them
		// reports seeds.
		foreach(var z in LevelState.Instance.zones)
		{
			if(z.AvailableSeeds())
			{
				return true;
			}
		}

		foreach(var tn in GameState.Instance.treeNodes)
		{
			if(tn.AvailableSeeds())
			{
				return true;
			}
		}

		return false;
	}

	bool CanPlantTree(Vector2 pos, ref TreeNode _treeNode)
	{
		if(!LevelState.Instance.canPlant)
		{
			return false;
		}

		// The first tree node that accepts the position decides the result. A negative seed count
		// rejects it even though _treeNode is already set, and On_TouchStart then tries the zones.
		foreach(var tn in GameState.Instance.treeNodes)
		{
			if(tn.CanPlant(pos))
			{
				_treeNode = tn;

				if(_treeNode.seeds < 0)
				{
					return false;
				}

				return true;
			}
		}

		return false;
	}

	bool CanPlantTree(Vector2 pos, ref Zone _zone)
	{
		if(!LevelState.Instance.canPlant)
		{
			return false;
		}

		bool canPlant = false;
		foreach(var z in LevelState.Instance.zones)
		{
			if(z.CanPlant(pos))
			{
				_zone = z;
				canPlant = true;
				break;
			}
		}

		if(!canPlant)
		{
			return false;
		}
		
		return true;
	}

	public void UpdateFruitScore(int amount)
	{
		if(LevelState.Instance.HasWonLevel() && Time.time > LevelState.Instance.GetWinTime() + HOLD_WIN_SCORE_TIME)
		{
			dontDecrementScore = false;
		}
		else if(amount < 0 && dontDecrementScore)
		{
			return;
		}

		fruitScore = Mathf.Max(fruitScore + amount, 0);

		if(!LevelState.Instance.HasWonLevel() && fruitScore == LevelState.Instance.goalFruitScore)
		{
			dontDecrementScore = true;
		}
	}

	public void ResetFruitScore()
	{
		fruitScore = 0;
	}

	public void UpdateSecretScore(int amount)
	{
		secretScore = Mathf.Max(secretScore + amount, 0);
	}

	public void MagicRestart()
	{

	}

	public void PlaySound(AudioClip clip, float vol = 1f, float pitch = 1f)
	{
		// Replaces whatever clip the source was playing, unlike PlayOneShot.
		audio.clip = clip;
		audio.volume = vol;
		audio.pitch = pitch;
		audio.Play();
	}

	public void PlayOneShot(AudioClip clip, float vol = 1f)
	{
		// PlayOneShot's volume scale multiplies the source volume, so dividing by that volume
		// makes the clip play at about vol, whatever PlaySound last set.
		audio.PlayOneShot(clip, vol / audio.volume);
	}

	void TreeEnglish(Vector3 finalPos)
	{
		Vector2 swipeDelta = finalPos - plantingStartPos;
		// Swipe length maps linearly to a power of up to 8, reached at 2.5 world units or more
		// because Lerp clamps, and is then scaled by the level's treenglish factor; a 1.25-unit
		// flick gives 4 times the factor. swipeTime uses this length before wind scaling, at least
		// 1, times a random 0.4 to 0.75.
		swipeDelta = Mathf.Lerp(0, 8f, swipeDelta.magnitude / 2.5f) * swipeDelta.normalized * LevelState.Instance.GetTreenglishFactor();
		float swipeTime = Mathf.Max(swipeDelta.magnitude, 1f) * Random.Range(0.4f, 0.75f);

		// Check wind direction vs swipe direction and lerp the impact of the
		// swipe based on how much they're professing to go opposite directions.
		Vector2 newSwipeDelta = swipeDelta;
		if(LevelState.Instance.IsWind())
		{
			if((newSwipeDelta.x > 0 && LevelState.Instance.wind.x < 0) || (newSwipeDelta.x < 0 && LevelState.Instance.wind.x > 0))
			{
				// A headwind scales the whole vector, not just x: a wind.x of -20 against a
				// rightward flick halves it, and an absolute wind.x of 40 or more cancels it.
				newSwipeDelta *= Mathf.Lerp(0, 1, 1f - (Mathf.Abs(LevelState.Instance.wind.x) / 40f));
			}
		}

		foreach(var tree in GameState.Instance.trees)
		{
			// Only the first tree grown from the current seed that has broken through and is not
			// red receives the flick. Rotations snapped to 0 or 180 degrees drop y, and 90 or 270
			// degrees drop x.
			if(tree != null && tree.seed == seed && tree.brokeThroughSurface && !tree.parms.isRed)
			{
				// Need to take the snapped tree coefficient into account.
				if(Util.Approximately(tree.transform.eulerAngles.z, 0) || Util.Approximately(tree.transform.eulerAngles.z, 180))
				{
					newSwipeDelta.y = 0;
				}
				else if(Util.Approximately(tree.transform.eulerAngles.z, 90) || Util.Approximately(tree.transform.eulerAngles.z, 270))
				{
					newSwipeDelta.x = 0;
				}

				tree.treenglishSwipePower = newSwipeDelta;
				tree.treenglishSwipeTime = swipeTime;

				tree.trunkBranch.Swipe(newSwipeDelta, swipeTime);
				break;
			}
		}
	}

	public void IncrementCuts()
	{
		numCuts++;
	}

	public void ClearCuts()
	{
		numCuts = 0;
	}

	public int GetNumCuts()
	{
		return numCuts;
	}
}
