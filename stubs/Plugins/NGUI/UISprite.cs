// Stand-in for the NGUI UI toolkit's sprite widgets (UISprite, UISlicedSprite, UIFilledSprite):
// an image from an atlas, named by spriteName. Art is blank, so a sprite keeps its name, and a
// filled sprite its fill amount (0..1, the share of the image shown, as health bars use it).
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] string mSpriteName = "";

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; } }
}

// a sprite stretched by its scale with fixed borders
public class UISlicedSprite : UISprite
{
}

// a sprite shown only up to fillAmount
public class UIFilledSprite : UISprite
{
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}
