/*
 * Holds game-wide state that other components reach through the static Instance: the player,
 * per-chapter tree parameters, lists of live trees, flowers, obstacles and tree nodes, and the
 * saved count of levels won. Progress is read from player prefs on Awake and written back only
 * when the loaded level index exceeds it. Sprite colour fades run as coroutines kept one per
 * object in a dictionary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Game-wide state: the player, the live trees, flowers, obstacles and tree nodes, the level and
/// chapter, the saved progress, and colour fades of sprites.
/// </summary>
public class GameState : LittleMissBehaviour
{
	public const string PROGRESS_KEY = "progress";
	private const string MAIN_MENU = "MainMenu";
	private const string LEVEL_SELECT = "LevelSelect";
	private const string ACHIEVEMENT_TALL_TREE = "tall_tree";
	// Energy gained shrinks by this factor with each chapter, and by the shadow factor in shadow.
	private const float CHAPTER_ENERGY_DECAY = 0.85f;
	private const float SHADOW_ENERGY_DECAY = 0.5f;

	public static bool DEBUG_MODE = false;
	public static bool debugCollision = false;
	public static int flowerSoundVariant = 0;
	public static bool isRestart = false;
	public static bool showConstellation = false;
	public static int numTimesUsedManualCam = 0;

	public Player player;
	public TreeParms[] perChapterTreeParms;
	public int chapterIndex;
	public int firstLevel = 1;
	public int lastLevel = 1;

	[HideInInspector] public List<Tree> trees;
	[HideInInspector] public List<Fruit> fruit;
	[HideInInspector] public List<Obstacle> obstacles;
	[HideInInspector] public List<TreeNode> treeNodes;
	[HideInInspector] public Tree whiteTree;
	[HideInInspector] public Tree activeTree;

	private int levelsWon;
	private bool unlockedTallTree;
	private Dictionary<GameObject, Coroutine> colorLerps = new Dictionary<GameObject, Coroutine>();

	public static GameState Instance { get; private set; }

	void Awake()
	{
		Instance = this;
		levelsWon = PlayerPrefsSerializer.Load<int>(PROGRESS_KEY);
	}

	public bool IsFirstLevel()
	{
		return Application.loadedLevel == firstLevel;
	}

	public bool IsLastLevel()
	{
		return Application.loadedLevel == lastLevel;
	}

	public bool IsLevelMainMenu()
	{
		return Application.loadedLevelName == MAIN_MENU;
	}

	public bool IsPlayingLevel()
	{
		return !IsLevelMainMenu() && !LevelState.Instance.IsFinishingLevel() && !LevelState.Instance.lostLevel;
	}

	public bool HasFinishedGame()
	{
		return levelsWon >= lastLevel;
	}

	public void SaveProgress()
	{
		// Progress only rises. Winning level 3 with 2 saved stores 3, while replaying an earlier
		// level leaves the saved value unchanged.
		if (Application.loadedLevel > levelsWon)
		{
			levelsWon = Application.loadedLevel;
			PlayerPrefsSerializer.Save(PROGRESS_KEY, levelsWon);
		}
	}

	public void LoadLevelSelect(bool fadeOut)
	{
		if (fadeOut)
		{
			CameraController.FadeOutCamera(1);
		}
		Application.LoadLevel(LEVEL_SELECT);
	}

	public bool ShouldSleep()
	{
		return IsLevelMainMenu();
	}

	public bool IsWidescreen()
	{
		return CameraController.IsNarrowAspectRatio();
	}

	public float GetChapterEnergyDecay(bool inShadow)
	{
		// With chapterIndex 2 this gives 0.85 squared, 0.7225, and half of that in shadow, about
		// 0.361.
		float decay = Mathf.Pow(CHAPTER_ENERGY_DECAY, chapterIndex);
		return inShadow ? decay * SHADOW_ENERGY_DECAY : decay;
	}

	/// <summary>
	/// The union of the planted trees' camera bounds; zero-sized when no tree is planted.
	/// </summary>
	public Bounds GetTotalTreeBounds()
	{
		Bounds total = new Bounds();
		// The first planted tree's bounds replace the default zero-sized box at the origin, which
		// would otherwise be pulled into the union.
		bool first = true;
		foreach (Tree tree in trees)
		{
			if (!tree.IsPlanted() || tree.isDecaying)
			{
				continue;
			}
			if (first)
			{
				total = tree.GetCamBounds();
				first = false;
			}
			else
			{
				total.Encapsulate(tree.GetCamBounds());
			}
		}
		return total;
	}

	/// <summary>
	/// Fades the object's SpriteRenderer to color over time, replacing any fade it had.
	/// </summary>
	public void ColorTo(GameObject obj, Color color, float time)
	{
		// Stopping first keeps one fade per object, so two coroutines never write the same colour.
		StopColorLerp(obj);
		colorLerps[obj] = StartCoroutine(ColorLerp(obj, obj.GetComponent<SpriteRenderer>(), color, time));
	}

	public void StopColorLerp(GameObject obj)
	{
		if (colorLerps.ContainsKey(obj))
		{
			StopCoroutine(colorLerps[obj]);
			colorLerps.Remove(obj);
		}
	}

	IEnumerator ColorLerp(GameObject obj, SpriteRenderer sprite, Color color, float time)
	{
		Color from = sprite.color;
		// t / time stays below 1 inside the loop, so the final colour is set after it. A time of 0
		// or less skips the loop and sets the colour at once.
		for (float t = 0; t < time; t += Time.deltaTime)
		{
			sprite.color = Color.Lerp(from, color, t / time);
			yield return null;
		}
		sprite.color = color;
		colorLerps.Remove(obj);
	}

	public void GooglePlay_UnlockAchievement_TallTree()
	{
		if (unlockedTallTree)
		{
			return;
		}
		// The flag is set before reporting, so each GameState reports the achievement at most
		// once.
		unlockedTallTree = true;
		Social.ReportProgress(ACHIEVEMENT_TALL_TREE, 100, null);
	}
}
