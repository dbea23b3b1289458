// Stand-in for the NGUI UI toolkit's texture widget (UITexture): shows a whole texture, or the
// part of it given by uvRect (0..1 on both axes). Nothing is drawn; it keeps both.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }

	public Rect uvRect { get { return mRect; } set { mRect = value; } }

	// pixel perfect for a texture: its scale is the shown part's size in pixels
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mTexture == null) return;
		Vector3 scale = cachedTransform.localScale;
		scale.x = Mathf.Max(1f, Mathf.Round(mTexture.width * mRect.width));
		scale.y = Mathf.Max(1f, Mathf.Round(mTexture.height * mRect.height));
		cachedTransform.localScale = scale;
	}
}
