/*
 * Shows one party member as a draggable portrait card with name, picture, health and magic bars,
 * status-effect icons and tooltips. Cards for characters outside the active party are dimmed.
 * DDCharacters owns the cards, assigns basechar and calls updateView to redraw them. Dragging a
 * card and releasing it hands the card's local x to DDCharacters.sortToX, which reorders the
 * active party. A click either toggles the character in CharChoiceBox while that box is active or
 * opens the character through MCP, and removal from the party asks for confirmation and can save
 * the character first.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using PRIVIVAN.Model;

public class CharacterView : CSDragDropItem
{
	public UILabel cname;
	public UITexture charimg;
	public UIFilledSprite health;
	public UIFilledSprite magic;
	public UIPanel charfg;
	public UIPanel charhl;
	public GameObject peMode;

	public GameObject charbgover;

	public UISprite statDead;
	public UISprite[] statDisplay;
	/// <summary>
	/// Tooltip text per status slot, sized in Awake to match statDisplay, filled by updateView in
	/// slot order and read by OnStatTooltip.
	/// </summary>
	string[] statTooltip;

	/// <summary>
	/// When set, updateView clears the card if it has no character; it is set after a removal or a
	/// failed refresh.
	/// </summary>
	public bool dirty = true;
	
	private PlayerCharacter _basechar;
	
	/// <summary>
	/// The charpic of the texture last assigned, so updateView reloads the picture only when it
	/// changes or forcepic is passed.
	/// </summary>
	private string curpic = string.Empty;
	
	private UICraftyColorTint tint;
	
	public PlayerCharacter basechar {
		get { return _basechar; }
		set { _basechar = value; }
	}
	
	/// <summary>
	/// Local z given to the card when a drag starts.
	/// </summary>
	public float dragdropZ = -100f;
	
	void Awake()
	{
		tint = GetComponent<UICraftyColorTint>();
		mTrans = transform;
		statTooltip = new string[statDisplay.Length];
	}
	
	public bool highlight {
		get{ return charhl.gameObject.activeSelf; }
		set {
			NGUITools.SetActive(charhl.gameObject,value);
		}
	}
	public bool namehighlight {
		get{ return tint.tint; }
		set { tint.tint = value; }
	}

	public void moveTo(Vector3 pos) {
		TweenPosition.Begin(gameObject,0.5f,pos);
	}

	public void OnTooltip(bool isIn) {
		if(basechar!=null) {
			if(isIn) {
				string body = string.Empty;
				// While the choice box is active its text replaces the default; an empty result
				// falls back to current and maximum LE and AE lines such as "LE: 12 / 30".
				if(CharChoiceBox.isActive) {
					body=CharChoiceBox.getFoData(basechar);
				}
				if(body==string.Empty) {
					body+="LE: "+basechar.attr("cLE")+" / "+basechar.attr("LE")+"\n";
					body+="AE: "+basechar.attr("cAE")+" / "+basechar.attr("AE")+"\n";
				}

				Vector3 pos = this.gameObject.transform.position;

				// Shifts the tooltip anchor 0.03 world units up from the card's position.
				pos.y+=0.03f;
				UICraftyTooltip.ShowText(basechar.longname.ToUpper(),body,pos);
			}else{
				UICraftyTooltip.ShowText(null,string.Empty);
			}
		}
	}

	protected override void OnDrag(Vector2 delta) {
		// A drag starts only for touch id -1, while DDCharacters.lockDrag is off and the character
		// belongs to the active party; after that, each call moves the card by the drag delta.
		if(UICamera.currentTouchID==-1) {
			if(!DDCharacters.lockDrag) {
				if(!mIsDragging) {
					if(basechar!=null) {
						if(MCP.cp.ap.character.Contains(basechar)) {
							mIsDragging = true;
							mParent = mTrans.parent;
							Vector3 localpos = mTrans.localPosition;
							localpos.z = dragdropZ;
							mTrans.localPosition = localpos;
							mTrans.BroadcastMessage("CheckParent",SendMessageOptions.DontRequireReceiver);
						}
					}
				}else
				    mTrans.localPosition += (Vector3)delta;
			}
		}
	}

	protected override void Drop()  {
		// Passes the card's local x so DDCharacters can pick the new slot and lay out every card
		// again.
		DDCharacters.sortToX(basechar.id,mTrans.localPosition.x);
	}

	public void OnClick() {
		if(CharChoiceBox.isActive) {
			CharChoiceBox.toggleSelection(basechar);
		}else{
			MCP.ShowCharacter(basechar);
		}
	}
	
	
	
	public void updateView(bool forcepic=false) {
		//if no character - reset to default
		if(basechar!=null) {
			NGUITools.SetActive(charfg.gameObject,true);
			NGUITools.SetActive(charimg.gameObject,true);

			// Characters outside the active party are drawn at quarter opacity.
			if(MCP.cp.ap.character.IndexOf(basechar)==-1) {
				charfg.alpha = 0.25f;
				charimg.alpha = 0.25f;
				cname.alpha = 0.25f;
			}else{
				charfg.alpha = 1f;
				charimg.alpha = 1f;
				cname.alpha = 1f;
			}

			try{
				cname.text = basechar.shortname.ToUpper();
				if(curpic != basechar.charpic || forcepic) {
					//load picture
					charimg.mainTexture = basechar.charpicTex;
					curpic = basechar.charpic;
				}

				int leM = basechar.attr("LE");
				int aeM = basechar.attr("AE");

				// Each bar shows current over maximum, e.g. cLE 15 of LE 30 fills 0.5; a maximum
				// of 0 or less empties the bar instead of dividing by it.
				if(leM>0) health.fillAmount = basechar.attr("cLE")*1f/leM;
				else health.fillAmount = 0f;
				if(aeM>0) magic.fillAmount = basechar.attr("cAE")*1f/aeM;
				else magic.fillAmount = 0f;

				NGUITools.SetActive(statDead.gameObject,false);
				foreach(UISprite dsp in statDisplay) {
					NGUITools.SetActive(dsp.gameObject,false);
				}
				// Visible effects are grouped by display type, so icons fill slots in display-type
				// order with one slot per type, however many effects share it.
				SortedDictionary<DurableEffectBase.DisplayType,List<string>> effectsByType = new SortedDictionary<DurableEffectBase.DisplayType, List<string>>();
				foreach(DurableEffect d in basechar.durableEffect) {
					if(!d.hidden) {
						// The dead marker is separate from the slot icons, and a hidden dead
						// effect does not show it.
						if(d.intname=="dead") NGUITools.SetActive(statDead.gameObject,true);

						if(!effectsByType.ContainsKey(d.disptype)) effectsByType.Add(d.disptype,new List<string>());
						effectsByType[d.disptype].Add(d.langid);
					}
				}

				int cid = 0;
				foreach(DurableEffectBase.DisplayType type in effectsByType.Keys) {
					NGUITools.SetActive(statDisplay[cid].gameObject,true);
					statDisplay[cid].spriteName = string.Format("state_{0}",type.ToString());
					string tooltipstring = string.Empty;
					foreach(string loca in effectsByType[type]) {
						tooltipstring+=CraftyLocalization.Loca(loca)+", ";
					}
					// Drops the trailing ", " so two effects read "A, B"; each list holds at least
					// one entry, so the string is never shorter than two characters.
					statTooltip[cid]=tooltipstring.Substring(0, tooltipstring.Length-2);
					cid++;
				}
				// Level-up takes the next slot after the effect types.
				if(basechar.levelupAvailable) {
					statTooltip[cid] = CraftyLocalization.Loca("chartext_levelup",basechar.shortname);
					statDisplay[cid].spriteName = "state_levelup";
					NGUITools.SetActive(statDisplay[cid].gameObject,true);
					cid++;
				}
			}catch(Exception e) {
				Debug.LogWarning("had exception on basechar access, reevaluating: "+e.ToString());
				basechar = null;
				dirty = true;
				updateView();
			}
		}else{
			if(dirty) {
				cname.text = string.Empty;
				NGUITools.SetActive(charfg.gameObject,false);
				NGUITools.SetActive(charimg.gameObject,false);
				NGUITools.SetActive(charbgover,false);
				NGUITools.SetActive(peMode,false);
			}
		}
		
	}
	
	protected override void OnPress(bool isPressed)
	{
		bool wasDragging = mIsDragging;
		mIsDragging = false;
		// The card's collider is off while pressed and on again when released; a release that ends
		// a drag triggers Drop.
		Collider col = collider;
		if (col != null) col.enabled = !isPressed;

		if (!isPressed && wasDragging)
		{
			Drop();
		}
	}
	
	public void setPEMode(bool activate) {
		// The party-edit marker can show only for characters in the active party.
		if(MCP.cp.ap.character.IndexOf(basechar)!=-1) {
			NGUITools.SetActive(peMode,activate);
		}else{
			NGUITools.SetActive(peMode,false);
		}
	}
	
	public void PartyRemove() {
		// Confirming saves first and removes only if the save succeeded, telling the load screen a
		// file was written; declining removes without saving.
		Confirmbox.askWarning(CraftyLocalization.Loca("chartext_remove",basechar.shortname),delegate(bool ok) {
			if(ok) {
				if(PartySave()) {
					executeRemove(true);
				}
			}else{
				executeRemove();
			}
		});
	}

	void executeRemove(bool file=false) {
		MCP.cp.ap.removeCharacter(basechar);
		basechar = null;
		dirty=true;
		updateView();
		if(CharLoadScreen.mInst!=null && CharLoadScreen.mInst.visible) {
			CharLoadScreen.mInst.refreshCharacterContent(file);
		}
	}
	 
	/// <summary>
	/// Returns true after a successful save; an RPGException is shown as a warning and yields
	/// false, while other exceptions propagate.
	/// </summary>
	public bool PartySave() {
		try{
			basechar.saveCharacter();
			Messagebox.show(CraftyLocalization.Loca("chartext_saved",basechar.shortname));
			CharLoadScreen.refresh();
			return true;
		}catch(RPGException e) {
			Messagebox.showWarn(e.Message);
		}

		return false;
	}

	public void OnStatTooltip(ForwardEvent.Container cnt) {
		if(!cnt.bvalue) {
			UICraftyTooltip.ShowText(null,string.Empty);
		}else{
			int statIndex = -1;
			// The sixth character of the sender's name is read as a one-based slot number, so a
			// digit 1 maps to statDisplay[0]; a non-digit or out-of-range slot shows nothing.
			if(int.TryParse(cnt.sender.name.Substring(5,1),out statIndex)) {
				statIndex --;
				if(statIndex<0 || statIndex>=statDisplay.Length) return;
				UICraftyTooltip.ShowText(CraftyLocalization.Loca("chartext_"+statDisplay[statIndex].spriteName),statTooltip[statIndex]);
			}
		}
		
	}
}
