using UnityEngine;

/// <summary>
/// The road drawn along a travel route: it sits on each route's object (MapPathView, whose
/// iTweenPath is the way the road takes). MapController keeps the chosen route's road as
/// currentRoad and takes the route key from its object's name. The road's mesh is art of the scene.
/// </summary>
public class StrudeMeshCreate : MonoBehaviour {
}
