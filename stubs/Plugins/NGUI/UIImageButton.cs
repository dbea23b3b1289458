// Stand-in for the NGUI UI toolkit's image button (UIImageButton): shows normalSprite, hoverSprite
// while the pointer is on it and pressedSprite while it is held, on its target sprite.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite = "";
	public string hoverSprite = "";
	public string pressedSprite = "";

	bool mHovered;

	void OnHover(bool isOver)
	{
		mHovered = isOver;
		Show(isOver ? hoverSprite : normalSprite);
	}

	void OnPress(bool isPressed)
	{
		Show(isPressed ? pressedSprite : (mHovered ? hoverSprite : normalSprite));
	}

	void Show(string sprite)
	{
		if (target != null && !string.IsNullOrEmpty(sprite)) target.spriteName = sprite;
	}
}
