using UnityEngine;

/// <summary>
/// Base of the game's windows. window is the root object that is shown and hidden; a shown window
/// joins the WindowManager's focus stack and gets the focus, a hidden one leaves it. closeWindow is
/// what a close button and Escape do; each window decides there whether and how it hides.
/// </summary>
public class WindowControl : MonoBehaviour {

	/// <summary>
	/// The root of the window's widgets. Without one only the state changes.
	/// </summary>
	public GameObject window;

	/// <summary>
	/// True from showWindow until hideWindow.
	/// </summary>
	public bool visible { get; private set; }

	public virtual void showWindow() {
		if (window != null)
			NGUITools.SetActive(window, true);
		visible = true;
		WindowManager.wm.focus(this);
	}

	public void hideWindow() {
		if (window != null)
			NGUITools.SetActive(window, false);
		visible = false;
		WindowManager wm = WindowManager.current;
		if (wm != null)
			wm.release(this);
	}

	public virtual void closeWindow() {
		hideWindow();
	}

	/// <summary>
	/// A window may be hidden while no window opened after it is still open, that is while it has
	/// the focus or is not open at all.
	/// </summary>
	public bool canHideWindow() {
		WindowManager wm = WindowManager.current;
		if (wm == null || !visible)
			return true;
		WindowControl top = wm.topWindow;
		return top == null || top == this;
	}

	void OnDestroy() {
		WindowManager wm = WindowManager.current;
		if (wm != null)
			wm.release(this);
	}
}
