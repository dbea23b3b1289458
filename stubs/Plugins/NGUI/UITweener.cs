// Stand-in for the NGUI UI toolkit's tween base (UITweener): moves a value from its start to its end
// over duration seconds of game time (Update with Time.deltaTime), eased by method. At the end it
// switches itself off, calls onFinished and sends callWhenFinished with itself to eventReceiver.
// Begin (in each tween) starts afresh: from the current value, with no callbacks yet.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut }

	public delegate void OnFinished(UITweener tween);

	public Method method = Method.Linear;
	public float duration = 1f;
	public GameObject eventReceiver;
	public string callWhenFinished = "";
	public OnFinished onFinished;

	float mFactor;
	bool mForward = true;

	// how far the tween is, 0 at the start and 1 at the end
	public float tweenFactor { get { return mFactor; } }

	void Update()
	{
		float step = duration > 0f ? Time.deltaTime / duration : 1f;
		mFactor = Mathf.Clamp01(mFactor + (mForward ? step : -step));
		Sample(mFactor);
		if (mForward ? mFactor >= 1f : mFactor <= 0f) {
			enabled = false;
			OnFinished finished = onFinished;
			if (finished != null) finished(this);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
		}
	}

	// runs toward the end (forward) or back toward the start
	public void Play(bool forward)
	{
		mForward = forward;
		enabled = true;
	}

	// back to where the current direction starts
	public void Reset()
	{
		mFactor = mForward ? 0f : 1f;
		Sample(mFactor);
	}

	void Sample(float factor)
	{
		float f = factor;
		if (method == Method.EaseIn) f = factor * factor;
		else if (method == Method.EaseOut) f = 1f - (1f - factor) * (1f - factor);
		OnUpdate(f);
	}

	// applies the value at eased factor f (0: start, 1: end)
	protected abstract void OnUpdate(float f);

	// the tween of type T on go, added if missing, set to run over duration from its start
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.duration = duration;
		comp.method = Method.Linear;
		comp.onFinished = null;
		comp.eventReceiver = null;
		comp.callWhenFinished = "";
		comp.mFactor = 0f;
		comp.mForward = true;
		comp.enabled = true;
		return comp;
	}
}
