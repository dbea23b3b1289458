// Stand-in for the Edelweiss decal system's decals object (DS_Decals): shows the decals of a decals
// mesh. Nothing is drawn; it keeps the vertices (in its local space) and the image cells that the
// mesh held when it was last updated.
using System.Collections.Generic;
using Edelweiss.DecalSystem;
using UnityEngine;

public class DS_Decals : MonoBehaviour
{
	public List<Vector3> vertices = new List<Vector3>();
	public List<int> uv1RectangleIndices = new List<int>();

	public void UpdateDecalsMeshes(DecalsMesh decalsMesh)
	{
		vertices = new List<Vector3>(decalsMesh.vertices);
		uv1RectangleIndices.Clear();
		foreach (WrappedDecalProjector p in decalsMesh.projectors) uv1RectangleIndices.Add(p.uv1RectangleIndex);
	}
}
