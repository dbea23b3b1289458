// Stand-in for the GoKit tween library's entry point (Go, and its extension GoKitTweenExtensions):
// Go.to starts a tween; a runner script on a hidden object (made on first use, kept across scene
// loads) advances every running tween each frame by Time.deltaTime.
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
	static Go mInstance;
	readonly List<GoTween> mTweens = new List<GoTween>();

	static Go instance {
		get {
			if (mInstance == null) {
				GameObject go = new GameObject("GoKit tween runner");
				DontDestroyOnLoad(go);
				mInstance = go.AddComponent<Go>();
			}
			return mInstance;
		}
	}

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		GoTween tween = new GoTween(target, duration, config);
		instance.mTweens.Add(tween);
		return tween;
	}

	void Update()
	{
		foreach (GoTween tween in mTweens.ToArray())
			if (!tween.update(Time.deltaTime)) mTweens.Remove(tween);
	}
}

public static class GoKitTweenExtensions
{
	// changes the material's colour to endValue over duration seconds
	public static GoTween colorTo(this Material self, float duration, Color endValue)
	{
		return Go.to(self, duration, new GoTweenConfig().materialColor(endValue));
	}
}
