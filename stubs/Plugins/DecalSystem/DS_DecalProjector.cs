// Stand-in for the Edelweiss decal system's projector (DS_DecalProjector): a box (its transform:
// position, rotation, scale) that projects a decal downward onto the surfaces beneath; the decal's
// image is the cell uv1RectangleIndex of the decal material's texture.
using UnityEngine;

public class DS_DecalProjector : MonoBehaviour
{
	public int uv1RectangleIndex;
}
