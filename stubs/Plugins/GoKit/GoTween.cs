// Stand-in for the GoKit tween library's tween (GoTween): moves the properties its config names on
// its target (a Transform or a Material) over duration seconds of game time, for its iterations,
// then is complete and calls the config's completion handler. Go's runner drives it.
using UnityEngine;

public class GoTween
{
	public readonly object target;
	public readonly float duration;
	readonly GoTweenConfig mConfig;
	float mElapsed;
	int mCompletedIterations;
	Vector3 mStartPosition;
	Color mStartColor;

	public bool isComplete { get; private set; }

	internal GoTween(object target, float duration, GoTweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		mConfig = config;
		Transform t = target as Transform;
		if (t != null) mStartPosition = t.position;
		Material m = target as Material;
		if (m != null) mStartColor = m.color;
	}

	// advances by dt seconds; false once complete
	internal bool update(float dt)
	{
		if (isComplete) return false;
		UnityEngine.Object o = target as UnityEngine.Object;
		if (o == null) {
			isComplete = true;
			return false;
		}
		mElapsed += dt;
		while (mElapsed >= duration) {
			mCompletedIterations++;
			if (mConfig.iterations >= 0 && mCompletedIterations >= mConfig.iterations) {
				apply(1f);
				isComplete = true;
				if (mConfig.onCompleteHandler != null) mConfig.onCompleteHandler(this);
				return false;
			}
			mElapsed = duration > 0f ? mElapsed - duration : 0f;
		}
		float f = duration > 0f ? mElapsed / duration : 1f;
		apply(f);
		return true;
	}

	void apply(float f)
	{
		Transform t = target as Transform;
		if (t != null && mConfig.path != null && mConfig.path.hasPath) {
			Vector3 p = mConfig.path.getPointOnPath(f);
			if (mConfig.pathIsRelative) p += mStartPosition;
			t.position = p;
			if (mConfig.lookAt == GoLookAtType.NextPathNode) {
				Vector3 ahead = mConfig.path.getPointOnPath(Mathf.Min(1f, f + 0.01f));
				if (mConfig.pathIsRelative) ahead += mStartPosition;
				if (ahead != p) t.LookAt(ahead);
			}
		}
		Material m = target as Material;
		if (m != null && mConfig.hasColor) m.color = Color.Lerp(mStartColor, mConfig.color, f);
	}
}
