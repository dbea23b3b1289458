// Stand-in for the Edelweiss decal system's wrapped projector (WrappedDecalProjector): a projector's
// box and image cell taken when it is wrapped, for a decals mesh.
using UnityEngine;

namespace Edelweiss.DecalSystem
{
	public class WrappedDecalProjector
	{
		public readonly DS_DecalProjector projector;
		public readonly Matrix4x4 projectorToWorld;
		public readonly int uv1RectangleIndex;
		// where the projector's vertices start in the mesh, and how many there are
		public int firstVertex;
		public int vertexCount;

		public WrappedDecalProjector(DS_DecalProjector projector)
		{
			this.projector = projector;
			projectorToWorld = projector.transform.localToWorldMatrix;
			uv1RectangleIndex = projector.uv1RectangleIndex;
		}
	}
}
