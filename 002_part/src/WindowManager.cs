using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps the focus stack of the open windows (WindowControl): the window shown last is on top and
/// has the focus; Escape closes it. While any window is open the party cannot walk and game time
/// stands still; once the last window is closed the party walks again, as after the other boxes
/// (Confirmbox, CharChoiceBox, the loot window), and the time runs again unless a scene in front
/// holds it (MCP.lockMovementScene), also when a passing of time opened the window.
/// </summary>
public class WindowManager : MonoBehaviour {

	private static WindowManager mInst;

	/// <summary>
	/// The manager of the current scene; the first use makes one.
	/// </summary>
	public static WindowManager wm {
		get {
			if (mInst == null) {
				GameObject go = new GameObject("WindowManager");
				mInst = go.AddComponent<WindowManager>();
			}
			return mInst;
		}
	}

	/// <summary>
	/// The open windows, the one with the focus last.
	/// </summary>
	private List<WindowControl> focusStack = new List<WindowControl>();

	/// <summary>
	/// The window that had the focus at the end of the last frame.
	/// </summary>
	private WindowControl lastTop;

	void Awake() {
		if (mInst == null)
			mInst = this;
	}

	void OnDestroy() {
		// The scene's windows go with it, and so do their locks.
		if (focusStack.Count > 0) {
			focusStack.Clear();
			releaseLocks();
		}
		if (mInst == this)
			mInst = null;
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Only a window that had the focus before this frame: one that the same key opened
			// (the pause menu) stays.
			WindowControl top = topWindow;
			if (top != null && top == lastTop)
				top.closeWindow();
		}
	}

	void LateUpdate() {
		lastTop = topWindow;
	}

	/// <summary>
	/// The window with the focus, or null when none is open.
	/// </summary>
	internal WindowControl topWindow {
		get {
			focusStack.RemoveAll(w => w == null);
			return focusStack.Count > 0 ? focusStack[focusStack.Count - 1] : null;
		}
	}

	/// <summary>
	/// A window that is shown gets the focus; the first one open locks movement and time.
	/// </summary>
	internal void focus(WindowControl w) {
		focusStack.RemoveAll(x => x == null || x == w);
		if (focusStack.Count == 0) {
			MCP.lockMovement = true;
			TimeController.timePaused = true;
		}
		focusStack.Add(w);
	}

	/// <summary>
	/// A window that is hidden leaves the stack; when it was the last one the locks are released.
	/// </summary>
	internal void release(WindowControl w) {
		int before = focusStack.Count;
		focusStack.RemoveAll(x => x == null || x == w);
		if (before > 0 && focusStack.Count == 0)
			releaseLocks();
	}

	private void releaseLocks() {
		MCP.lockMovement = false;
		// the time runs unless a scene holds it; one that held it may have gone meanwhile
		TimeController.timePaused = MCP.lockMovementScene;
	}

	/// <summary>
	/// Logs the open windows, the one with the focus first.
	/// </summary>
	public void dumpFocusStack() {
		focusStack.RemoveAll(w => w == null);
		MCP.Log("Focus stack: " + focusStack.Count + " window(s)");
		for (int i = focusStack.Count - 1; i >= 0; i--) {
			MCP.Log((focusStack.Count - i) + ". " + focusStack[i].name + " (" + focusStack[i].GetType().Name + ")");
		}
	}

	/// <summary>
	/// The manager when one exists; used while objects are torn down, where none is made anew.
	/// </summary>
	internal static WindowManager current {
		get { return mInst; }
	}
}
