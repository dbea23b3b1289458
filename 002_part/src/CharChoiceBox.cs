/*
 * A singleton popup that asks the player to pick one party character or several, and reports the
 * pick through a callback. The static showSingle and showMulti calls go to the instance that Start
 * registered. That instance shows the panel, locks party movement and character dragging, and then
 * takes clicks through toggleSelection. In single mode a valid click closes the box and calls the
 * callback at once; in multi mode clicks toggle highlighted picks up to a limit until
 * confirmSelection hands them over. Every show clears the static flyover settings that getFoData
 * uses for tooltip text, so they have to be set after showing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;

public class CharChoiceBox : MonoBehaviour {
	public UILabel choiceText;
	public UIPanel boxPanel;
	public UICraftyImageButton okButton;
	private UIAnchor pnla;
	
	private CallbackSingle phonehomeSingle;
	private CallbackMulti phonehomeMulti;
	private int maxsel;
	private bool multi;
	/// <summary>
	/// Start assigns this field, and every static member dereferences it, so none of them work
	/// before Start has run.
	/// </summary>
	private static CharChoiceBox mInst;
	
	public delegate void CallbackMulti(List<PlayerCharacter> choice);
	public delegate void CallbackSingle(PlayerCharacter choice);
	
	public delegate string CallbackFlyover(PlayerCharacter pc);
	
	private List<PlayerCharacter> sel;

	private UIAnchor messageAnchor;
	
	void Start() {
		pnla = boxPanel.GetComponent<UIAnchor>();
		messageAnchor = choiceText.GetComponent<UIAnchor>();
		mInst = this;
		sel = new List<PlayerCharacter>();
	}
	
	public static bool isActive {
		get { return mInst.boxPanel.gameObject.activeSelf; }
	}
	
	/// <summary>
	/// Clears the flyover settings, then records the mode and sets the panel's horizontal anchor
	/// offset to -140 with the offset or to 0 without it. It then shows the localized text and
	/// locks movement and dragging until basichide.
	/// </summary>
	private void basicshow(string txt, bool isMulti, bool withoffset = true) {
		foData = null;
		cbFly = null;
		multi = isMulti;
		if (withoffset && pnla != null && pnla.absoluteOffset.x != 140) {
			pnla.absoluteOffset.x = -140;
		} else if (!withoffset && pnla != null && pnla.absoluteOffset.x != 0) {
			pnla.absoluteOffset.x = 0;
		}
		choiceText.text = CraftyLocalization.Loca(txt);
		NGUITools.SetActive(boxPanel.gameObject, true);
		MCP.lockMovement = true;
		DDCharacters.lockDrag = true;
	}
	
	private static string[] foData;
	private static CallbackFlyover cbFly;
	
	/// <summary>
	/// The callback takes priority, and the key list is used only when the callback returns an
	/// empty string. For example, keys {"LE","state"} yield the LE line plus the known effect names
	/// joined by commas. Trim drops the trailing newline.
	/// </summary>
	public static string getFoData(PlayerCharacter pc) {
		if (foData == null && cbFly == null) return String.Empty;
		string stb = String.Empty;
		if (cbFly != null) stb = cbFly(pc);
		if (stb == String.Empty && foData != null) {
			CraftyLocalization cl = CraftyLocalization.instance;
			foreach (string foi in foData) {
				if (foi == "LE" || foi == "AE") {
					// Shows the "c"-prefixed attribute over the plain one; for example cLE = 12
					// and LE = 30 give "...: 12/30".
					stb += String.Format("{0}: {1}/{2}\n", cl.GetAttrib(foi), pc.attr("c"+foi), pc.attr(foi));
				} else if (foi == "state") {
					if (pc.durableEffect.Count > 0) {
						List<string> dl = new List<string>();
						foreach (DurableEffect de in pc.durableEffect) {
							// Only effects marked known are listed, and if none are known no line
							// is added.
							if (de.known) {
								dl.Add(cl.Get(de.langid));							
							}
						}
						if (dl.Count > 0) stb += KGFUtility.JoinToString(dl, ", ")+"\n";
					}
				} else if (pc.attribs.ContainsKey(foi)) {
					stb += String.Format("{0}: {1}\n", cl.GetAttrib(foi), pc.attr(foi));
				} else if (pc.skills.ContainsKey(foi)) {
					stb += String.Format("{0}: {1}\n", cl.Get("text_"+pc.skills[foi].type.langid), pc.skillval(foi));
				} else if (pc.weaponskills.ContainsKey(foi)) {
					stb += String.Format("{0}: {1}/{2}\n", cl.Get("text_"+pc.weaponskills[foi].type.langid), pc.weaponskills[foi].atbonus, pc.weaponskills[foi].pabonus);
				} else if (pc.magicskills.ContainsKey(foi)) {
					stb += String.Format("{0}: {1}\n", cl.Get("text_"+pc.magicskills[foi].type.langid), pc.spellval(foi));
				} else {
					// Keys that match no attribute, skill, weapon skill or magic skill are printed
					// as they are.
					stb += foi + "\n";
				}
			}
		}
		return stb.Trim();
	}
	
	/// <summary>
	/// Ignores null and characters that are not in MCP.cp.ap.character. In multi mode a character
	/// that is already picked can always be removed, while adding stops once maxsel picks are held.
	/// </summary>
	private void toggleSel(PlayerCharacter pc) {
		if (multi) {
			if (pc != null && MCP.cp.ap.character.Contains(pc)) {
				if (sel.Contains(pc)) sel.Remove(pc);
				else if (sel.Count < maxsel)  sel.Add(pc);
			}
			// This runs even for null input, which is how showMultiInst clears the old highlights.
			foreach (CharacterView cv in DDCharacters.charViewList) {
				cv.highlight = sel.Contains(cv.basechar);
			}
		} else { //immediately return if single
			if (pc != null && MCP.cp.ap.character.Contains(pc)) {
				// The box is hidden before the callback runs, so a box reopened from inside the
				// callback stays visible.
				basichide();
				try {
					phonehomeSingle(pc);
				} catch (Exception e) {
					MCP.LogError("Error calling phonehome: "+e.Message);
					Debug.LogException(e);
				}
			}
		}
	}
	
	public static void setFlyoverInfo(params string[] data) {
		foData = data;
	}
	
	public static void setFlyoverCB(CallbackFlyover cbf) {
		cbFly = cbf;
	}
	
	private void basichide() {
		NGUITools.SetActive(boxPanel.gameObject, false);
		MCP.lockMovement = false;
		DDCharacters.lockDrag = false;
	}
	
	/// <summary>
	/// Passes the sel list object itself, which the next showMulti empties. The box is hidden after
	/// the callback, unlike single mode, so a box opened from inside this callback is hidden again.
	/// </summary>
	public void confirmSelection() {
		foreach (CharacterView cv in DDCharacters.charViewList) {
			cv.highlight = false;
		}
		try {
			phonehomeMulti(sel);
		} catch (Exception e) {
			MCP.LogError("Error calling phonehome: "+e.Message);
			Debug.LogException(e);
		}
		basichide();
	}
	
	private void showSingleInst(string txt, CallbackSingle cb, bool withoffset = true) {
		basicshow(txt,false,withoffset);
		NGUITools.SetActive(okButton.gameObject, false);
		maxsel = 1;
		phonehomeSingle = cb;
		messageAnchor.absoluteOffset.y = 0;
	}

	private void showMultiInst(string txt, CallbackMulti cb, int maxNum, bool withoffset = true) {
		basicshow(txt,true,withoffset);
		NGUITools.SetActive(okButton.gameObject, true);
		maxsel = maxNum;
		sel.Clear();
		// A null pick changes nothing and only refreshes highlights against the now empty
		// selection.
		toggleSel(null);
		phonehomeMulti = cb;
		// Multi mode shifts the message vertically by 30, and single mode puts it back to 0.
		messageAnchor.absoluteOffset.y = 30;
	}
	
	public static void showSingle(string txt, CallbackSingle cb, bool withoffset = true) {
		mInst.showSingleInst(txt, cb, withoffset);
	}
	
	public static void showMulti(string txt, CallbackMulti cb, int maxNum, bool withoffset = true) {
		mInst.showMultiInst(txt, cb, maxNum, withoffset);
	}	
	
	public static void toggleSelection(PlayerCharacter pc) {
		mInst.toggleSel(pc);
	}
}
