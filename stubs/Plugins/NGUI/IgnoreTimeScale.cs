// Stand-in for the NGUI UI toolkit's real-time base (IgnoreTimeScale): scripts derived from it
// measure the time between their own calls in real time, so they run on while the game's time is
// slowed or stopped.
using UnityEngine;

public class IgnoreTimeScale : MonoBehaviour
{
	float mTimeStart;
	float mTimeDelta;
	bool mTimeStarted;

	// the real seconds between the last two UpdateRealTimeDelta calls
	public float realTimeDelta { get { return mTimeDelta; } }

	// measures the real time since the previous call (0 on the first) and gives it
	protected float UpdateRealTimeDelta()
	{
		float now = Time.realtimeSinceStartup;
		mTimeDelta = mTimeStarted ? Mathf.Max(0f, now - mTimeStart) : 0f;
		mTimeStarted = true;
		mTimeStart = now;
		return mTimeDelta;
	}
}
