/*
 * Marks a camera home position, optionally applied only on phones.
 */
using UnityEngine;

public class CameraOriginOverride : LittleMissBehaviour
{
    public bool iPhoneOnly;
}
