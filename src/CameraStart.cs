/*
 * Marks the intro camera start; its position and scale set the view.
 */
using UnityEngine;

public class CameraStart : LittleMissBehaviour
{
    public float holdTime = 1f;
    public float transitionTimeOverride = -1f;
    public float zoomTimeOverride = -1;
}
