// Stand-in for the engine's trigger events. Once a frame, after FixedUpdate, each character
// controller is tested against each trigger collider of another object (a sphere or a box, its
// centre and size scaled by the object); when they come to overlap both objects get
// OnTriggerEnter with the other's collider, when they part while both are still on,
// OnTriggerExit.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Triggers
	{
		static HashSet<(Collider, Collider)> inside = new HashSet<(Collider, Collider)>();

		internal static void Step()
		{
			List<Collider> triggers = new List<Collider>();
			List<CharacterController> movers = new List<CharacterController>();
			foreach (GameObject go in PlayerLoop.objects.ToArray()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
					if (c is Collider col && col && col.enabled) {
						if (col is CharacterController cc) movers.Add(cc);
						else if (col.isTrigger) triggers.Add(col);
					}
			}
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			foreach (CharacterController m in movers)
				foreach (Collider t in triggers)
					if (t.gameObject != m.gameObject && Overlaps(t, m)) now.Add((t, m));
			foreach ((Collider, Collider) p in now)
				if (!inside.Contains(p)) Send(p, "OnTriggerEnter");
			foreach ((Collider, Collider) p in inside)
				if (!now.Contains(p) && triggers.Contains(p.Item1) && movers.Contains(p.Item2 as CharacterController)) Send(p, "OnTriggerExit");
			inside = now;
		}

		static void Send((Collider, Collider) p, string message)
		{
			p.Item1.gameObject.SendMessage(message, p.Item2, SendMessageOptions.DontRequireReceiver);
			p.Item2.gameObject.SendMessage(message, p.Item1, SendMessageOptions.DontRequireReceiver);
		}

		static bool Overlaps(Collider t, CharacterController m)
		{
			Transform tt = t.transform;
			Vector3 at = m.transform.position;
			if (t is SphereCollider s) {
				Vector3 scale = tt.lossyScale;
				float r = s.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
				return (tt.TransformPoint(s.center) - at).magnitude <= r + m.radius;
			}
			if (t is BoxCollider b) {
				Vector3 local = tt.InverseTransformPoint(at) - b.center;
				Vector3 e = b.extents;
				return Mathf.Abs(local.x) <= e.x && Mathf.Abs(local.y) <= e.y && Mathf.Abs(local.z) <= e.z;
			}
			return false;
		}
	}
}
