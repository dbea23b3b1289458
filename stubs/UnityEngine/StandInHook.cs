// Stand-in for the engine runtime itself: the hook by which the start (a console program) plays the
// engine's part. Not an engine type of the scripts.
//   static void RunFrame()                     one frame of the player loop (PlayerLoop.cs); the destroys
//                                              that fell due happen at its end, a level load after them
//   static void Deliver(Action input)          input (a click, a message, typed text) handled as inside a
//                                              frame: the destroys it causes and the level it loads take
//                                              effect at its end, as at a frame's end
//   static void RegisterScene(string name, System.Action build)
//                                              the builder of a scene: it makes the scene's objects
//   static void LoadScene(string name)         what Application.LoadLevel does: every scene object not
//                                              kept by DontDestroyOnLoad is destroyed, the builder runs,
//                                              Application.loadedLevelName is set; the scene's objects
//                                              wake (Awake, OnEnable) once the builder has made them all
//   static T AddSceneObject<T>(string name, Transform parent = null) where T : Component
//                                              an object of the scene carrying T, filled as a scene file
//                                              would (Populate) before its Awake runs
//   static void Populate(Component c)          each serialized field of c's object's game scripts (public or
//                                              [SerializeField]) that is still null gets: a GameObject,
//                                              Transform or component field a fresh child object named after
//                                              the field carrying the field's type (itself filled, down to
//                                              3 levels); an array or List an empty one; a string "";
//                                              a [Serializable] class a new instance, filled the same way
//   static bool quitRequested                  set by Application.Quit
//   static void RunAsEditor()                  the game runs in the editor: Application.isEditor answers
//                                              true from now on
//   static void Press(string keyOrButton)      a key (KeyCode name, e.g. "Escape", "A", "Mouse0") or a
//                                              virtual button (e.g. "toggleMouselook") is down for the
//                                              next frame and released in the one after
//   static void Hold(string axisName, float value, int frames)
//                                              Input.GetAxis(axisName) gives value for the next frames
//   static void SetMousePosition(Vector3 p)    Input.mousePosition from now on
//   static IEnumerable<GameObject> SceneRoots  the live root objects of the scene, in creation order
//   static void ClearScene()                   destroys every scene object (kept ones too) and drops
//                                              pending destroys and input: a fresh start for tests
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class StandInHook
	{
		const int PopulateDepth = 3;
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

		public static bool quitRequested;

		public static void RunFrame() { PlayerLoop.RunFrame(); }

		public static void Deliver(Action input) { PlayerLoop.Deliver(input); }

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		public static void LoadScene(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build)) {
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject root in new List<GameObject>(SceneRoots))
				if (!root.keepOnLoad) Object.DestroyImmediate(root);
			Application.loadedLevelName = name;
			Time.LevelLoaded();
			PlayerLoop.loading = new List<Component>();
			try {
				build();
			} finally {
				List<Component> made = PlayerLoop.loading;
				PlayerLoop.loading = null;
				foreach (Component c in made)
					if (c && c.gameObject.activeInHierarchy) PlayerLoop.Wake(c);
			}
		}

		public static IEnumerable<GameObject> SceneRoots {
			get {
				foreach (GameObject go in PlayerLoop.objects.ToArray())
					if (go && go.transform.parent == null) yield return go;
			}
		}

		public static void ClearScene()
		{
			foreach (GameObject root in new List<GameObject>(SceneRoots)) Object.DestroyImmediate(root);
			PlayerLoop.pendingDestroys.Clear();
			PlayerLoop.pendingLevel = null;
			Input.Clear();
			quitRequested = false;
		}

		public static T AddSceneObject<T>(string name, Transform parent = null) where T : Component
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			if (parent != null) go.transform.SetParent(parent, false);
			T c = go.AddComponent<T>();
			Fill(go, 1);
			go.SetActive(true);
			return c;
		}

		public static void Populate(Component c) { Fill(c.gameObject, 1); }

		static void Fill(GameObject go, int depth)
		{
			foreach (Component c in go.components.ToArray())
				if (c && !(c is Transform)) FillFields(c, go.transform, depth);
		}

		static void FillFields(object target, Transform owner, int depth)
		{
			foreach (FieldInfo f in Cloner.SerializedFields(target.GetType())) {
				// only the game's own scripts are filled: the stand-ins' fields stay as their code sets them
				string asm = f.DeclaringType.Assembly.GetName().Name;
				if (asm == "UnityEngine" || asm == "Plugins") continue;
				Type t = f.FieldType;
				object v = f.GetValue(target);
				if (v is Object o ? o : v != null) continue;
				if (t == typeof(string)) {
					f.SetValue(target, "");
				} else if (t.IsArray) {
					f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				} else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
					f.SetValue(target, Activator.CreateInstance(t));
				} else if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) {
					if (depth > PopulateDepth || t.IsAbstract) continue;
					GameObject child = new GameObject(f.Name, owner.gameObject.inScene);
					child.SetActive(false);
					child.transform.SetParent(owner, false);
					Component part = t == typeof(GameObject) || t == typeof(Transform) ? null : child.AddComponent(t);
					Fill(child, depth + 1);
					child.SetActive(true);
					f.SetValue(target, t == typeof(GameObject) ? child : part != null ? part : (object)child.transform);
				} else if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t)) {
					if (depth > PopulateDepth) continue;
					object inst = Cloner.New(t);
					FillFields(inst, owner, depth + 1);
					f.SetValue(target, inst);
				}
			}
		}

		public static void RunAsEditor() { Application.isEditor = true; }

		public static void Press(string keyOrButton) { Input.Press(keyOrButton); }
		public static void Hold(string axisName, float value, int frames) { Input.Hold(axisName, value, frames); }
		public static void SetMousePosition(Vector3 p) { Input.mousePosition = p; }
	}
}
