/*
 * Builds a Catmull-Rom path from a node list, reports its total length and can log its segment
 * table as tab-separated pairs.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapPathSpline : GoSplineCatmullRomSolver 
{
  public MapPathSpline(List<Vector3> nodes) : base(nodes)
  { 
    // Repeats the first and last node as extra end control points, unless the first two nodes
    // already match, and only then builds the path.
    if (_nodes[0] != _nodes[1])
    {
      _nodes.Insert(0, _nodes[0]);
      _nodes.Add(_nodes[_nodes.Count - 1]);
    }
    buildPath();
  }

  public float length
  {
    get { return _pathLength; }
  }

  public void debugPrintSegment()
  {
    string outp = string.Empty;
    foreach (float f in _segmentTimeForDistance.Keys) {
      outp += string.Format("{0}\t{1}\n", f, _segmentTimeForDistance[f]);
    }
    Debug.Log(outp); 
  }
}
