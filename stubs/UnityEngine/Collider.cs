// Stand-in for the engine's colliders (Collider, BoxCollider, SphereCollider, CharacterController,
// TerrainCollider): physics is blank, so they only keep their shape and flags; trigger colliders
// meet character controllers (Triggers.cs).
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		public Vector3 extents { get { return size * 0.5f; } set { size = value * 2f; } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
	}

	public class CharacterController : Collider
	{
		public float height = 2f;
		public float radius = 0.5f;
	}

	public class TerrainCollider : Collider
	{
	}
}
