// Stand-in for the GoKit tween library's spline solver base (AbstractGoSplineSolver): a curve
// through _nodes that subclasses define by the point at a curve time from 0 to 1. buildPath
// measures the curve: _pathLength is its length and _segmentTimeForDistance maps the share of
// the length travelled (0..1) to the curve time there, so getPointOnPath moves evenly along it.
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractGoSplineSolver
{
	const int Subdivisions = 200;

	protected List<Vector3> _nodes;
	protected float _pathLength;
	protected Dictionary<float, float> _segmentTimeForDistance = new Dictionary<float, float>();

	// the point at curve time t (0..1)
	public abstract Vector3 getPoint(float t);

	public virtual void buildPath()
	{
		_segmentTimeForDistance.Clear();
		_pathLength = 0f;
		float[] lengths = new float[Subdivisions + 1];
		Vector3 last = getPoint(0f);
		for (int i = 1; i <= Subdivisions; i++) {
			Vector3 p = getPoint((float)i / Subdivisions);
			_pathLength += Vector3.Distance(last, p);
			lengths[i] = _pathLength;
			last = p;
		}
		for (int i = 0; i <= Subdivisions; i++) {
			float share = _pathLength > 0f ? lengths[i] / _pathLength : (float)i / Subdivisions;
			_segmentTimeForDistance[share] = (float)i / Subdivisions;
		}
	}

	// the point at share t (0..1) of the path's length
	public Vector3 getPointOnPath(float t)
	{
		t = Mathf.Clamp01(t);
		float prevShare = 0f, prevTime = 0f;
		foreach (KeyValuePair<float, float> kv in _segmentTimeForDistance) {
			if (kv.Key >= t) {
				float span = kv.Key - prevShare;
				float time = span > 0f ? Mathf.Lerp(prevTime, kv.Value, (t - prevShare) / span) : kv.Value;
				return getPoint(time);
			}
			prevShare = kv.Key;
			prevTime = kv.Value;
		}
		return getPoint(1f);
	}
}
