/*
 * A CameraStart chosen first once the game has been finished.
 */
using UnityEngine;

public class CameraStart_GameFinished : CameraStart
{
    
}
