// Stand-in for the engine's physics queries (Physics, RaycastHit), LayerMask and Plane.
// Physics is blank: there are no collision shapes, so a ray hits nothing. Plane is plain maths.
// Layers are numbered by name: "Default" 0, "Water" 4, every other name the next free number from 8.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public float distance { get; set; }
		public Vector3 point { get; set; }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, float distance, int layerMask) { return false; }

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public struct LayerMask
	{
		static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 }, { "Water", 4 } };

		public int value;

		public static int NameToLayer(string layerName)
		{
			int n;
			if (layers.TryGetValue(layerName, out n)) return n;
			n = 8 + layers.Count - 2;
			if (n > 31) return -1;
			layers[layerName] = n;
			return n;
		}

		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
	}

	public struct Plane
	{
		Vector3 _normal;
		float _distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			_normal = inNormal.normalized;
			_distance = -Vector3.Dot(_normal, inPoint);
		}

		// where along the ray it meets the plane; false when parallel or behind its origin
		public bool Raycast(Ray ray, out float enter)
		{
			float d = Vector3.Dot(ray.direction, _normal);
			float a = -Vector3.Dot(ray.origin, _normal) - _distance;
			if (Mathf.Abs(d) < 1E-6f) {
				enter = 0f;
				return false;
			}
			enter = a / d;
			return enter > 0f;
		}
	}
}
