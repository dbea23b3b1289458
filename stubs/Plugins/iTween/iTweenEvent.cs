// Stand-in for the iTween visual editor's event (iTweenEvent): a tween set up in the scene, kept as
// its argument table Values (the iTween arguments: "path", "time", "oncomplete", ...), that Play
// starts on its object and Stop ends. The scenes' events are moves (iTween.MoveTo).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTweenEvent : MonoBehaviour
{
	public Dictionary<string, object> Values = new Dictionary<string, object>();

	public void Play()
	{
		iTween.Stop(gameObject);
		iTween.MoveTo(gameObject, new Hashtable(Values));
	}

	public void Stop()
	{
		iTween.Stop(gameObject);
	}
}
