// Stand-in for the engine's QualitySettings, RenderSettings and Cursor (with CursorMode):
// nothing is rendered, so they are plain state the scripts set and read back.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static readonly string[] levelNames = { "Lowest", "Low", "Medium", "High", "Higher", "Highest" };
		static readonly float[] shadowDistances = { 0f, 20f, 40f, 70f, 100f, 150f };
		static int level = levelNames.Length - 1;

		public static string[] names { get { return (string[])levelNames.Clone(); } }

		// the distance up to which shadows are cast; each level sets its own
		public static float shadowDistance = shadowDistances[levelNames.Length - 1];

		public static int GetQualityLevel() { return level; }

		public static void SetQualityLevel(int index)
		{
			level = Mathf.Clamp(index, 0, levelNames.Length - 1);
			shadowDistance = shadowDistances[level];
		}
	}

	public static class RenderSettings
	{
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static bool fog;
	}

	public enum CursorMode
	{
		Auto = 0,
		ForceSoftware = 1
	}

	public static class Cursor
	{
		// the cursor image in use (null: the system's) and its hot spot
		internal static Texture2D texture;
		internal static Vector2 hotspot;

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			Cursor.texture = texture;
			Cursor.hotspot = hotspot;
		}
	}
}
