// Stand-in for the Edelweiss decal system's decals mesh (DecalsMesh): the geometry of the decals of
// one decals object, in that object's local space, built projector by projector: AddProjector makes
// a projector the active one, Add projects its box onto a terrain (flat at the terrain's height,
// as terrain here is blank), the cutter clips the result to the box, and
// OffsetActiveProjectorVertices lifts it a little off the surface so that it shows above it.
using System.Collections.Generic;
using UnityEngine;

namespace Edelweiss.DecalSystem
{
	public class DecalsMesh
	{
		const float SurfaceOffset = 0.005f;

		public readonly DS_Decals decals;
		public readonly List<WrappedDecalProjector> projectors = new List<WrappedDecalProjector>();
		public readonly List<Vector3> vertices = new List<Vector3>();

		public DecalsMesh(DS_Decals decals)
		{
			this.decals = decals;
		}

		public WrappedDecalProjector activeProjector { get { return projectors.Count > 0 ? projectors[projectors.Count - 1] : null; } }

		public void AddProjector(WrappedDecalProjector projector)
		{
			projector.firstVertex = vertices.Count;
			projector.vertexCount = 0;
			projectors.Add(projector);
		}

		// the active projector's box footprint on the terrain's surface, as four vertices
		public void Add(Terrain terrain, Matrix4x4 terrainToDecalsMatrix)
		{
			WrappedDecalProjector p = activeProjector;
			if (p == null) return;
			Vector3 terrainOrigin = terrain.transform.position;
			for (int i = 0; i < 4; i++) {
				Vector3 corner = p.projectorToWorld.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? -0.5f : 0.5f, 0f, (i & 2) == 0 ? -0.5f : 0.5f));
				Vector3 onTerrain = new Vector3(corner.x - terrainOrigin.x, 0f, corner.z - terrainOrigin.z);
				vertices.Add(terrainToDecalsMatrix.MultiplyPoint3x4(onTerrain));
				p.vertexCount++;
			}
		}

		public void OffsetActiveProjectorVertices()
		{
			WrappedDecalProjector p = activeProjector;
			if (p == null) return;
			Vector3 lift = decals.transform.InverseTransformDirection(Vector3.up) * SurfaceOffset;
			for (int i = p.firstVertex; i < p.firstVertex + p.vertexCount; i++) vertices[i] += lift;
		}

		public void ClearAll()
		{
			projectors.Clear();
			vertices.Clear();
		}
	}
}
