/// <summary>
/// The shape of an obstacle's collider.
/// </summary>
public enum SHAPE
{
	CIRCLE,
	RECT,
	LINE
}
