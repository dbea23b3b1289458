using UnityEngine;

/// <summary>
/// Asks for a number from min to max in steps of step: the question in text, the number in input
/// (typed, or changed by one step with inputMore and inputLess). Return in the input or inputOk
/// answers with the number; a typed number out of range is refused: the box shows the nearest one
/// it allows and stays open. inputCancel and Escape answer false. The box hides before the callback
/// runs, so the callback may ask again.
/// </summary>
public class CraftyInputBox : WindowControl {

	public delegate void Callback(bool ok, int value);

	public UILabel text;
	public UIInput input;

	private static CraftyInputBox mInst;

	private Callback phonehome;
	private int min;
	private int max;
	private int step;
	private int value;

	void Awake() {
		mInst = this;
		if (window != null)
			NGUITools.SetActive(window, false);
	}

	public static void Show(string txt, int min, int max, int step, Callback cb) {
		mInst.showBox(txt, min, max, step, min, cb);
	}

	public static void Show(string txt, int min, int max, int step, int defaultValue, Callback cb) {
		mInst.showBox(txt, min, max, step, defaultValue, cb);
	}

	/// <summary>
	/// A number from 0 to max in steps of one.
	/// </summary>
	public static void Show(string txt, int max, int defaultValue, Callback cb) {
		mInst.showBox(txt, 0, max, 1, defaultValue, cb);
	}

	private void showBox(string txt, int mn, int mx, int st, int def, Callback cb) {
		min = mn;
		max = Mathf.Max(mn, mx);
		step = st > 0 ? st : 1;
		phonehome = cb;
		showWindow();
		text.text = CraftyLocalization.Loca(txt);
		input.eventReceiver = gameObject;
		input.functionName = "OnSubmit";
		input.validator = validateDigit;
		setValue(def);
		input.selected = true;
	}

	/// <summary>
	/// Brings a number into the range and onto a step from min, and shows it.
	/// </summary>
	private void setValue(int v) {
		int steps = Mathf.RoundToInt((Mathf.Clamp(v, min, max) - min) / (float)step);
		value = min + steps * step;
		if (value > max)
			value -= step;
		input.text = value.ToString();
	}

	/// <summary>
	/// What was typed counts; a text that is no number leaves the last number.
	/// </summary>
	private void takeTyped() {
		int typed;
		if (int.TryParse(input.text, out typed))
			setValue(typed);
		else
			setValue(value);
	}

	private char validateDigit(string current, char c) {
		if (c >= '0' && c <= '9')
			return c;
		if (c == '-' && current.Length == 0 && min < 0)
			return c;
		return '\0';
	}

	void OnSubmit(string typed) {
		if (visible)
			answer(true);
	}

	public void inputOk() {
		answer(true);
	}

	public void inputCancel() {
		answer(false);
	}

	public void inputMore() {
		takeTyped();
		setValue(value + step);
	}

	public void inputLess() {
		takeTyped();
		setValue(value - step);
	}

	public override void closeWindow() {
		answer(false);
	}

	private void answer(bool ok) {
		if (!visible)
			return;
		int typed;
		if (ok && int.TryParse(input.text, out typed) && (typed < min || typed > max)) {
			setValue(typed);
			input.selected = true;
			return;
		}
		takeTyped();
		input.selected = false;
		hideWindow();
		Callback cb = phonehome;
		phonehome = null;
		if (cb != null)
			cb(ok, value);
	}
}
