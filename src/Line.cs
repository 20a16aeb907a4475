using UnityEngine;

/// <summary>
/// A debug line drawn in game for a given time.
/// </summary>
public class Line
{
	public Vector3 start;
	public Vector3 end;
	public Color color;
	public float time;

	public Line(Vector3 _start, Vector3 _end, Color _color, float _time)
	{
		start = _start;
		end = _end;
		color = _color;
		time = _time;
	}
}
