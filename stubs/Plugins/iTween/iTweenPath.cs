// Stand-in for the iTween visual editor's path (iTweenPath): a named list of points placed in the
// scene. Enabled paths are known by name, so tweens can follow a path given by its name.
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
	static readonly Dictionary<string, iTweenPath> mPaths = new Dictionary<string, iTweenPath>();

	public string pathName = "";
	public List<Vector3> nodes = new List<Vector3>();

	public int nodeCount { get { return nodes.Count; } }

	void OnEnable()
	{
		mPaths[pathName] = this;
	}

	void OnDisable()
	{
		iTweenPath p;
		if (mPaths.TryGetValue(pathName, out p) && p == this) mPaths.Remove(pathName);
	}

	// the points of the enabled path of that name, or null
	public static Vector3[] GetPath(string requestedName)
	{
		iTweenPath p;
		if (requestedName != null && mPaths.TryGetValue(requestedName, out p) && p) return p.nodes.ToArray();
		return null;
	}
}
