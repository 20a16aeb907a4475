using UnityEngine;

/// <summary>
/// A star that flowers blow their petals to: it starts dim and grows brighter with each petal.
/// A secret star stays hidden until a secret flower reveals it.
/// </summary>
public class Star : LittleMissBehaviour
{
	private const float BRIGHTNESS_PER_PETAL = 0.02f;

	[HideInInspector] public int petals;

	public void Reveal()
	{
		spriteRenderer.enabled = true;
	}

	public void FeedPetal()
	{
		petals++;
		spriteRenderer.color = spriteRenderer.color.SetAlpha(Mathf.Min(spriteRenderer.color.a + BRIGHTNESS_PER_PETAL, 1));
	}
}
