// Stand-in for the engine's player loop: the objects of the scene, the calls the engine makes to
// the scripts and one frame of the loop. The start drives it through StandInHook.
//   Awake      when a component is added to an active object, or when its object first becomes active;
//              the objects of a scene that loads wake once the whole scene is made
//   OnEnable   after Awake, and whenever an enabled script's object becomes active or it is enabled
//   OnDisable  when it is disabled or its object becomes inactive or is destroyed
//   Start      once, before the first Update of an enabled script of an active object
//   each frame: Start, FixedUpdate, WaitForFixedUpdate coroutines, trigger events (Triggers.cs), Update, the other coroutines,
//   the animators, LateUpdate, WaitForEndOfFrame coroutines, then the destroys that fell due, then a pending level load
//   OnDestroy  when an object or component that was awake is destroyed
// Input that the start delivers between frames ends as a frame does: the destroys that fell due, then a pending level load.
// What a script throws is logged, and the loop goes on, as in the engine.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class PlayerLoop
	{
		// an engine component that works once a frame, after Update (Animator)
		internal interface ITicking
		{
			void Tick();
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		internal static bool inFrame;
		// while a scene loads: the components that wake once all its objects are made
		internal static List<Component> loading;
		internal static string pendingLevel;

		// puts the object and its children into the scene
		internal static void Register(GameObject go)
		{
			if (!go.inScene) {
				go.inScene = true;
				objects.Add(go);
			}
			foreach (Transform child in go.transform.children)
				Register(child.gameObject);
		}

		internal static void Send(Component c, string message)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (!b) return;
			MethodInfo m = Messages.FindCallback(b.GetType(), message);
			if (m != null) Messages.Call(b, m, null);
		}

		internal static Component AddComponent(GameObject go, System.Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform)) {
				Debug.LogError("AddComponent: can't add a component of type " + type + " to " + go.name);
				return null;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (System.Type t in rc.types)
					if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
			Component c = (Component)System.Activator.CreateInstance(type, true);
			c.gameObject = go;
			go.components.Add(c);
			if (go.activeInHierarchy) Wake(c);
			return c;
		}

		// Awake once, then OnEnable if enabled; during a scene load once the scene is made
		internal static void Wake(Component c)
		{
			if (loading != null) {
				if (!loading.Contains(c)) loading.Add(c);
				return;
			}
			if (!c.awoken) {
				c.awoken = true;
				Send(c, "Awake");
			}
			if (c is Behaviour b && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Enable(b);
		}

		internal static void Enable(Behaviour b)
		{
			if (b.enableCalled || !b.awoken) return;
			b.enableCalled = true;
			Send(b, "OnEnable");
		}

		internal static void Disable(Behaviour b)
		{
			if (!b.enableCalled) return;
			b.enableCalled = false;
			Send(b, "OnDisable");
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (nowActive) Activate(go); else Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c && go.activeInHierarchy) Wake(c);
			foreach (Transform child in go.transform.children.ToArray())
				if (child && child.gameObject.activeInHierarchy) Activate(child.gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) {
				if (c is Behaviour b) Disable(b);
				if (c is MonoBehaviour m) Coroutines.Stop(m, r => true);
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child && child.gameObject.activeSelf) Deactivate(child.gameObject);
		}

		internal static void DestroyGameObject(GameObject go)
		{
			if (go.activeInHierarchy) Deactivate(go);
			DestroyTree(go);
			Transform p = go.transform.parent;
			if (p != null) p.children.Remove(go.transform);
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray())
				if (child) DestroyTree(child.gameObject);
			foreach (Component c in go.components.ToArray()) {
				if (c.awoken) Send(c, "OnDestroy");
				if (c is MonoBehaviour m) Coroutines.Stop(m, r => true);
				c.destroyed = true;
			}
			go.destroyed = true;
			objects.Remove(go);
		}

		internal static void DestroyComponent(Component c)
		{
			if (c is Transform) {
				Debug.LogError("Can't destroy the Transform of " + c.name + "; destroy its GameObject instead.");
				return;
			}
			if (c is Behaviour b) Disable(b);
			if (c.awoken) Send(c, "OnDestroy");
			if (c is MonoBehaviour m) Coroutines.Stop(m, r => true);
			c.gameObject.components.Remove(c);
			c.destroyed = true;
		}

		// the enabled scripts of active objects, in the order of the objects' creation
		static List<MonoBehaviour> LiveScripts()
		{
			List<MonoBehaviour> live = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components)
					if (c is MonoBehaviour b && b.enabled && !b.destroyed) live.Add(b);
			}
			return live;
		}

		static bool Live(MonoBehaviour b) { return b && b.enabled && b.gameObject.activeInHierarchy; }

		static void Each(List<MonoBehaviour> scripts, string message)
		{
			foreach (MonoBehaviour b in scripts)
				if (b.started && Live(b)) Send(b, message);
		}

		internal static void RunFrame()
		{
			inFrame = true;
			try {
				Time.NextFrame();
				Input.NextFrame();
				List<MonoBehaviour> scripts = LiveScripts();
				foreach (MonoBehaviour b in scripts)
					if (!b.started && Live(b)) {
						b.started = true;
						Send(b, "Start");
					}
				Each(scripts, "FixedUpdate");
				Coroutines.Resume(Coroutine.Wait.FixedUpdate);
				Triggers.Step();
				Each(scripts, "Update");
				Coroutines.Resume(Coroutine.Wait.Frame);
				TickEngineComponents();
				Each(scripts, "LateUpdate");
				Coroutines.Resume(Coroutine.Wait.EndOfFrame);
				DestroyDue();
			} finally {
				inFrame = false;
			}
			LoadPending();
		}

		// input that the start delivers between frames, handled as the engine handles input inside
		// a frame: what it destroys and the level it loads take effect at that frame's end, so no
		// script of the next frame meets them
		internal static void Deliver(System.Action input)
		{
			inFrame = true;
			try {
				input();
				DestroyDue();
			} finally {
				inFrame = false;
			}
			LoadPending();
		}

		static void LoadPending()
		{
			if (pendingLevel != null) {
				string level = pendingLevel;
				pendingLevel = null;
				StandInHook.LoadScene(level);
			}
		}

		static void TickEngineComponents()
		{
			foreach (GameObject go in objects.ToArray()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
					if (c is ITicking t && c && (!(c is Behaviour b) || b.enabled)) t.Tick();
			}
		}

		static void DestroyDue()
		{
			float now = Time.time + 1E-4f;
			List<Object> due = new List<Object>();
			pendingDestroys.RemoveAll(p => {
				if (p.Value > now) return false;
				due.Add(p.Key);
				return true;
			});
			foreach (Object o in due) Object.DestroyImmediate(o);
		}
	}
}
