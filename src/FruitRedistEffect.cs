using UnityEngine;
using System.Collections;

/// <summary>
/// The petals of a lost flower flying to the reserve flower that takes its place; back to its
/// pool once there.
/// </summary>
public class FruitRedistEffect : LittleMissBehaviour
{
	public void Setup(Fruit targetFruit, float time)
	{
		particleSystem.Play();
		LeanTween.move(gameObject, targetFruit.transform.position, time).setEase(LeanTweenType.easeInOutSine);
		StartCoroutine(Arrive(time));
	}

	IEnumerator Arrive(float time)
	{
		yield return new WaitForSeconds(time);
		particleSystem.Stop();
		this.Recycle();
	}
}
