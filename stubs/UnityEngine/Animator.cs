// Stand-in for the engine's Animator (with AnimatorStateInfo, RuntimeAnimatorController,
// AvatarTarget, HumanBodyBones, MatchTargetWeightMask). Nothing moves; the animator runs its
// controller's state graph in game time, once a frame after Update:
//   each state has a length (or loops); a transition leaves a state when its parameter condition
//   holds, or ("end") when the state has run its length; a transition takes TransitionSeconds,
//   during which GetNextAnimatorStateInfo tells the state it goes to;
//   a curve sets a float parameter to 1 while its state's normalized time is in its range, else 0;
//   parameters (SetBool/SetFloat/SetInteger) are kept; MatchTarget moves the animator's object to
//   the target by the target time of the current state; with applyRootMotion a state's motion
//   moves the animator's object forward.
// Without a controller there is no state: the state info is empty.
//
// Controller file (Resources/<path>.controller; Resources.Load(path, typeof(RuntimeAnimatorController))),
// one entry a line, '#' starts a comment, the first state is the one it starts in:
//   state Base Layer.Idle = loop            a state (full name: layer.state) that runs until left
//   state Attack.attack1 = 1.2              a state that runs 1.2 s
//   Base Layer.Idle -> Attack.attack1 : Attack = 1        when parameter Attack is 1
//   any -> GetHit.hit : GetHit = 1                          from any other state
//   Attack.attack1 -> Base Layer.Idle : end                 when the state has run its length
//   Attack.attack1 -> Base Layer.Idle : end & Attack = 0    conditions joined by '&'
//   curve Attack.attack1 AttackHit = 0.5 .. 0.7
//   move Base Layer.Idle = Speed * 2.5      in that state the object walks forward parameter Speed
//                                            times 2.5 metres a second
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public enum AvatarTarget
	{
		Root = 0
	}

	public enum HumanBodyBones
	{
		RightHand = 18
	}

	public struct MatchTargetWeightMask
	{
		public Vector3 positionXYZWeight;
		public float rotationWeight;

		public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight)
		{
			this.positionXYZWeight = positionXYZWeight;
			this.rotationWeight = rotationWeight;
		}
	}

	public struct AnimatorStateInfo
	{
		internal string fullName;
		internal float normalized;

		public int nameHash { get { return fullName != null ? Animator.StringToHash(fullName) : 0; } }
		public float normalizedTime { get { return normalized; } }

		// the full name "Layer.State" or the state's own name
		public bool IsName(string name)
		{
			if (fullName == null) return false;
			return fullName == name || fullName.EndsWith("." + name, StringComparison.Ordinal);
		}
	}

	// the state graph an animator runs (see Animator above for its file form)
	public class RuntimeAnimatorController : Object
	{
		internal class State
		{
			internal string name;
			internal float length;   // <= 0: loops
		}

		internal class Transition
		{
			internal string from;    // null: any state
			internal string to;
			internal bool atEnd;
			internal readonly List<KeyValuePair<string, string>> conditions = new List<KeyValuePair<string, string>>();
		}

		internal class Curve
		{
			internal string state;
			internal string parameter;
			internal float start;
			internal float end;
		}

		internal readonly List<State> states = new List<State>();
		internal readonly List<Transition> transitions = new List<Transition>();
		internal readonly List<Curve> curves = new List<Curve>();
		internal readonly List<Curve> moves = new List<Curve>();   // start: metres a second

		internal State Find(string name) { return states.Find(s => s.name == name); }

		internal static RuntimeAnimatorController Parse(string name, string text)
		{
			RuntimeAnimatorController c = new RuntimeAnimatorController();
			c.name = name;
			foreach (string raw in text.Split('\n')) {
				string line = raw.Split('#')[0].Trim();
				if (line.Length == 0) continue;
				if (line.StartsWith("state ", StringComparison.Ordinal)) {
					string[] p = line.Substring(6).Split('=');
					string len = p.Length > 1 ? p[1].Trim() : "loop";
					c.states.Add(new State { name = p[0].Trim(), length = len == "loop" ? 0f : Num(len) });
				} else if (line.StartsWith("curve ", StringComparison.Ordinal)) {
					string[] p = line.Substring(6).Split('=');
					string head = p[0].Trim();
					int split = head.LastIndexOf(' ');
					string[] range = p[1].Split(new[] { ".." }, StringSplitOptions.None);
					c.curves.Add(new Curve { state = head.Substring(0, split).Trim(), parameter = head.Substring(split + 1), start = Num(range[0]), end = Num(range[1]) });
				} else if (line.StartsWith("move ", StringComparison.Ordinal)) {
					string[] p = line.Substring(5).Split('=');
					string[] f = p[1].Split('*');
					c.moves.Add(new Curve { state = p[0].Trim(), parameter = f[0].Trim(), start = Num(f[1]) });
				} else if (line.Contains("->")) {
					string[] ends = line.Split(new[] { "->" }, StringSplitOptions.None);
					string[] rest = ends[1].Split(':');
					Transition t = new Transition { from = ends[0].Trim() == "any" ? null : ends[0].Trim(), to = rest[0].Trim() };
					if (rest.Length > 1)
						foreach (string cond in rest[1].Split('&')) {
							string[] kv = cond.Split('=');
							if (kv[0].Trim() == "end") t.atEnd = true;
							else if (kv.Length > 1) t.conditions.Add(new KeyValuePair<string, string>(kv[0].Trim(), kv[1].Trim()));
						}
					c.transitions.Add(t);
				} else {
					Debug.LogWarning("Animator controller " + name + ": line not understood: " + line);
				}
			}
			foreach (Transition t in c.transitions.ToArray())
				if (c.Find(t.to) == null || (t.from != null && c.Find(t.from) == null)) {
					Debug.LogWarning("Animator controller " + name + ": no state " + (c.Find(t.to) == null ? t.to : t.from));
					c.transitions.Remove(t);
				}
			return c;
		}

		static float Num(string s) { return float.Parse(s.Trim(), CultureInfo.InvariantCulture); }
	}

	public class Animator : Behaviour, PlayerLoop.ITicking
	{
		internal const float TransitionSeconds = 0.1f;

		public bool applyRootMotion = true;
		public RuntimeAnimatorController runtimeAnimatorController;

		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		[NonSerialized] RuntimeAnimatorController.State current, next;
		[NonSerialized] float enteredAt, transitionAt;
		[NonSerialized] RuntimeAnimatorController running;

		[NonSerialized] bool matching;
		Vector3 matchPosition;
		Quaternion matchRotation;
		MatchTargetWeightMask matchMask;
		float matchStart, matchEnd;
		Vector3 matchFromPosition;
		Quaternion matchFromRotation;

		// the same number for the same name
		public static int StringToHash(string name)
		{
			unchecked {
				int h = (int)2166136261;
				foreach (char ch in name) h = (h ^ ch) * 16777619;
				return h;
			}
		}

		public void SetFloat(string name, float value) { parameters[name] = value; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public void SetBool(string name, bool value) { parameters[name] = value ? 1f : 0f; }
		public float GetFloat(string name) { float v; return parameters.TryGetValue(name, out v) ? v : 0f; }
		public int GetInteger(string name) { return Mathf.RoundToInt(GetFloat(name)); }

		float Normalized(RuntimeAnimatorController.State s, float since)
		{
			return s.length > 0f ? (Time.time - since) / s.length : (Time.time - since);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Begin();
			return current == null ? new AnimatorStateInfo() : new AnimatorStateInfo { fullName = current.name, normalized = Normalized(current, enteredAt) };
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			Begin();
			return next == null ? new AnimatorStateInfo() : new AnimatorStateInfo { fullName = next.name, normalized = Normalized(next, transitionAt) };
		}

		// a bone of the avatar: the child object of that name, made when the model has none
		public Transform GetBoneTransform(HumanBodyBones humanBoneId)
		{
			string bone = humanBoneId.ToString();
			foreach (Transform t in GetComponentsInChildren<Transform>(true))
				if (t.name == bone) return t;
			GameObject go = new GameObject(bone, gameObject.inScene);
			go.transform.SetParent(transform, false);
			return go.transform;
		}

		public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime)
		{
			matching = true;
			this.matchPosition = matchPosition;
			this.matchRotation = matchRotation;
			matchMask = weightMask;
			matchStart = startNormalizedTime;
			matchEnd = targetNormalizedTime;
			matchFromPosition = transform.position;
			matchFromRotation = transform.rotation;
		}

		// enters the first state once a controller is there
		void Begin()
		{
			if (running == runtimeAnimatorController) return;
			running = runtimeAnimatorController;
			current = running != null && running.states.Count > 0 ? running.states[0] : null;
			next = null;
			enteredAt = Time.time;
		}

		bool Holds(RuntimeAnimatorController.Transition t)
		{
			if (t.atEnd && (current.length <= 0f || Normalized(current, enteredAt) < 1f - 1E-4f)) return false;
			foreach (KeyValuePair<string, string> c in t.conditions) {
				float v = GetFloat(c.Key);
				string want = c.Value.ToLowerInvariant();
				float w = want == "true" ? 1f : want == "false" ? 0f : float.Parse(want, CultureInfo.InvariantCulture);
				if (Mathf.Abs(v - w) > 1E-4f) return false;
			}
			return true;
		}

		void PlayerLoop.ITicking.Tick()
		{
			Begin();
			if (current == null) return;
			if (next == null) {
				foreach (RuntimeAnimatorController.Transition t in running.transitions) {
					if ((t.from != null && t.from != current.name) || (t.from == null && t.to == current.name) || !Holds(t)) continue;
					next = running.Find(t.to);
					transitionAt = Time.time;
					break;
				}
			} else if (Time.time - transitionAt >= TransitionSeconds - 1E-4f) {
				current = next;
				enteredAt = transitionAt;
				next = null;
				matching = false;
			}
			foreach (RuntimeAnimatorController.Curve c in running.curves)
				if (c.state != current.name) parameters[c.parameter] = 0f;
			float n = Normalized(current, enteredAt);
			foreach (RuntimeAnimatorController.Curve c in running.curves)
				if (c.state == current.name && n >= c.start && n <= c.end) parameters[c.parameter] = 1f;
			if (matching) Match();
			foreach (RuntimeAnimatorController.Curve m in running.moves)
				if (applyRootMotion && m.state == current.name)
					transform.position += transform.forward * GetFloat(m.parameter) * m.start * Time.deltaTime;
		}

		void Match()
		{
			float n = Normalized(current, enteredAt);
			float t = matchEnd > matchStart ? Mathf.Clamp01((n - matchStart) / (matchEnd - matchStart)) : 1f;
			Vector3 w = matchMask.positionXYZWeight;
			Vector3 p = matchFromPosition + Vector3.Scale(matchPosition - matchFromPosition, w) * t;
			transform.position = p;
			transform.rotation = Quaternion.Slerp(matchFromRotation, matchRotation, t * matchMask.rotationWeight);
			if (t >= 1f) matching = false;
		}
	}
}
