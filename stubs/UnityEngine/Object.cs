// Stand-in for the engine's Object: the base of everything the engine owns.
// A destroyed object compares equal to null, as the scripts expect.
// Destroy waits for the end of the frame, DestroyImmediate works at once, Instantiate clones
// (see Cloner.cs), DontDestroyOnLoad keeps an object through a scene load.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		string _name = "";
		internal bool destroyed;

		public virtual string name { get { return _name; } set { _name = value ?? ""; } }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a, bNull = !b;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		internal Object CloneShallow() { return (Object)MemberwiseClone(); }

		// destroyed at the end of the frame in which t seconds of game time have passed
		public static void Destroy(Object obj, float t)
		{
			if (!obj) return;
			PlayerLoop.pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}
		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void DestroyImmediate(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go) PlayerLoop.DestroyGameObject(go);
			else if (obj is Component c) PlayerLoop.DestroyComponent(c);
			else obj.destroyed = true;
		}

		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, position, rotation); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component c ? c.gameObject : null);
			if (go) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		// the live objects of the scene of that type: game objects, or components of active objects
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in PlayerLoop.objects.ToArray()) {
				if (!go) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components)
					if (c && type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}
	}
}
