using UnityEngine;

/// <summary>
/// The one tooltip of the UI: a headline and a text, both localized (a key without a text shows as
/// it is). ShowText with no headline hides it; otherwise it shows at the given world position or,
/// without one, at the pointer. UpdateText changes the texts of the tooltip as it stands.
/// </summary>
public class UICraftyTooltip : MonoBehaviour {

	public UILabel headline;
	public UILabel text;

	private static UICraftyTooltip mInst;
	private bool shown;

	void Awake() {
		mInst = this;
	}

	void Start() {
		if (!shown)
			setVisible(false);
	}

	void OnDestroy() {
		if (mInst == this)
			mInst = null;
	}

	public static void ShowText(string caption, string txt) {
		show(caption, txt, null);
	}

	public static void ShowText(string caption, string txt, Vector3 worldPos) {
		show(caption, txt, worldPos);
	}

	private static void show(string caption, string txt, Vector3? worldPos) {
		if (mInst == null)
			return;
		if (string.IsNullOrEmpty(caption)) {
			mInst.setVisible(false);
			return;
		}
		mInst.setTexts(caption, txt);
		if (worldPos.HasValue) {
			Vector3 pos = worldPos.Value;
			// The tooltip keeps its own depth.
			pos.z = mInst.transform.position.z;
			mInst.transform.position = pos;
		} else {
			mInst.placeAtPointer();
		}
		mInst.setVisible(true);
	}

	public static void UpdateText(string caption, string txt) {
		if (mInst == null || !mInst.shown)
			return;
		mInst.setTexts(caption, txt);
	}

	private void setTexts(string caption, string txt) {
		CraftyLocalization loc = CraftyLocalization.instance;
		if (headline != null)
			headline.text = loc != null ? loc.Get(caption) : caption;
		if (text != null)
			text.text = loc != null && !string.IsNullOrEmpty(txt) ? loc.Get(txt) : (txt ?? string.Empty);
	}

	private void placeAtPointer() {
		Camera cam = UICamera.currentCamera != null ? UICamera.currentCamera : UICamera.mainCamera;
		Vector3 mouse = Input.mousePosition;
		if (cam != null) {
			Vector3 pos = cam.ScreenToWorldPoint(mouse);
			pos.z = transform.position.z;
			transform.position = pos;
		} else {
			// UI units are pixels from the centre of the screen.
			Vector3 pos = transform.localPosition;
			pos.x = Mathf.Round(mouse.x - Screen.width * 0.5f);
			pos.y = Mathf.Round(mouse.y - Screen.height * 0.5f);
			transform.localPosition = pos;
		}
	}

	private void setVisible(bool on) {
		shown = on;
		if (headline != null)
			NGUITools.SetActive(headline.gameObject, on);
		if (text != null)
			NGUITools.SetActive(text.gameObject, on);
	}
}
