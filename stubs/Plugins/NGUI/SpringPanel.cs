// Stand-in for the NGUI UI toolkit's spring mover (SpringPanel): slides an object's local position
// toward a target, closing the gap by a share per second that grows with the strength (12 slides
// over about half a second, 1200 and more snap), and then stops. On a clipping panel the clip range
// moves the other way, so the clip area stays where it is on screen while the content scrolls.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	// whether the object's panel clip range moves against the content
	public bool updateClipRange = true;

	UIPanel mPanel;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.updateClipRange = true;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
		if ((after - target).magnitude < 0.01f) {
			after = target;
			enabled = false;
		}
		t.localPosition = after;
		if (!updateClipRange) return;
		if (mPanel == null) mPanel = GetComponent<UIPanel>();
		if (mPanel != null) {
			Vector4 cr = mPanel.clipRange;
			cr.x -= after.x - before.x;
			cr.y -= after.y - before.y;
			mPanel.clipRange = cr;
		}
	}
}
