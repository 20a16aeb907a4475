/*
 * Turns a lever between two tilted positions: On and Off flip isOn, recompute the target angle and
 * fire the matching signal, while Update eases the lever's local z rotation toward that target
 * every frame.
 */
using UnityEngine;

public class Switch : LittleMissBehaviour
{
	private const float LEVER_ANGLE = 15;
    private const float SMOOTH_TIME = 0.05f;

	public bool onToTheRight = true;
	public bool startOn;
	public Transform lever;

	public Signal onOn;
	public Signal onOff;

	private bool isOn;
	private float targetAngle;

	void Awake()
	{
		isOn = startOn;
		targetAngle = GetAngle();
	}

	void Update()
	{
        float velocity = 0;

		Vector3 angles = lever.localEulerAngles;
        angles.z = Mathf.SmoothDampAngle(angles.z, targetAngle, ref velocity, SMOOTH_TIME);

		lever.localEulerAngles = angles;
	}

	float GetAngle()
	{
		// With onToTheRight set, on gives -15 and off gives +15; clearing it swaps the signs.
		float angle = onToTheRight ? -1 : 1;
		angle *= isOn ? 1 : -1;

		return angle * LEVER_ANGLE;
	}

	[Signal]
	void On()
	{
		if (isOn)
			return;

		isOn = true;
		LeanTween.cancel(gameObject);
		targetAngle = GetAngle();

		onOn.Invoke();
	}

	[Signal]
	void Off()
	{
		if (!isOn)
			return;
		
		isOn = false;
		LeanTween.cancel(gameObject);
		targetAngle = GetAngle();

		onOff.Invoke();
	}
}
