// Stand-in for the NGUI UI toolkit's text input (UIInput). Its text is what its label shows (its
// own when it has no label). It has the keyboard focus while selected (UICamera.selectedObject).
// The start types into it the way a player does:
//   input.selected = true; input.text = ""; input.Type("Alrik"); input.Submit();
// Type takes each character through the validator (a '\0' answer drops it) and up to maxChars
// (0: no limit), '\b' deletes the last one, and each change sends changeFunctionName with the
// input to the receiver. Submit sends functionName with the text to the receiver, then gives up the
// focus. The receiver is eventReceiver, or the input's own object when none is set.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public delegate char Validator(string currentText, char nextChar);

	public UILabel label;
	public int maxChars;
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";
	public string changeFunctionName = "OnInputChanged";
	public Validator validator;

	[SerializeField] string mText = "";

	public string text {
		get { return label != null ? label.text : mText; }
		set {
			mText = value ?? "";
			if (label != null) label.text = mText;
		}
	}

	public bool selected {
		get { return UICamera.selectedObject == gameObject; }
		set {
			if (value) UICamera.Select(gameObject);
			else if (selected) UICamera.Select(null);
		}
	}

	GameObject receiver { get { return eventReceiver != null ? eventReceiver : gameObject; } }

	// the characters as typed on the keyboard into this input
	public void Type(string chars)
	{
		foreach (char c in chars) {
			string current = text;
			if (c == '\b') {
				if (current.Length == 0) continue;
				text = current.Substring(0, current.Length - 1);
			} else if (c == '\n' || c == '\r') {
				Submit();
				continue;
			} else {
				if (maxChars > 0 && current.Length >= maxChars) continue;
				char next = validator != null ? validator(current, c) : c;
				if (next == '\0') continue;
				text = current + next;
			}
			if (!string.IsNullOrEmpty(changeFunctionName))
				receiver.SendMessage(changeFunctionName, this, SendMessageOptions.DontRequireReceiver);
		}
	}

	// the player presses Return: the receiver gets the text, after which the input loses the focus
	public void Submit()
	{
		if (!string.IsNullOrEmpty(functionName))
			receiver.SendMessage(functionName, text, SendMessageOptions.DontRequireReceiver);
		selected = false;
	}
}
