/*
 * Marks the level-end camera target; its position and x scale set the outro.
 */
using UnityEngine;

public class CameraEnd : LittleMissBehaviour
{
    public float transitionTimeOverride = -1;
    public float zoomTimeOverride = -1;
}
