using UnityEngine;

/// <summary>
/// An object the player can drag: a touch that starts on its collider moves it with that finger
/// until the finger lifts.
/// </summary>
public class DragNode : LittleMissBehaviour
{
	public bool isDraggable = true;
	public bool canDrag = true;
	[HideInInspector] public bool isDragging;

	private int fingerIndex;
	private Vector3 offset;

	void OnEnable()
	{
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchDown += On_TouchDown;
		EasyTouch.On_TouchUp += On_TouchUp;
	}

	void OnDisable()
	{
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_TouchUp -= On_TouchUp;
		isDragging = false;
	}

	void On_TouchStart(Gesture gesture)
	{
		if (!canDrag || gesture.pickObject != gameObject)
		{
			return;
		}
		isDragging = true;
		fingerIndex = gesture.fingerIndex;
		offset = transform.position - gesture.GetTouchToWordlPoint(0);
	}

	void On_TouchDown(Gesture gesture)
	{
		if (isDragging && gesture.fingerIndex == fingerIndex)
		{
			transform.position = gesture.GetTouchToWordlPoint(0) + offset;
		}
	}

	void On_TouchUp(Gesture gesture)
	{
		if (gesture.fingerIndex == fingerIndex)
		{
			isDragging = false;
		}
	}
}
