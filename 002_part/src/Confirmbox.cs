/*
 * Shows one shared confirmation window with a localized question and a chosen background, and
 * locks player movement while it is open. On OK or Cancel it hides the window, unlocks movement
 * and passes the answer to the stored callback. The static ask methods go through the instance
 * saved in Awake, so a Confirmbox must have awoken before they are called.
 */
using System;
using UnityEngine;

public class Confirmbox : MonoBehaviour
{
	public delegate void Callback(bool ok);

	private static Confirmbox mInst;

	public UILabel text;

	public UIPanel confirmWindow;

	private UIAnchor pnla;

	public UISprite background;

	private Callback phonehome;

	private void Awake()
	{
		mInst = this;
		pnla = confirmWindow.GetComponent<UIAnchor>();
		NGUITools.SetActive(confirmWindow.gameObject, false);
	}

	private void Start()
	{
	}

	private void basicshow(string txt, bool withoffset)
	{
		if (confirmWindow == null || text == null)
		{
			return;
		}
		if (withoffset && pnla != null && pnla.absoluteOffset.x != 140f)
		{
			pnla.absoluteOffset.x = -140f;
		}
		else if (!withoffset && pnla != null && pnla.absoluteOffset.x != 0f)
		{
			pnla.absoluteOffset.x = 0f;
		}
		text.text = CraftyLocalization.Loca(txt);
		NGUITools.SetActive(confirmWindow.gameObject, true);
		MCP.lockMovement = true;
	}

	public static void askNormal(string txt, Callback cb, bool withoffset = true)
	{
		if (mInst.background != null)
		{
			mInst.background.spriteName = "messagebox2_stdbg";
		}
		mInst.basicshow(txt, withoffset);
		// The callback is stored after the window opens and replaces any pending one, so only the
		// latest caller receives the answer.
		mInst.phonehome = cb;
	}

	public static void askWarning(string txt, Callback cb, bool withoffset = true)
	{
		if (mInst.background != null)
		{
			mInst.background.spriteName = "messagebox2_warnbg";
		}
		mInst.basicshow(txt, withoffset);
		mInst.phonehome = cb;
	}

	public void confirmCancel()
	{
		closeConfirmBox(false);
	}

	public void confirmOk()
	{
		closeConfirmBox(true);
	}

	private void closeConfirmBox(bool ok)
	{
		if (confirmWindow)
		{
			NGUITools.SetActive(confirmWindow.gameObject, false);
			MCP.lockMovement = false;
			if (phonehome != null)
			{
				try
				{
					phonehome(ok);
				}
				catch (Exception ex)
				{
					MCP.LogError("Error calling Messagebox Callback: " + ex.Message);
				}
			}
			else
			{
				UnityEngine.Debug.LogWarning("Confirmbox: Nothing to phone home to");
			}
		}
	}
}
