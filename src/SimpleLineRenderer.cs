// Stand-in for the game's renderer of in-game debug lines: there is nothing to draw on here, so it
// is only the switch that the camera turns off.
using UnityEngine;

public class SimpleLineRenderer : MonoBehaviour
{
}
