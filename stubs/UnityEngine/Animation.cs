// Stand-in for the engine's legacy animation: Animation, AnimationState, AnimationClip. Nothing
// moves: a played state runs over its clip's length in game time at its speed (backwards when
// negative) and then stops, so code that waits for it goes on. Placeholder clips last 1 s.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		internal const float PlaceholderLength = 1f;

		public float length = PlaceholderLength;
	}

	public class AnimationState
	{
		readonly string _name;
		float _time;
		float _speed = 1f;
		internal bool playing;
		float playedAt;     // game time at which _time was taken

		internal AnimationState(string name, float length)
		{
			_name = name;
			this.length = length;
		}

		public string name { get { return _name; } }
		public float length { get; internal set; }

		public float speed {
			get { return _speed; }
			set { float t = time; _speed = value; time = t; }
		}

		// the time within the clip; while playing it moves with game time until an end is reached
		public float time {
			get {
				if (!playing) return _time;
				float t = _time + (Time.time - playedAt) * _speed;
				return Mathf.Clamp(t, 0f, length);
			}
			set {
				_time = value;
				playedAt = Time.time;
			}
		}

		public float normalizedTime { get { return length > 0f ? time / length : 1f; } }

		internal bool isPlaying {
			get {
				if (!playing) return false;
				float t = _time + (Time.time - playedAt) * _speed;
				return _speed >= 0f ? t < length : t > 0f;
			}
		}

		internal void Play()
		{
			time = time;
			playing = true;
		}
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		// the state of the clip of that name (clips are placeholders of the same length)
		public AnimationState this[string name] {
			get {
				AnimationState s;
				if (!states.TryGetValue(name, out s)) {
					s = new AnimationState(name, AnimationClip.PlaceholderLength);
					states[name] = s;
				}
				return s;
			}
		}

		public bool isPlaying {
			get {
				foreach (AnimationState s in states.Values)
					if (s.isPlaying) return true;
				return false;
			}
		}

		// stops the others and plays this one from its current time
		public bool Play(string animation)
		{
			AnimationState target = this[animation];
			foreach (AnimationState s in states.Values)
				if (s != target) s.playing = false;
			target.Play();
			return true;
		}
	}
}
