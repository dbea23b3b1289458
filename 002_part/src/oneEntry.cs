using UnityEngine;
using PRIVIVAN.Model;

/// <summary>
/// One attribute cell of the character generator: the attribute's name, its value and the class's
/// requirement for it. cVal -1 is a value still to be rolled (shown as "?"), 0 none yet (empty).
/// A click goes to the generator when the cell is active and either clickable (exchange) or still
/// waiting for its roll; an inactive cell is dimmed, one whose value breaks the requirement red.
/// </summary>
public class oneEntry : MonoBehaviour {

	public UILabel lblCaption;
	public UILabel lblValue;
	public UILabel lblPrereq;
	public Color invalidColor = Color.red;

	[System.NonSerialized] public CharacterGenerator chargen;

	private string _attribute = string.Empty;
	private int _cVal;
	private CharacterClass.PreReq _prereq;
	private bool _isActive = true;
	private bool _isClickable;
	private Color valueColor = Color.white;
	private bool colorKept;

	/// <summary>
	/// The attribute's code (MU, AG...); setting it shows the attribute's name.
	/// </summary>
	public string attribute {
		get { return _attribute; }
		set {
			_attribute = value;
			if (lblCaption != null)
				lblCaption.text = CraftyLocalization.instance != null ? CraftyLocalization.instance.GetAttrib(value) : value;
		}
	}

	public int cVal {
		get { return _cVal; }
		set {
			_cVal = value;
			updateView();
		}
	}

	public CharacterClass.PreReq prereq {
		get { return _prereq; }
		set {
			_prereq = value;
			if (lblPrereq != null) {
				if (_prereq == null)
					lblPrereq.text = string.Empty;
				else
					lblPrereq.text = (_prereq.ismin ? "≥ " : "≤ ") + _prereq.val;
			}
			updateView();
		}
	}

	public bool isActive {
		get { return _isActive; }
		set {
			_isActive = value;
			updateView();
		}
	}

	public bool isClickable {
		get { return _isClickable; }
		set { _isClickable = value; }
	}

	/// <summary>
	/// The value meets the class's minimum or maximum; without a requirement any value does.
	/// </summary>
	public bool isValid {
		get {
			if (_prereq == null)
				return true;
			return _prereq.ismin ? _cVal >= _prereq.val : _cVal <= _prereq.val;
		}
	}

	void OnClick() {
		if (chargen != null && _isActive && (_isClickable || _cVal == -1))
			chargen.entryClicked(_attribute);
	}

	private void updateView() {
		if (lblValue == null)
			return;
		if (!colorKept) {
			valueColor = lblValue.color;
			colorKept = true;
		}
		if (_cVal == -1)
			lblValue.text = "?";
		else if (_cVal == 0)
			lblValue.text = string.Empty;
		else
			lblValue.text = _cVal.ToString();
		Color c = (_cVal > 0 && !isValid) ? invalidColor : valueColor;
		c.a = _isActive ? 1f : 0.5f;
		lblValue.color = c;
		if (lblCaption != null)
			lblCaption.alpha = _isActive ? 1f : 0.5f;
	}
}
