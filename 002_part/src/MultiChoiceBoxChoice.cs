/*
 * One row of the choice box. It stores its index and forwards clicks and tooltips with that index
 * to the owning box, and it animates its colors and background height on hover.
 */
using UnityEngine;

public class MultiChoiceBoxChoice : MonoBehaviour
{

	public MultiChoiceBox mcb;
	public UILabel lblCaption;
	public UILabel lblValue;
	public UISprite spBackground;
	public Color defaultColor;
	public Color highlightColor;
	private int internalId;
	private TweenColor captionTween;
	private TweenColor valueTween;
	private TweenScale backgroundTween;

	private Transform bg;
	private void Start()
	{
		bg = spBackground.transform;
	}
	public void setData(int id, string cap, string val = "")
	{
		this.internalId = id;
		this.lblCaption.text = cap;
		this.lblValue.text = val;
	}

	public void OnHover(bool isIn)
	{
		Vector3 scale = bg.localScale;
		Color col = this.defaultColor;
		if (isIn)
		{
			// Hover stretches the background to y scale 22 and tints both labels, each over 0.2 s.
			scale.y = 22f;
			col = this.highlightColor;
		}
		else
		{
			scale.y = 1f;
		}
		this.captionTween = TweenColor.Begin(this.lblCaption.gameObject, 0.2f, col);
		this.valueTween = TweenColor.Begin(this.lblValue.gameObject, 0.2f, col);
		this.backgroundTween = TweenScale.Begin(this.spBackground.gameObject, 0.2f, scale);
	}


	public void resetHover()
	{
		// bg is set in Start, so a row instantiated this frame has nothing to reset yet.
		if (this.bg == null)
		{
			return;
		}
		Vector3 scale = this.bg.localScale;
		scale.y = 1f;
		Color col = this.defaultColor;
		// Running tweens are stopped first; otherwise they would keep moving colors and scale away
		// from the reset values.
		if (this.captionTween != null)
		{
			this.captionTween.enabled = false;
		}
		if (this.valueTween != null)
		{
			this.valueTween.enabled = false;
		}
		if (this.backgroundTween != null)
		{
			this.backgroundTween.enabled = false;
		}
		this.lblCaption.color = col;
		this.lblValue.color = col;
		this.bg.localScale = scale;
	}

	public void OnTooltip(bool isIn)
	{
		this.mcb.OnTooltip(this.internalId, isIn);
	}

	public void OnClick()
	{
		this.mcb.OnClick(this.internalId);
	}

}
