// Stand-in for the engine's Application class: the start sets dataPath.
namespace UnityEngine
{
	public static class Application
	{
		public static string dataPath = System.IO.Directory.GetCurrentDirectory();
		public static bool isEditor { get { return false; } }
	}
}
