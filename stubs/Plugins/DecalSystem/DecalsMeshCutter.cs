// Stand-in for the Edelweiss decal system's mesh cutter (DecalsMeshCutter): clips the active
// projector's vertices of a decals mesh to the sides of the projector's box.
using UnityEngine;

namespace Edelweiss.DecalSystem
{
	public class DecalsMeshCutter
	{
		public void CutDecalsPlanes(DecalsMesh decalsMesh)
		{
			WrappedDecalProjector p = decalsMesh.activeProjector;
			if (p == null) return;
			Matrix4x4 decalsToWorld = decalsMesh.decals.transform.localToWorldMatrix;
			Matrix4x4 worldToProjector = p.projectorToWorld.inverse;
			Matrix4x4 worldToDecals = decalsToWorld.inverse;
			for (int i = p.firstVertex; i < p.firstVertex + p.vertexCount; i++) {
				Vector3 local = worldToProjector.MultiplyPoint3x4(decalsToWorld.MultiplyPoint3x4(decalsMesh.vertices[i]));
				local.x = Mathf.Clamp(local.x, -0.5f, 0.5f);
				local.z = Mathf.Clamp(local.z, -0.5f, 0.5f);
				decalsMesh.vertices[i] = worldToDecals.MultiplyPoint3x4(p.projectorToWorld.MultiplyPoint3x4(local));
			}
		}
	}
}
