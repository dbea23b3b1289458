// Stand-in for the NGUI UI toolkit's button (UIButton): a colour button (UIButtonColor) whose caption
// or background is its tweenTarget.
public class UIButton : UIButtonColor
{
}
