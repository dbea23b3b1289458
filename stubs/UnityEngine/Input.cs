// Stand-in for the engine's Input class: the keys, virtual buttons, axes and mouse that the start
// sets through StandInHook. A pressed key or button is down (and held) for one frame and up in
// the frame after; an axis holds its value for the frames asked. Key names are the KeyCode names;
// mouse button n is the key "Mouse" + n.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly StringComparer Names = StringComparer.OrdinalIgnoreCase;
		static HashSet<string> next = new HashSet<string>(Names);
		static HashSet<string> down = new HashSet<string>(Names);
		static HashSet<string> up = new HashSet<string>(Names);
		static readonly Dictionary<string, KeyValuePair<float, int>> held = new Dictionary<string, KeyValuePair<float, int>>(Names);
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>(Names);

		public static Vector3 mousePosition { get; internal set; }

		internal static void Press(string name) { next.Add(name); }
		internal static void Hold(string axis, float value, int frames) { held[axis] = new KeyValuePair<float, int>(value, frames); }

		internal static void Clear()
		{
			next.Clear();
			down.Clear();
			up.Clear();
			held.Clear();
			axes.Clear();
		}

		// the loop calls this as a frame begins
		internal static void NextFrame()
		{
			up = down;
			down = next;
			next = new HashSet<string>(Names);
			axes.Clear();
			foreach (string axis in new List<string>(held.Keys)) {
				KeyValuePair<float, int> h = held[axis];
				if (h.Value <= 0) {
					held.Remove(axis);
					continue;
				}
				axes[axis] = h.Key;
				held[axis] = new KeyValuePair<float, int>(h.Key, h.Value - 1);
			}
		}

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key.ToString()); }

		public static bool GetButton(string buttonName) { return down.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return down.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return up.Contains(buttonName); }

		public static float GetAxis(string axisName)
		{
			float v;
			return axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static bool GetMouseButtonDown(int button) { return down.Contains("Mouse" + button); }
	}
}
