// Stand-in for the GoKit tween library's Catmull-Rom solver (GoSplineCatmullRomSolver): a smooth
// curve through the nodes; the first and the last node only steer it, so it runs from the second
// node to the last but one. The nodes are a copy of the given list.
using System.Collections.Generic;
using UnityEngine;

public class GoSplineCatmullRomSolver : AbstractGoSplineSolver
{
	public GoSplineCatmullRomSolver(List<Vector3> nodes)
	{
		_nodes = new List<Vector3>(nodes);
	}

	public override Vector3 getPoint(float t)
	{
		if (_nodes.Count < 4) return _nodes.Count == 0 ? Vector3.zero : _nodes[Mathf.Min(_nodes.Count - 1, 1)];
		int sections = _nodes.Count - 3;
		int current = Mathf.Min(Mathf.FloorToInt(Mathf.Clamp01(t) * sections), sections - 1);
		float u = Mathf.Clamp01(t) * sections - current;
		Vector3 a = _nodes[current], b = _nodes[current + 1], c = _nodes[current + 2], d = _nodes[current + 3];
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u)
			+ (2f * a - 5f * b + 4f * c - d) * (u * u)
			+ (-a + c) * u
			+ 2f * b);
	}
}
