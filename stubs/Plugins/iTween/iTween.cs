// Stand-in for the iTween tween library (iTween): MoveTo moves an object over "time" seconds of game
// time (after "delay"), to "position" or along "path" (points, or the name of an iTweenPath) on a
// Catmull-Rom curve through every point, optionally facing "looktarget" (a Transform or a point)
// or the way ahead ("orienttopath"). While it runs, "onupdate" is sent each frame to
// "onupdatetarget"; at the end "oncomplete" with "oncompleteparams" to "oncompletetarget" (both
// targets default to the moving object). A tween is a script on the moving object; Stop ends them.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	IDictionary mArgs;
	Vector3[] mPoints;
	float mTime = 1f;
	float mDelay;
	float mElapsed;

	public static void MoveTo(GameObject target, IDictionary args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.Setup(args);
	}

	// ends every tween on target, without their completion messages
	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>()) {
			tween.enabled = false;
			Destroy(tween);
		}
	}

	void Setup(IDictionary args)
	{
		mArgs = args;
		if (args.Contains("time")) mTime = System.Convert.ToSingle(args["time"]);
		if (args.Contains("delay")) mDelay = System.Convert.ToSingle(args["delay"]);
		List<Vector3> points = new List<Vector3>();
		points.Add(transform.position);
		object path = args.Contains("path") ? args["path"] : null;
		if (path is string) {
			Vector3[] named = iTweenPath.GetPath((string)path);
			if (named == null || named.Length == 0) Debug.LogWarning("iTween: no path named " + path);
			else points = new List<Vector3>(named);
		} else if (path is Vector3[] && ((Vector3[])path).Length > 0) {
			points = new List<Vector3>((Vector3[])path);
		} else if (args.Contains("position")) {
			points.Add(ToPoint(args["position"]));
		}
		// with nowhere to go the object stays where it is; the ends doubled, so the curve passes
		// through every point
		if (points.Count == 1) points.Add(points[0]);
		points.Insert(0, points[0]);
		points.Add(points[points.Count - 1]);
		mPoints = points.ToArray();
	}

	static Vector3 ToPoint(object o)
	{
		Transform t = o as Transform;
		return t != null ? t.position : (Vector3)o;
	}

	void Update()
	{
		if (mDelay > 0f) {
			mDelay -= Time.deltaTime;
			return;
		}
		mElapsed += Time.deltaTime;
		float f = mTime > 0f ? Mathf.Clamp01(mElapsed / mTime) : 1f;
		Vector3 p = PointAt(f);
		transform.position = p;
		if (mArgs.Contains("looktarget")) {
			transform.LookAt(ToPoint(mArgs["looktarget"]));
		} else if (mArgs.Contains("orienttopath") && (bool)mArgs["orienttopath"]) {
			Vector3 ahead = PointAt(Mathf.Min(1f, f + 0.01f));
			if (ahead != p) transform.LookAt(ahead);
		}
		Send("onupdate", "onupdatetarget", "onupdateparams");
		if (f >= 1f) {
			enabled = false;
			Destroy(this);
			Send("oncomplete", "oncompletetarget", "oncompleteparams");
		}
	}

	void Send(string method, string targetKey, string paramsKey)
	{
		if (!mArgs.Contains(method)) return;
		GameObject receiver = mArgs.Contains(targetKey) ? (GameObject)mArgs[targetKey] : gameObject;
		object param = mArgs.Contains(paramsKey) ? mArgs[paramsKey] : null;
		receiver.SendMessage((string)mArgs[method], param, SendMessageOptions.DontRequireReceiver);
	}

	// the point at curve time f (0..1) of the Catmull-Rom curve over mPoints
	Vector3 PointAt(float f)
	{
		int sections = mPoints.Length - 3;
		int current = Mathf.Min(Mathf.FloorToInt(f * sections), sections - 1);
		float u = f * sections - current;
		Vector3 a = mPoints[current], b = mPoints[current + 1], c = mPoints[current + 2], d = mPoints[current + 3];
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
	}
}
