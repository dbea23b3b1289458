// Stand-in for the NGUI UI toolkit's event camera (UICamera): the camera through which the UI is
// clicked. There is no pointer to trace here, so the start tells UICamera what the pointer is on:
//   UICamera.Hover(go)         the pointer is on go (lastHit and hoveredObject follow; OnHover goes
//                              to the old and the new object; after tooltipDelay go gets OnTooltip)
//   UICamera.Click(go)         a left click on go: Hover(go), go becomes the selected object
//                              (OnSelect), then OnPress(true), OnPress(false) and OnClick go to go
//   UICamera.Drag(go, target)  go is pressed, dragged onto target (an OnDrag of 10 pixels that
//                              starts the drag, then one of the distance left to target) and
//                              released there, so a drop handler finds target in lastHit
// Each call sends with currentTouchID -1 (the left mouse button) and currentCamera the main UI
// camera. selectedObject is the object with the keyboard focus (a selected UIInput).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	static readonly List<UICamera> mList = new List<UICamera>();
	static float mHoverTime;
	static bool mTooltipShown;

	// the seconds the pointer rests on an object before it gets OnTooltip(true)
	public float tooltipDelay = 1f;

	// the touch that causes the current event: -1 the left, -2 the right, -3 the middle mouse button
	public static int currentTouchID = -1;
	// the camera that handles the current event
	public static Camera currentCamera;
	// what the pointer is on: its object and the hit on that object's collider
	public static GameObject hoveredObject;
	public static RaycastHit lastHit;
	// the object with the keyboard focus
	public static GameObject selectedObject;

	// the camera of the first enabled UI camera
	public static Camera mainCamera {
		get {
			foreach (UICamera c in mList)
				if (c && c.enabled) return c.GetComponent<Camera>();
			return null;
		}
	}

	// whether typing goes to a text input rather than to the game
	public static bool inputHasFocus {
		get {
			if (selectedObject == null || !selectedObject.activeInHierarchy) return false;
			UIInput input = selectedObject.GetComponent<UIInput>();
			return input != null && input.enabled;
		}
	}

	void OnEnable()
	{
		mList.Add(this);
	}

	void OnDisable()
	{
		mList.Remove(this);
	}

	// the first UI camera times the tooltip of the hovered object
	void Update()
	{
		if (mList.Count == 0 || mList[0] != this) return;
		if (hoveredObject == null || mTooltipShown) return;
		mHoverTime += Time.deltaTime;
		if (mHoverTime >= tooltipDelay) {
			mTooltipShown = true;
			hoveredObject.SendMessage("OnTooltip", true, SendMessageOptions.DontRequireReceiver);
		}
	}

	static void BeginEvent()
	{
		currentTouchID = -1;
		currentCamera = mainCamera;
	}

	public static void Hover(GameObject go)
	{
		BeginEvent();
		if (go == hoveredObject) return;
		if (hoveredObject != null) {
			if (mTooltipShown) hoveredObject.SendMessage("OnTooltip", false, SendMessageOptions.DontRequireReceiver);
			hoveredObject.SendMessage("OnHover", false, SendMessageOptions.DontRequireReceiver);
		}
		hoveredObject = go;
		mHoverTime = 0f;
		mTooltipShown = false;
		lastHit = new RaycastHit();
		if (go != null) {
			lastHit.collider = go.GetComponent<Collider>();
			lastHit.point = go.transform.position;
			go.SendMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
		}
	}

	// makes go the object with the keyboard focus
	public static void Select(GameObject go)
	{
		if (go == selectedObject) return;
		if (selectedObject != null) selectedObject.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
		selectedObject = go;
		if (go != null) go.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
	}

	public static void Click(GameObject go)
	{
		Hover(go);
		Select(go);
		BeginEvent();
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	public static void Drag(GameObject go, GameObject target)
	{
		Hover(go);
		BeginEvent();
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnDrag", new Vector2(10f, 0f), SendMessageOptions.DontRequireReceiver);
		Vector3 left = target.transform.position - go.transform.position;
		go.SendMessage("OnDrag", new Vector2(left.x, left.y), SendMessageOptions.DontRequireReceiver);
		Hover(target);
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
	}
}
