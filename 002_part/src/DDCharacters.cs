/*
 * Lays the character cards out in a row and keeps the map from character id to CharacterView.
 * connectPartyToUI must run first: it binds child cards to the members of each party part in
 * order, keys spare cards with negative ids, then lays them out. The static helpers go through the
 * single instance stored in Start. Dropping a card calls sortToX, which reorders the active
 * party's list and lays out every card again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PRIVIVAN.Model;

public class DDCharacters : MonoBehaviour {
	public float width = 87f;
	public float spacing = 10f;
	public float spacingnpc = 30f;
	public float zSortStepping = 10f;

	public float fixedTop;
	public float deltaX; //for correct x pos calc when gameObject has transform values

	Dictionary<int,CharacterView> cvl;

	Party cp;
	
	/// <summary>
	/// While true, cards ignore drag input.
	/// </summary>
	public static bool lockDrag = false;

	static DDCharacters mInst = null;
	
	void Start () {
		mInst=this;
	}

	/// <summary>
	/// Active party members come first, then the members of each other part, with x stepping by
	/// width+spacing and z by zSortStepping from -80; with the defaults that gives x 0, 97, 194 at
	/// z -80, -70, -60. Every character must have a key in cvl.
	/// </summary>
	void reorga() {
		float currx = 0f;
		float currz = -80f;
		for(int charid=0;charid<cp.ap.character.Count;charid++) {
			PlayerCharacter pc = cp.ap.character[charid];
			cvl[pc.id].moveTo(new Vector3(currx,fixedTop,currz));
			currx+=width+spacing;
			currz+=zSortStepping;
		}
		for(int partyid=0;partyid<cp.partypart.Count;partyid++) {
			if(cp.activeParty==partyid) continue;
			List<PlayerCharacter> chars = cp.partypart[partyid].character;
			for(int charid=0;charid<chars.Count;charid++) {
				cvl[chars[charid].id].moveTo(new Vector3(currx,fixedTop,currz));
				currx+=width+spacing;
				currz+=zSortStepping;
			}
		}
		updateCharacterView();
	}

	public static void reorganizeDDChars() {
		mInst.reorga();
	}

	public void connectPartyToUI(Party p) {
		cp = p;
		
		List<CharacterView> cvlist = new List<CharacterView>(gameObject.GetComponentsInChildren<CharacterView>(true));
		
		cvl = new Dictionary<int, CharacterView>();
		// Hands child views out in order across the party parts. Leftover views get keys -2, -3
		// and so on (-1 is no hero to the camp), passing over the ids of the heroes, who took theirs from such a key.
		int partIndex=0;
		int memberIndex=0;
		int npcid = -2;
		for(int viewid = 0;viewid<cvlist.Count;viewid++) {
			// Moves on to the next part once the current part's members are used up.
			if(cp.partypart.Count>partIndex&&cp.partypart[partIndex].character.Count<=memberIndex) {
				partIndex++;
				memberIndex=0;
			}
			if(cp.partypart.Count<=partIndex||cp.partypart[partIndex].character.Count<=memberIndex) {
				cvlist[viewid].basechar=null;
				while(cvl.ContainsKey(npcid)) npcid--;
				cvl.Add(npcid,cvlist[viewid]);
				npcid--;
			}else{
				cvlist[viewid].basechar=cp.partypart[partIndex].character[memberIndex];
				cvl.Add(cvlist[viewid].basechar.id,cvlist[viewid]);
			}
			memberIndex++;
		}
		reorga();
	}
	
	public static void updateCharacterView(bool forcepic=false) {
		foreach(CharacterView cv in mInst.cvl.Values) {
			cv.updateView(forcepic);
		}
	}
	
	public static void setPartyEditMode(bool activate) {
		foreach(CharacterView cv in mInst.cvl.Values) {
			// Companions never show the party-edit marker.
			if(cv.basechar!=null && cv.basechar.isCompanion==false)
				cv.setPEMode(activate);
			else
				cv.setPEMode(false);
		}
	}
	
	public static List<CharacterView> charViewList {
		// Returns a copy, so callers changing the list leave cvl untouched.
		get{ return new List<CharacterView>(mInst.cvl.Values); }
	}

	public static void AddCharacter(PlayerCharacter pc) {
		if(pc==null) return;
		try{
			MCP.cp.addCharacter(pc); //does throw exception if char exists
			// The first free card in enumeration order takes the character, and the character's id
			// becomes that card's key so later lookups in cvl find it.
			foreach(int k in mInst.cvl.Keys) {
				if(mInst.cvl[k].basechar==null) {
					mInst.cvl[k].basechar=pc;
					pc.id = k;
					mInst.cvl[k].updateView();
					mInst.cvl[k].setPEMode(true);
					mInst.reorga();
					break;
				}
			}
		}catch(RPGException e) {
			Messagebox.showWarn(e.Message);
		}
	}

	void sortToXPos(int charid,float xpos) {
		//currently only works within own party
		
		xpos+=deltaX; //adjust for fixed deltas

		int newpos = 0;

		// The slot is floor(x / (width+spacing)) inside the row, the last index beyond it, and 0
		// at or below 0; e.g. with 4 members and a step of 97, x 150 gives slot 1 and x 300 gives
		// slot 3.
		if(xpos>0 && xpos<(cp.ap.character.Count-1)*(width+spacing)-1f) {
			newpos = Mathf.FloorToInt(xpos/(width+spacing));
		}else if(xpos>0) {
			newpos = cp.ap.character.Count-1;
		}

		int currpos = cp.ap.character.IndexOf(cvl[charid].basechar);

		if(newpos!=currpos) {
			cp.ap.character.RemoveAt(currpos);
			List<PlayerCharacter> newchars = new List<PlayerCharacter>(cp.ap.character.Count+1);
			// Rebuilds the list without the moved character and inserts it when j reaches newpos,
			// without advancing j; moving A from 0 to 2 in A,B,C,D gives B,C,A,D, and a newpos
			// equal to the shortened count appends it after the loop.
			int j = 0;
			while(j<cp.ap.character.Count) {
				if(newpos==j) {
					newchars.Add(cvl[charid].basechar);
					newpos=-1; //ignore
				}else{
					newchars.Add(cp.ap.character[j++]);
				}
			}
			if(newpos!=-1) {
				newchars.Add(cvl[charid].basechar);
			}
			cp.ap.character=newchars;
		}
		reorga();
	}
	
	public static void sortToX(int charid,float xpos) {
		mInst.sortToXPos(charid,xpos);
	}
}
