// Stand-in for the engine's Application class: the start sets dataPath; isEditor answers false, as
// a built player does, unless the start plays in the editor's place (StandInHook.RunAsEditor);
// LoadLevel loads a scene through StandInHook (at the end of the frame when called during one); Quit
// sets the flag the start reads (StandInHook.quitRequested).
namespace UnityEngine
{
	public static class Application
	{
		public static string dataPath = System.IO.Directory.GetCurrentDirectory();
		public static bool isEditor { get; internal set; }
		public static bool isPlaying { get { return true; } }
		public static string loadedLevelName { get; internal set; } = "";

		public static void LoadLevel(string name)
		{
			if (PlayerLoop.inFrame) PlayerLoop.pendingLevel = name;
			else StandInHook.LoadScene(name);
		}

		public static void Quit() { StandInHook.quitRequested = true; }
	}
}
