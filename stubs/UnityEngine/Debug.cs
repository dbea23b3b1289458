// Stand-in for the engine's Debug class: the log goes to standard output. What the engine draws or
// pauses only in its editor (DrawRay, Break) does nothing in a player, and so nothing here.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }

		public static void DrawRay(Vector3 start, Vector3 dir) { DrawRay(start, dir, Color.white, 0f); }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { DrawRay(start, dir, color, 0f); }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { /* editor only */ }
		public static void Break() { /* pauses the editor only */ }
	}
}
