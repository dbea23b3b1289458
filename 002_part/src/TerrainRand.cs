/*
 * Holds settings only: a prefab, an instance count and random rotation values for each axis.
 */
using UnityEngine;


[ExecuteInEditMode]
public class TerrainRand : MonoBehaviour {
	public GameObject prefab;
	public int count = 1000;

	public float randomRotationX = 0.0f;
	public float randomRotationY = 0.0f;
	public float randomRotationZ = 0.0f;
}
