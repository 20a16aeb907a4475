using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One level's settings and outcome: won once the player's fruit score reaches the goal, lost once
/// every tree is lost with no seed left to plant.
/// </summary>
public class LevelState : LittleMissBehaviour
{
	// After the win the flowers blink for this long, then blow their petals to the stars.
	private const float FINISH_WIN_DELAY = 3;

	public CameraController camController;
	public List<Zone> zones;
	public StarsScore starsScore;
	public Transform background;
	public int goalFruitScore = 10;
	public TreeParms treeParmsOverride;
	public int randomSeedOverride = -1;
	public bool canPlant = true;
	public bool allowTreenglish = true;
	public float treenglishFactor = 1;
	public bool isTutorialTreenglish;
	public bool isTeaser;
	public Vector2 wind;
	public AudioClip[] fruitClips;
	public AudioClip[] fruitBonusClips;
	public AudioClip[] fruitSecretClips;
	public AudioClip fruitBlowClip;
	public bool autoReleasePetals;
	public bool isCutscene;
	public bool isTrailer;
	public bool isGround;
	public float groundPosY;
	public bool allowAspectRatioResizePermanent;
	public bool allowAspectRatioResizePreview;
	public bool allowManualPanZoom = true;
	public bool allowSmartCam = true;
	[HideInInspector] public bool postCivTouchedFirstStar;
	[HideInInspector] public bool lostLevel;

	private bool wonLevel;
	private bool finishingLevel;
	private float winTime;

	public static LevelState Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	void Update()
	{
		if (wonLevel || lostLevel)
		{
			return;
		}
		Player player = GameState.Instance.player;
		if (player.fruitScore >= goalFruitScore)
		{
			StartCoroutine(WinLevel());
		}
		else if (AllTreesLost() && !player.AvailableSeeds())
		{
			lostLevel = true;
		}
	}

	bool AllTreesLost()
	{
		foreach (Tree tree in GameState.Instance.trees)
		{
			if (!tree.IsTreeLost())
			{
				return false;
			}
		}
		return true;
	}

	IEnumerator WinLevel()
	{
		wonLevel = true;
		finishingLevel = true;
		winTime = Time.time;
		foreach (Tree tree in GameState.Instance.trees)
		{
			tree.OnWin(0);
		}
		GameState.Instance.SaveProgress();
		yield return new WaitForSeconds(FINISH_WIN_DELAY);
		foreach (Fruit fruit in GameState.Instance.fruit.ToArray())
		{
			fruit.FinishWinLevel();
		}
		finishingLevel = false;
		camController.CamOutro();
	}

	public bool HasWonLevel()
	{
		return wonLevel;
	}

	public float GetWinTime()
	{
		return winTime;
	}

	public bool IsFinishingLevel()
	{
		return finishingLevel;
	}

	public float GetTreenglishFactor()
	{
		return treenglishFactor;
	}

	public bool IsWind()
	{
		return wind != Vector2.zero;
	}

	public void PlantedTree(Player player)
	{
		if (player.plantedTree)
		{
			player.replantedTree = true;
		}
		player.plantedTree = true;
	}

	/// <summary>
	/// Scales the background with the camera's size ratio, so it keeps filling the view.
	/// </summary>
	public void UpdateBackgroundSize()
	{
		Vector3 ratio = CameraController.GetSizeRatio();
		background.localScale = new Vector3(ratio.x, ratio.y, 1) * CameraController.DEFAULT_BG_SIZE;
	}
}
