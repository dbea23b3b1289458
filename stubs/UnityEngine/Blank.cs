// Stand-in for the engine's drawing-only types, which keep their state and draw nothing:
// Font, GUIText, GUITexture, TextMesh, Terrain, and the editor and immediate-mode drawing of
// Gizmos and GUILayout (a player shows no gizmos; nothing is rendered here).
namespace UnityEngine
{
	public class Font : Object
	{
	}

	public class GUIText : Behaviour
	{
		public string text = "";
	}

	public class GUITexture : Behaviour
	{
		public Texture texture;
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class Terrain : Behaviour
	{
	}

	public static class Gizmos
	{
		public static Color color = Color.white;

		public static void DrawCube(Vector3 center, Vector3 size) { /* editor only */ }
		public static void DrawSphere(Vector3 center, float radius) { /* editor only */ }
		public static void DrawIcon(Vector3 center, string name) { /* editor only */ }
	}

	public static class GUILayout
	{
		public static void Label(string text) { /* immediate-mode drawing: nothing is rendered */ }
	}
}
