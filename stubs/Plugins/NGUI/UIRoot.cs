// Stand-in for the NGUI UI toolkit's root (UIRoot): the top of a UI hierarchy. Every enabled root is
// known, so a message can be broadcast to all UI at once.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	static readonly List<UIRoot> mRoots = new List<UIRoot>();

	void OnEnable()
	{
		mRoots.Add(this);
	}

	void OnDisable()
	{
		mRoots.Remove(this);
	}

	// sends the message with param to every object of every enabled UI hierarchy
	public static void Broadcast(string funcName, object param)
	{
		foreach (UIRoot r in mRoots.ToArray())
			if (r) r.gameObject.BroadcastMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
	}
}
