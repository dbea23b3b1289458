// Stand-in for the NGUI UI toolkit's helpers (NGUITools): adding a cloned prefab under a parent,
// switching a hierarchy on or off, layers, pixel snapping, and UI sounds (which play
// silently, as all sound does here).
using UnityEngine;

public static class NGUITools
{
	static AudioSource mSound;

	// a clone of prefab as a child of parent, at the parent's origin with no rotation and unit
	// scale, on the parent's layer; the clone keeps the prefab's own active flag
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		if (parent != null) {
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// switches go off, its children keeping their own flags (they are hidden with it); on again:
	// go, and its children too only when all of them are off, so a child switched off alone stays off
	public static void SetActive(GameObject go, bool state)
	{
		if (state) {
			bool allOff = true;
			foreach (Transform child in go.transform) allOff &= !child.gameObject.activeSelf;
			if (allOff)
				foreach (Transform child in go.transform) SetActive(child.gameObject, true);
			go.SetActive(true);
		} else {
			go.SetActive(false);
		}
	}

	// puts go and everything beneath it on that layer
	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform) SetLayer(child.gameObject, layer);
	}

	// snaps the widgets under t (t included) onto whole pixels, and the other objects' positions
	public static void MakePixelPerfect(Transform t)
	{
		UIWidget w = t.GetComponent<UIWidget>();
		if (w != null) {
			w.MakePixelPerfect();
		} else {
			Vector3 pos = t.localPosition;
			pos.x = Mathf.Round(pos.x);
			pos.y = Mathf.Round(pos.y);
			t.localPosition = pos;
		}
		foreach (Transform child in t) MakePixelPerfect(child);
	}

	// plays a UI sound on one kept sound source and gives that source; null for no clip
	public static AudioSource PlaySound(AudioClip clip)
	{
		if (clip == null) return null;
		if (mSound == null) {
			GameObject go = new GameObject("NGUITools sound");
			Object.DontDestroyOnLoad(go);
			mSound = go.AddComponent<AudioSource>();
		}
		mSound.clip = clip;
		mSound.Play();
		return mSound;
	}
}
