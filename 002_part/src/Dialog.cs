/*
 * Shows one modal message window, reached through the static show overloads on the instance saved
 * in Start. Text and headline are localized. An optional sprite shifts and narrows the text, and
 * panel heights and anchor offsets are computed from the text size and the button count. A dialog
 * with buttons calls back only for a real choice, while one without buttons calls back on any
 * close, including cancel. Button objects named "choiceN" report N-1.
 */
using System;
using UnityEngine;

public class Dialog : WindowControl {

	public UILabel _text;
	public UILabel _headline;
	public UISprite _image;
	public UISprite _imagebg;
	public UISlicedSprite pnlMain;
	public UIAnchor pnlaMain;
	public UIAnchor aBgBottom;
	public UISlicedSprite pnlChoice;
	public UIImageButton[] btChoice;
	public UILabel[] btChoiceText;

	dlgResult callback;

	/// <summary>
	/// Decides whether cancel is allowed and whether a -1 result reaches the callback.
	/// </summary>
	bool isButtonDlg;

	/// <summary>
	/// Set in Start; calling show before that finds no instance.
	/// </summary>
	static Dialog _i;
	private void Start() {
		_i = this;
	}

	private void handleImageDisplay(string image) {
		UIAnchor textAnchor = _text.GetComponent<UIAnchor>();
		// Without an image, both sprites hide and the text sits at x 32, 560 wide. With one, it
		// sits at x 115, 485 wide.
		if (image == string.Empty)
		{
			NGUITools.SetActive(_image.gameObject,false);
			NGUITools.SetActive(_imagebg.gameObject,false);
			textAnchor.absoluteOffset = new Vector2(32,-24);
			_text.lineWidth=560;
		} else {
			NGUITools.SetActive(_image.gameObject,true);
			NGUITools.SetActive(_imagebg.gameObject,true);
			_image.spriteName = image;
			textAnchor.absoluteOffset = new Vector2(115,-24); // with a wholesale-changed NGUIanchor...
			_text.lineWidth=485;
		}
	}

	private void handleNoButtons(float totalhgt) {
		NGUITools.SetActive(pnlChoice.gameObject,false);
		for (int i=0;i<btChoice.Length;i++) {
			NGUITools.SetActive(btChoice[i].gameObject,false);
		}
		// Centres the main panel for the no-button case; with totalhgt 38 the offset is 103 - 19 =
		// 84.
		pnlaMain.absoluteOffset.y = Mathf.RoundToInt(103+(-totalhgt)/2);
		aBgBottom.absoluteOffset.y = -20.0f;
	}

	private void setTexts(string normalText, string headline) {
		CraftyLocalization loca = CraftyLocalization.instance;
		
		string resText = loca.Get(normalText);
		// The [hl] markers become NGUI white color tags, and [-] ends the color.
		resText = resText.Replace("[hl]","[FFFFFF]").Replace("[/hl]","[-]");
		_text.text = resText;
		_headline.text = loca.Get(headline);
	}

	private int showInstance(string txt, string image="", string headline="", dlgResult result=null, bool hasButtons=false) {
		Debug.Log("Showing dialog with "+txt);
		setTexts(txt,headline);
		callback = result;
		isButtonDlg=hasButtons;
		showWindow();
		
		handleImageDisplay(image);

		// Panel height is the text's rendered height plus 40, and at least 120 when an image is
		// shown.
		float pnl1hgt = _text.relativeSize.y*_text.transform.localScale.y + 40; // experimental.
		if (image!=string.Empty) {
			pnl1hgt = Mathf.Max(pnl1hgt,120);
		}
		Vector3 sc1 = pnlMain.transform.localScale;
		sc1.y = pnl1hgt;
		pnlMain.transform.localScale = sc1;
		
		float hgt = 38; // new buttondesign 28 + 10-15 'dist'
		if (!hasButtons) { // all buttons not needed.
			handleNoButtons(hgt);
		}
		// hack
		NGUITools.MakePixelPerfect(pnlMain.transform);
		// Returns 38 in every case; the button overload uses it to place the main panel.
		return Mathf.RoundToInt(hgt); // i have no clue, why the fuck m8, but i need to report the actual ngui-height of the eventual calc, and give an offset for the second pnlmain - i dont understand anchors.
	}

	float displayButtons(string[] btcap) {
		CraftyLocalization loca = CraftyLocalization.instance;

		float hgt=0.0f;
		for (int i=0;i<btChoice.Length;i++) {
			// Buttons beyond the captions are hidden, and each shown one adds 42. Captions beyond
			// btChoice.Length are ignored.
			if (btcap.Length > i) {
				NGUITools.SetActive(btChoice[i].gameObject,true);
				btChoiceText[i].text = loca.Get(btcap[i]);
				hgt+=42; // 34+8 - 33 button, dist 12
			} else {
				NGUITools.SetActive(btChoice[i].gameObject,false);
			}
		}
		return hgt;
	}

	private void showInstance(string txt, string image, string headline, string[] btcap, dlgResult result) {
		//set up the divs
		int hgt = showInstance(txt,image,headline,result,true);
		
		NGUITools.SetActive(pnlChoice.gameObject,true);

		// With two captions: hgt2 = 34 + 84 = 118, the bottom offset is -54 - 84 = -138, and the
		// main offset is 103 + (-38 + 118) / 2 = 143.
		float hgt2 = 34 + displayButtons(btcap); // 2x34+8+2x15: 102
		aBgBottom.absoluteOffset.y = -54-(btcap.Length*42);
		
		// calculating n.s., offset
		Vector3 sc = pnlChoice.gameObject.transform.localScale;
		sc.y = hgt2;
		pnlChoice.gameObject.transform.localScale = sc;

		pnlaMain.absoluteOffset.y = Mathf.RoundToInt(103+(-hgt + hgt2)/2);
	}

	public static void show(string txt, string image="", string headline="", dlgResult result=null) {
		_i.showInstance(txt,image,headline,result);
	}

	public static void show(string txt, string image, string headline, string[] btcap, dlgResult result) {
		_i.showInstance(txt,image,headline,btcap,result);
	}

	public void cancelDialog() {
		// Button dialogs ignore cancel and can only close through a choice.
		if (!isButtonDlg) { closeDialog(-1); }
	}

	public void closeDialog(int res) {
		closeWindow();
		// Without buttons the callback always gets res, -1 included. With buttons it is called
		// only for a real choice.
		if (!isButtonDlg) {
			if (callback!=null) { callback(res); }
		} else {
			if (res!=-1 && callback!=null) { callback(res); }
		}
	}

	public void closeDialog(GameObject snd) {
		if (snd.name.Substring(0,6)=="choice") {
			// Reads one digit after "choice": "choice2" gives result 1.
			int resid = System.Convert.ToInt32(snd.name.Substring(6,1));
			closeDialog(resid-1);
		} else {
			closeDialog(-1); // misc, abort.
		}
	}
	
	public override void closeWindow() {
		// Any voiceover is stopped before the window hides.
		VoiceoverSoundControl.Stop(); // voiced close
		hideWindow();
	}

	/// <summary>
	/// Receives the zero-based choice index, or -1 when the dialog was dismissed.
	/// </summary>
	public delegate void dlgResult(int resid);
}
