// Stand-in for the GoKit tween library's spline (GoSpline): a path through nodes stored as a text
// resource of that name (Resources.Load, one node "x, y, z" a line, invariant culture). The ends
// are doubled, so the Catmull-Rom curve passes through every node. A path with fewer than two
// nodes has no curve.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class GoSpline
{
	readonly List<Vector3> mNodes = new List<Vector3>();
	GoSplineCatmullRomSolver mSolver;

	public GoSpline(string pathName)
	{
		TextAsset asset = Resources.Load<TextAsset>(pathName);
		if (asset != null) {
			foreach (string line in asset.text.Split('\n')) {
				string[] parts = line.Split(new char[] { ',', ' ', '\t', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length < 3) continue;
				mNodes.Add(new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture),
					float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture)));
			}
		}
		if (mNodes.Count < 2) {
			Debug.LogWarning("GoSpline: path " + pathName + " has fewer than two nodes");
			return;
		}
		List<Vector3> padded = new List<Vector3>(mNodes);
		padded.Insert(0, mNodes[0]);
		padded.Add(mNodes[mNodes.Count - 1]);
		mSolver = new GoSplineCatmullRomSolver(padded);
		mSolver.buildPath();
	}

	public bool hasPath { get { return mSolver != null; } }

	// the point at share t (0..1) of the path's length
	public Vector3 getPointOnPath(float t)
	{
		return mSolver != null ? mSolver.getPointOnPath(t) : (mNodes.Count > 0 ? mNodes[0] : Vector3.zero);
	}
}
