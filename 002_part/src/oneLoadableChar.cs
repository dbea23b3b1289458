using UnityEngine;

/// <summary>
/// One row of the character load list: shows the hero's name; a click loads the hero into the
/// party, the mouse wheel scrolls the list.
/// </summary>
public class oneLoadableChar : MonoBehaviour {

	public UILabel lblName;

	[System.NonSerialized] public CharLoadScreen control;
	[System.NonSerialized] public CraftyScroll scrolla;

	private LoadPlayerChar _pchar;

	public LoadPlayerChar pchar {
		get { return _pchar; }
		set {
			_pchar = value;
			if (lblName != null)
				lblName.text = _pchar != null ? _pchar.longname : string.Empty;
		}
	}

	void OnClick() {
		if (control != null && _pchar != null)
			control.CharClicked(_pchar.filename);
	}

	void OnScroll(float delta) {
		if (scrolla != null)
			scrolla.OnScroll(delta);
	}
}
