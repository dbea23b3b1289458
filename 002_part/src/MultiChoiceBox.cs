/*
 * Single-instance dialog offering a list of choices. The show methods fill and size a pool of row
 * objects, the clicked row's index goes to the choice callback, and the close and back buttons go
 * to an optional cancel callback. Rows are created only when more are needed than ever before;
 * after that they are reused, and extras are just deactivated. Because show hides the back button
 * and clears the cancel and tooltip callbacks, displayBackButton and setTooltipCallback must be
 * called after show.
 */
using System;
using System.Collections.Generic;
using PRIVIVAN;
using UnityEngine;

public class MultiChoiceBox : MonoBehaviour
{
	public static MultiChoiceBox mInst;
	public UIPanel pnlBox;
	public UILabel lblHeadline;
	public UILabel lblText;
	public UISprite spBackground;
	public GameObject btBack;
	public GameObject choiceGrid;
	public GameObject prefabSinglechoice;

	private MultiChoiceBox.ChoiceCallback choiceCb;
	private MultiChoiceBox.CancelCallback cancelCb;
	private MultiChoiceBox.TooltipCallback ttCb;

	private List<MultiChoiceBoxChoice> mcbc;

	private int viscount;
 
	private void Start()
	{
		mInst = this;
		mcbc = new List<MultiChoiceBoxChoice>();
		viscount = 0;
	}

 
	private void displayChoices(int which)
	{
		// Grows the pool to the requested count, stacking rows 24 units apart downward, so row 2
		// sits at y -48.
		if (this.mcbc.Count < which)
		{
			for (int a = this.mcbc.Count; a < which; a++)
			{
				GameObject go = UnityEngine.Object.Instantiate(this.prefabSinglechoice) as GameObject;
				go.transform.parent = this.choiceGrid.transform;
				go.transform.localPosition = new Vector3(0f, a * -24, -1f);
				go.transform.localScale = Vector2.one;
				this.mcbc.Add(go.GetComponent<MultiChoiceBoxChoice>());
				mcbc[mcbc.Count - 1].mcb = this;
			}
		}
		for (int a = 0; a < this.mcbc.Count; a++)
		{
			NGUITools.SetActive(this.mcbc[a].gameObject, a < which);
			if (a < which)
			{
				// Clears any hover highlight left from the previous showing.
				this.mcbc[a].resetHover();
			}
		}
		this.viscount = which;
	}

	private void setHeight()
	{
		Vector3 s = this.spBackground.transform.localScale;
		Vector2 textSize = MeasureTools.LabelPixelSize(this.lblText);
		float textHeight = textSize.y + 100f;
		if (this.btBack.activeSelf)
		{
			textHeight += 41f;
		}
		// Height is the larger of text height plus 100 (plus 41 with the back button) and 24 per
		// choice plus 95: three choices with 40-pixel text give max(140, 167) = 167.
		float choicesHeight = this.viscount * 24 + 95f;
		s.y = Mathf.Max(textHeight, choicesHeight);
		this.spBackground.transform.localScale = s;
	}

	private void basicShow(string headline, string message, MultiChoiceBox.ChoiceCallback okcb)
	{
		NGUITools.SetActive(this.btBack, false);
		this.lblHeadline.text = CraftyLocalization.Loca(headline).ToUpper();
		this.lblText.text = CraftyLocalization.Loca(message);
		this.choiceCb = okcb;
		this.cancelCb = null;
		this.ttCb = null;
		NGUITools.SetActive(this.pnlBox.gameObject, true);
	}

	private void internalShow(string headline, string message, string[] choices, MultiChoiceBox.ChoiceCallback okcb)
	{
		this.displayChoices(choices.Length);
		for (int a = 0; a < choices.Length; a++)
		{
			this.mcbc[a].setData(a, choices[a], string.Empty);
		}
		this.basicShow(headline, message, okcb);
	}

	private void internalShow(string headline, string message, string[] choices, string[] values, MultiChoiceBox.ChoiceCallback okcb)
	{
		this.displayChoices(choices.Length);
		for (int a = 0; a < choices.Length; a++)
		{
			// values must be at least as long as choices.
			this.mcbc[a].setData(a, choices[a], values[a]);
		}
		this.basicShow(headline, message, okcb);
	}

	private void internalHide()
	{
		NGUITools.SetActive(this.pnlBox.gameObject, false);
	}

 
	public void OnTooltip(int id, bool isIn)
	{
		if (isIn)
		{
			if (this.ttCb != null)
			{
				// The row caption is the tooltip title and the callback supplies the body; with no
				// callback, hovering shows nothing.
				UICraftyTooltip.ShowText(this.mcbc[id].lblCaption.text, this.ttCb(id));
			}
		}
		else
		{
			UICraftyTooltip.ShowText(null, string.Empty);
		}
	}

 
	public void OnClick(int id)
	{
		// The box is hidden before the callback runs, so the callback can open it again with new
		// content.
		this.internalHide();
		this.choiceCb(id);
	}

 
	public void onCloseClick()
	{
		this.internalHide();
		if (this.cancelCb != null)
		{
			// Close reports false, while onBackClick reports true.
			this.cancelCb(false);
		}
	}

	
	public void onBackClick()
	{
		this.internalHide();
		if (this.cancelCb != null)
		{
			this.cancelCb(true);
		}
	}

	public static void show(string headline, string message, string[] choices, MultiChoiceBox.ChoiceCallback cb)
	{
		MultiChoiceBox.mInst.internalShow(headline, message, choices, cb);
		MultiChoiceBox.mInst.setHeight();
	}

	
	public static void show(string headline, string message, string[] choices, string[] values, MultiChoiceBox.ChoiceCallback cb)
	{
		MultiChoiceBox.mInst.internalShow(headline, message, choices, values, cb);
		MultiChoiceBox.mInst.setHeight();
	}

	
	public static void displayBackButton(MultiChoiceBox.CancelCallback cb)
	{
		NGUITools.SetActive(MultiChoiceBox.mInst.btBack, true);
		MultiChoiceBox.mInst.btBack.GetComponentInChildren<UISprite>().CreatePanel();
		MultiChoiceBox.mInst.cancelCb = cb;
		// Recomputed because the back button adds 41 units to the text side of the height.
		MultiChoiceBox.mInst.setHeight();
	}

	
	public static void setTooltipCallback(MultiChoiceBox.TooltipCallback cb)
	{
		MultiChoiceBox.mInst.ttCb = cb;
	}

	
	public delegate void CancelCallback(bool isBack);

	
	public delegate void ChoiceCallback(int id);

	
	public delegate string TooltipCallback(int id);
}
