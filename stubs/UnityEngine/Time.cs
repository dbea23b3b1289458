// Stand-in for the engine's Time class. Each frame of the player loop advances game time by
// 1/30 s times timeScale and the real-time clock by 1/30 s, so runs are repeatable.
namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameSeconds = 1f / 30f;
		static double _time, _realtime, _levelLoaded;
		static float _timeScale = 1f;

		public static float time { get { return (float)_time; } }
		public static float deltaTime { get { return FrameSeconds * _timeScale; } }
		public static float timeScale { get { return _timeScale; } set { _timeScale = value < 0f ? 0f : value; } }
		public static float realtimeSinceStartup { get { return (float)_realtime; } }
		public static float timeSinceLevelLoad { get { return (float)(_time - _levelLoaded); } }
		public static int frameCount { get; private set; }

		internal static void NextFrame()
		{
			frameCount++;
			_time += (double)FrameSeconds * _timeScale;
			_realtime += FrameSeconds;
		}

		internal static void LevelLoaded() { _levelLoaded = _time; }
	}
}
