/*
 * Registers with the camera controller and raises focusRatio toward 1 while active; signals switch
 * it on and off.
 */
using UnityEngine;

public class CameraFocusPoint : LittleMissBehaviour
{
    [HideInInspector]
    public float focusRatio;

    private void Start()
    {
        LevelState.Instance.camController.cameraFocusPoints.Add(this);
    }

    public bool isActive = true;

    [Signal]
    private void TurnOn()
    {
        isActive = true;
    }

    [Signal]
    private void TurnOff()
    {
        isActive = false;
    }

    /// <summary>
    /// Turning off leaves focusRatio where it was.
    /// </summary>
    private void Update()
    {
        float vel = 0;

        if (isActive)
        {
            focusRatio = Mathf.SmoothDamp(focusRatio, 1, ref vel, .37f);
        }
    }
}
