/*
 * Pops up a menu of two or three localized choice buttons near the mouse and reports the picked
 * index to a callback. The static show call goes through the instance saved in Start. Button
 * clicks arrive at ExecAction, which matches the sender by name, reports -1 if nothing matches,
 * and hides the window. Hover events arrive at ExecTooltip, which shows the tooltip at the
 * matching button's index or clears it when the hover ends.
 */
using System;
using UnityEngine;

public class ContextAction : MonoBehaviour
{
	public delegate void callback(int actionid);

	public UICraftyImageButton bt1;

	public UICraftyImageButton bt2;

	public UICraftyImageButton bt3;

	public UITexture bg;

	public GameObject win;

	public static ContextAction mInst;

	private callback cb;

	private UICraftyImageButton[] bts;

	private string[] tts;

	private void Start()
	{
		bts = new UICraftyImageButton[3];
		bts[0] = bt1;
		bts[1] = bt2;
		bts[2] = bt3;
		mInst = this;
	}

	private void Update()
	{
	}

	private void displayChoice(string[] texts, string[] tooltips, callback result)
	{
		// With a single choice the callback gets index 0 at once; nothing is localized or shown,
		// and the tooltips and callback are not stored.
		if (texts.Length == 1)
		{
			result(0);
			return;
		}
		if (texts.Length > 3)
		{
			throw new NotSupportedException("No more than 3 Choices allowed, tried to choose from " + texts.Length);
		}
		if (texts.Length == 0)
		{
			throw new NotSupportedException("Text choices unset");
		}
		tts = tooltips;
		// Two buttons sit 21 units above and below the center on a 100-high background; three
		// buttons sit 42 units apart on a 142-high background, with the middle one at zero.
		if (texts.Length == 2)
		{
			NGUITools.SetActive(bt3.gameObject, false);
			bg.transform.localScale = new Vector3(210f, 100f, 1f);
			bt1.transform.localPosition = new Vector3(0f, 21f, 0f);
			bt2.transform.localPosition = new Vector3(0f, -21f, 0f);
		}
		else
		{
			bg.transform.localScale = new Vector3(210f, 142f, 1f);
			NGUITools.SetActive(bt3.gameObject, true);
			bt1.transform.localPosition = new Vector3(0f, 42f, 0f);
			bt2.transform.localPosition = Vector3.zero;
			bt3.transform.localPosition = new Vector3(0f, -42f, 0f);
		}
		for (int i = 0; i < texts.Length; i++)
		{
			bts[i].targetLabel.text = CraftyLocalization.Loca(texts[i]);
		}
		cb = result;
		NGUITools.SetActive(win, true);
		placeWindow();
	}

	private void placeWindow()
	{
		Camera mainCamera = UICamera.mainCamera;
		Vector3 position = Input.mousePosition;
		Vector3 lossyScale = bg.transform.lossyScale;
		// The mouse position becomes viewport coordinates in 0..1. The background's world size is
		// then converted to a viewport fraction, so the window center can be clamped to keep the
		// whole window on screen; a width fraction of 0.2, for example, limits x to 0.1..0.9.
		position.x = Mathf.Clamp01(position.x / Screen.width);
		position.y = Mathf.Clamp01(position.y / Screen.height);
		float halfViewHeight = mainCamera.orthographicSize / win.transform.parent.lossyScale.y;
		float pixelsPerUnit = (Screen.height * 0.5f) / halfViewHeight;
		Vector2 viewportSize = new Vector2(pixelsPerUnit * lossyScale.x / Screen.width, pixelsPerUnit * lossyScale.y / Screen.height);
		position.x = Mathf.Max(viewportSize.x / 2f, Mathf.Min(position.x, 1f - viewportSize.x / 2f));
		position.y = Mathf.Max(viewportSize.y / 2f, Mathf.Min(position.y, 1f - viewportSize.y / 2f));
		win.transform.position = mainCamera.ViewportToWorldPoint(position);
		position = win.transform.localPosition;
		// z is reset in local space after the world placement so the window stays in its parent's
		// plane.
		position.z = 0f;
		win.transform.localPosition = position;
	}

	public void ExecAction(GameObject sender)
	{
		bool matched = false;
		for (int i = 0; i < bts.Length; i++)
		{
			if (bts[i].name == sender.name)
			{
				cb(i);
				matched = true;
			}
		}
		if (!matched)
		{
			cb(-1);
		}
		NGUITools.SetActive(win, false);
	}

	public void ExecTooltip(ForwardEvent.Container cont)
	{
		if (cont.bvalue)
		{
			if (tts != null && tts.Length > 0)
			{
				for (int i = 0; i < bts.Length; i++)
				{
					if (bts[i].name == cont.sender.name && tts.Length > i)
					{
						UICraftyTooltip.ShowText(tts[i], string.Empty);
						break;
					}
				}
			}
		}
		else
		{
			UICraftyTooltip.ShowText(string.Empty, string.Empty);
		}
	}

	public static void show(string[] texts, string[] tooltips, callback result)
	{
		mInst.displayChoice(texts, tooltips, result);
	}
}
