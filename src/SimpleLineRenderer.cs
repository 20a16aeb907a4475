using UnityEngine;

/// <summary>
/// Renders the in-game debug lines; the camera keeps it switched off.
/// </summary>
public class SimpleLineRenderer : MonoBehaviour
{
}
