// Stand-in for the engine's messages: SendMessageOptions and the delivery of SendMessage,
// BroadcastMessage and SendMessageUpwards by reflection. A method of that name (public or private,
// also of a base class) on each enabled script of an active object receives it. An argument given
// to a method without parameters is dropped; a method with one parameter given no argument gets
// the parameter's default. A receiver that returns an IEnumerator runs as a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

		// the methods of that name with no or one parameter, the most derived first
		static MethodInfo[] Candidates(Type type, string name)
		{
			var key = (type, name);
			MethodInfo[] found;
			if (cache.TryGetValue(key, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) list.Add(m);
			found = list.ToArray();
			cache[key] = found;
			return found;
		}

		// the method that takes the value; else one without parameters; else one with a parameter
		internal static MethodInfo FindMethod(Type type, string name, object value)
		{
			MethodInfo none = null, one = null;
			foreach (MethodInfo m in Candidates(type, name)) {
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) {
					if (none == null) none = m;
				} else if (value != null && Accepts(ps[0].ParameterType, value)) {
					return m;
				} else if (one == null) {
					one = m;
				}
			}
			return none ?? one;
		}

		// a message the loop sends (Awake, Update...): only a method without parameters
		internal static MethodInfo FindCallback(Type type, string name)
		{
			foreach (MethodInfo m in Candidates(type, name))
				if (m.GetParameters().Length == 0) return m;
			return null;
		}

		static bool Accepts(Type type, object value)
		{
			if (type.IsInstanceOfType(value)) return true;
			return (type.IsPrimitive || type.IsEnum) && value is IConvertible && value.GetType().IsPrimitive;
		}

		internal static object[] Arguments(MethodInfo m, object value)
		{
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 0) return new object[0];
			Type t = ps[0].ParameterType;
			if (value == null) {
				if (ps[0].HasDefaultValue) return new object[] { ps[0].DefaultValue };
				return new object[] { t.IsValueType ? Activator.CreateInstance(t) : null };
			}
			if (!t.IsInstanceOfType(value)) {
				Type target = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
				object v = Convert.ChangeType(value, target);
				return new object[] { t.IsEnum ? Enum.ToObject(t, v) : v };
			}
			return new object[] { value };
		}

		// calls a method, logging what it throws as the engine does; a returned routine runs as coroutine
		internal static void Call(MonoBehaviour target, MethodInfo m, object value)
		{
			try {
				object result = m.Invoke(target, Arguments(m, value));
				if (result is IEnumerator routine) target.StartCoroutine(routine);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

		// one object: each enabled script with such a method receives the message
		internal static bool Deliver(GameObject go, string name, object value)
		{
			if (!go || !go.activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in go.components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (!b || !b.enabled || !go.activeInHierarchy) continue;
				MethodInfo m = FindMethod(b.GetType(), name, value);
				if (m == null) continue;
				received = true;
				Call(b, m, value);
			}
			return received;
		}

		// the object and all its children, depth first
		internal static bool Broadcast(GameObject go, string name, object value)
		{
			if (!go || !go.activeInHierarchy) return false;
			bool received = Deliver(go, name, value);
			foreach (Transform child in go.transform.children.ToArray())
				received |= Broadcast(child.gameObject, name, value);
			return received;
		}

		internal static void Check(string name, SendMessageOptions options, bool received)
		{
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}
	}
}
