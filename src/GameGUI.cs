using UnityEngine;
using System.Collections;

/// <summary>
/// The in-game GUI: messages, the treenglish arrow shown while a trunk is dragged out of the
/// ground, the treenglish tutorial hint and the exit menu.
/// </summary>
public class GameGUI : LittleMissBehaviour
{
	// The arrow leans this many degrees at full english either way.
	private const float TREENGLISH_LEAN = 30;

	public UnityEngine.UI.Text message;
	public Transform treenglishEffect;
	public GameObject tutorialTreenglish;
	public GameObject exitMenu;
	[HideInInspector] public bool cameraMode;

	public static GameGUI Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	public void ShowMessage(string text, float time)
	{
		message.text = text;
		message.enabled = true;
		if (time > 0)
		{
			StartCoroutine(HideMessage(text, time));
		}
	}

	IEnumerator HideMessage(string text, float time)
	{
		yield return new WaitForSeconds(time);
		if (message.text == text)
		{
			message.enabled = false;
		}
	}

	public void ShowTreenglishEffect(Vector3 pos)
	{
		treenglishEffect.position = pos;
		treenglishEffect.gameObject.SetActive(true);
	}

	/// <summary>
	/// height and english run 0 to 1; english 0.5 is straight, below leans right.
	/// </summary>
	public void UpdateTreenglishEffect(float angle, float height, float english)
	{
		treenglishEffect.eulerAngles = Vector3.forward * (angle + (english - 0.5f) * 2 * TREENGLISH_LEAN);
		treenglishEffect.localScale = new Vector3(1, height, 1);
	}

	public void HideTreenglishEffect()
	{
		treenglishEffect.gameObject.SetActive(false);
	}

	public void StopTutorialTreenglish()
	{
		tutorialTreenglish.SetActive(false);
	}

	public void TrySkip()
	{
		LevelState.Instance.isCutscene = false;
	}

	/// <summary>
	/// An open exit menu takes the touch and closes.
	/// </summary>
	public bool HandleExitMenu(Vector3 pos)
	{
		if (!exitMenu.activeSelf)
		{
			return false;
		}
		exitMenu.SetActive(false);
		return true;
	}
}
