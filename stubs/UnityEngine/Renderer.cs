// Stand-in for the engine's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer,
// TrailRenderer): nothing is drawn; they keep their materials and settings. The first use of
// material gives the renderer a material of its own, named after its object.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		Material[] _materials;

		public Material material {
			get {
				if (_materials == null || _materials.Length == 0) _materials = new Material[] { new Material { name = gameObject.name } };
				return _materials[0];
			}
			set {
				if (_materials == null || _materials.Length == 0) _materials = new Material[1];
				_materials[0] = value;
			}
		}

		public Material[] materials {
			get {
				return _materials != null ? (Material[])_materials.Clone() : new Material[] { material };
			}
			set { _materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];

		public void SetVertexCount(int count) { System.Array.Resize(ref positions, count); }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
	}
}
