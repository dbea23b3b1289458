// Stand-in for the engine's sound: AudioClip and AudioSource. Sound is blank: a
// source "plays" silently for its clip's length in game time (pitch speeds it up), or until
// stopped; a looping one plays until stopped.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// placeholder clips (Resources.Load, WWW) last this long
		internal const float PlaceholderLength = 2f;

		float _length = PlaceholderLength;

		public float length { get { return _length; } }

		internal static AudioClip Placeholder(string name, float length)
		{
			AudioClip c = new AudioClip();
			c.name = name;
			c._length = length;
			return c;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		[System.NonSerialized] bool playing;
		[System.NonSerialized] float startedAt;

		public bool isPlaying {
			get {
				if (!playing || clip == null) return false;
				if (loop) return true;
				float p = pitch != 0f ? Mathf.Abs(pitch) : 1f;
				return (Time.time - startedAt) * p < clip.length - 1E-4f;
			}
		}

		public void Play()
		{
			playing = true;
			startedAt = Time.time;
		}

		public void Stop() { playing = false; }
	}
}
