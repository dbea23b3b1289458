// Stand-in for the engine's Instantiate and its serialization rules: a GameObject is cloned with its
// children and components, and each component's serialized fields are copied as a scene load would:
//   a script's fields that are public (not [NonSerialized], not readonly) or [SerializeField], of a
//   serializable type: primitives, enums, strings, structs, engine objects, [Serializable] classes,
//   and arrays or List<T> of those;
//   the engine's own components (this assembly) copy all their state but what is [NonSerialized];
//   references to objects or components inside the cloned tree point into the clone;
//   other fields keep the new instance's initial values.
// The clone is put into the scene and woken (Awake, OnEnable) once it is complete.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const int MaxDepth = 7;

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) {
				Object copy = original.CloneShallow();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CopyTree(source, map, pairs);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in pairs)
				CopyFields(p.Key, p.Value, map);
			Transform t = clone.transform;
			t.localPosition = position ?? source.transform.position;
			t.localRotation = rotation ?? source.transform.rotation;
			t.localScale = source.transform.localScale;
			PlayerLoop.Register(clone);
			if (source.activeSelf) clone.SetActive(true);
			return map[original] as Object;
		}

		// the objects and components, still inactive (the root) and with their fields unset
		static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(source.name, false);
			go.SetActive(false);
			go.tag = source.tag;
			go.layer = source.layer;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components) {
				if (!c || c is Transform) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				go.components.Add(copy);
				if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in source.transform.children) {
				if (!child) continue;
				GameObject cc = CopyTree(child.gameObject, map, pairs);
				cc.SetActive(child.gameObject.activeSelf);
				cc.transform.SetParent(go.transform, false);
			}
			return go;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType())) {
				object v;
				if (TryCopy(f.GetValue(from), f.FieldType, map, 0, out v)) f.SetValue(to, v);
			}
		}

		// the fields the engine would serialize, the base classes' first
		internal static List<FieldInfo> SerializedFields(Type type)
		{
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				chain.Insert(0, t);
			List<FieldInfo> fields = new List<FieldInfo>();
			foreach (Type t in chain) {
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Declared)) {
					if (f.IsLiteral) continue;
					if (engine ? !f.IsDefined(typeof(NonSerializedAttribute), false) : IsSerialized(f)) fields.Add(f);
				}
			}
			return fields;
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
			return IsSerializableType(f.FieldType);
		}

		internal static bool IsSerializableType(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
			if (IsList(t)) return IsSerializableElement(t.GetGenericArguments()[0]);
			return IsSerializableElement(t);
		}

		static bool IsSerializableElement(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t == typeof(object) || t.IsArray || IsList(t) || t.IsAbstract || t.IsInterface || t.IsGenericType) return false;
			if (t.IsValueType) return t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false);
			return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		// a copy of a serialized value; false when the value is of a kind the engine does not copy
		static bool TryCopy(object value, Type type, Dictionary<object, object> map, int depth, out object copy)
		{
			copy = value;
			if (value == null) return true;
			if (value is Object o) {
				object mapped;
				if (map.TryGetValue(o, out mapped)) copy = mapped;
				return true;
			}
			Type vt = value.GetType();
			if (vt.IsValueType || value is string) return true;
			if (depth >= MaxDepth) {
				copy = null;
				return true;
			}
			if (value is Array a) {
				Array arr = Array.CreateInstance(vt.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) {
					object e;
					if (TryCopy(a.GetValue(i), vt.GetElementType(), map, depth + 1, out e)) arr.SetValue(e, i);
				}
				copy = arr;
				return true;
			}
			if (IsList(vt)) {
				IList list = (IList)Activator.CreateInstance(vt);
				foreach (object item in (IList)value) {
					object e;
					TryCopy(item, vt.GetGenericArguments()[0], map, depth + 1, out e);
					list.Add(e);
				}
				copy = list;
				return true;
			}
			if (!IsSerializableElement(vt)) return false;
			object inst = New(vt);
			foreach (FieldInfo f in SerializedFields(vt)) {
				object e;
				if (TryCopy(f.GetValue(value), f.FieldType, map, depth + 1, out e)) f.SetValue(inst, e);
			}
			copy = inst;
			return true;
		}

		internal static object New(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true)
				: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}
	}
}
