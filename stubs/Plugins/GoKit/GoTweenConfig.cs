// Stand-in for the GoKit tween library's tween settings (GoTweenConfig, GoLookAtType, GoLoopType):
// which property a tween moves, how often it runs and what it calls when complete. The setters
// return the config, so they chain.
using System;
using UnityEngine;

public enum GoLookAtType { None, NextPathNode }

public enum GoLoopType { RestartFromBeginning }

public class GoTweenConfig
{
	internal GoSpline path;
	internal bool pathIsRelative;
	internal GoLookAtType lookAt = GoLookAtType.None;
	internal bool hasColor;
	internal UnityEngine.Color color;
	internal int iterations = 1;
	internal GoLoopType loopType = GoLoopType.RestartFromBeginning;
	internal Action<GoTween> onCompleteHandler;

	// moves the target's position along the spline (relative: offset from where it starts),
	// facing the way ahead with NextPathNode
	public GoTweenConfig positionPath(GoSpline spline, bool isRelative, GoLookAtType lookAtType)
	{
		path = spline;
		pathIsRelative = isRelative;
		lookAt = lookAtType;
		return this;
	}

	// changes the target material's colour to endValue
	public GoTweenConfig materialColor(UnityEngine.Color endValue)
	{
		hasColor = true;
		color = endValue;
		return this;
	}

	// runs the tween that many times (-1: without end), each run from the beginning again
	public GoTweenConfig setIterations(int count, GoLoopType type)
	{
		iterations = count;
		loopType = type;
		return this;
	}

	public GoTweenConfig onComplete(Action<GoTween> handler)
	{
		onCompleteHandler = handler;
		return this;
	}
}
