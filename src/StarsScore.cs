using UnityEngine;

/// <summary>
/// The level's stars; each flower's id picks the star its petals fly to.
/// </summary>
public class StarsScore : LittleMissBehaviour
{
	public Star[] stars;
	public Star[] secretStars;

	public Star GetStar(int id, bool secret)
	{
		Star[] from = secret ? secretStars : stars;
		return from[id % from.Length];
	}
}
