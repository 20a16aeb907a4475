/*
 * Asset holding the fruit prefab plus depth and branch-length spawning thresholds.
 */
using UnityEngine;

[System.Serializable]
public class FruitParms : ScriptableObject {

    public Fruit fruitPrefab;
    public int minFruitDepth = 7;
    public int maxFruitDepth = 8;
    public float minLengthToSpawnFruit = 0.125f;
}
