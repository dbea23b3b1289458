/*
 * Randomly builds a battle character's look by switching on one or more objects in each body slot
 * list, choosing materials, and checking the result. generate draws every slot with
 * UnityEngine.Random and picks materials. generateWithSanity and generateWithSanityAndForced
 * repeat that until sanityCheck accepts the pairing rules, and the latter first restores named
 * objects. serializeSetup records the names of switched-on objects, and setHero feeds such names
 * back before placing weapon and shield objects taken from the per-class lists that Awake maps
 * into objectrep. Slots and forced items are matched by GameObject name, not by reference.
 */
using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN.Model;
using PRIVIVAN;
 
[ExecuteInEditMode]
public class BattleCharAccessory : MonoBehaviour {
	/* either */
	/* 1st */
	public List<GameObject> body; // guaranteed 1
	public List<GameObject> head; // guaranteed 1
	
	public List<GameObject> hat; // possibly 0
	
	/* 2nd */
	public List<GameObject> shoulders; // guaranteed 1
	public List<GameObject> leftArm; // guaranteed 1
	public List<GameObject> leftHand; // guaranteed 1
	
	public List<GameObject> rightArm; // guaranteed 1
	public List<GameObject> rightHand; // guaranteed 1
	
	public List<GameObject> leftFoot; // possibly 2
	public List<GameObject> rightFoot;
	
	public List<GameObject> leftLeg; // guaranteed 1
	public List<GameObject> rightLeg; // guaranteed 1
	
	public List<GameObject> groin; // possibly 1
	public AccessoryType groinCount;
	
	public List<GameObject> chest; // possibly 1
	public AccessoryType chestCount;
	
	public List<GameObject> back; //possibly 1
	public AccessoryType backCount;
	
	public List<GameObject> special;
	/// <summary>
	/// Each ...Count field is the AccessoryType that generate hands to generateFromList for the
	/// list above it; the other body-part lists always use exactSingle.
	/// </summary>
	public AccessoryType specialCount = AccessoryType.twoToNone;
	
	/* material list */
	public Material[] mainmats; // list of main textures (maykka, cadhar, skin) to choose...
	public string mainmatstag;  // ... with this tag
	public Material[] weapmats; // list of weap textures to choose
	public string weapmatstag;  // with this tag
	
	/* required constructs */
	public bool regenNow; // inspector trigger
	
	/* allow shield with any weapon class, set to false for jav, br, and other ranged */
	public bool hasShield = false;
	
	/* allow weapon in right hand */
	public bool hasWeapon = true;
	
	/* sanity checks */
	public List<GameObject> nogoA;
	/// <summary>
	/// Paired by index with nogoA: a layout is rejected when both entries at the same index are
	/// active in the hierarchy.
	/// </summary>
	public List<GameObject> nogoB;
	public List<GameObject> mustA;
	/// <summary>
	/// Paired by index with mustA: whenever mustA[i] is active in the hierarchy, mustB[i] must be
	/// active too.
	/// </summary>
	public List<GameObject> mustB;
	
	/* weapons */
	public List<GameObject> hiebwaffen;
	public List<GameObject> stichwaffen;
	public List<GameObject> schwerter;
	public List<GameObject> aexte;
	public List<GameObject> speere;
	public List<GameObject> zweihaender;
	public List<GameObject> schusswaffen;
	public List<GameObject> wurfwaffen;
	public List<GameObject> zauberstaebe;
	public List<GameObject> schilde;
	
	/// <summary>
	/// Class that setItem uses when an item's dispclass does not parse or names a class whose list
	/// is empty.
	/// </summary>
	public ItemClass fallbackClass;
	
	/// <summary>
	/// Maps each ItemClass to its weapon list. It is filled in Awake, so setItem needs Awake to
	/// have run first.
	/// </summary>
	private Dictionary<ItemClass, List<GameObject>> objectrep;
	
	void Awake() {
		objectrep = new Dictionary<ItemClass, List<GameObject>>(10);
		objectrep.Add(ItemClass.hiebwaffen, hiebwaffen);
		objectrep.Add(ItemClass.stichwaffen, stichwaffen);
		objectrep.Add(ItemClass.schwerter, schwerter);
		objectrep.Add(ItemClass.aexte, aexte);
		objectrep.Add(ItemClass.speere, speere);
		objectrep.Add(ItemClass.zweihaender, zweihaender);
		objectrep.Add(ItemClass.schusswaffen, schusswaffen);
		objectrep.Add(ItemClass.wurfwaffen, wurfwaffen);
		objectrep.Add(ItemClass.zauberstaebe, zauberstaebe);
		objectrep.Add(ItemClass.schilde, schilde);
	}

	/// <summary>
	/// Because the component also runs in edit mode, ticking regenNow in the inspector rerolls the
	/// look. The flag is cleared first so the reroll fires a single time.
	/// </summary>
	private void LateUpdate() {
		if (regenNow == true) {
			regenNow = false;
			generateWithSanity();
		}
	}

	private List<string> getActivated(List<GameObject> lst) {
		// activegameObject is false if some ancestor in the hierarchy is false! beware! quirk!
		List<string> ret = new List<string>();
		foreach (GameObject go in lst) {
			if (go.activeSelf == true) {
				ret.Add(go.name);
			}
		}
		return ret;
	}

	/// <summary>
	/// Activates the chosen entries of lst and deactivates all others. genCustomA and genCustomB
	/// hold up to two chosen indices, and -1 means no pick. Random.Range with ints excludes the
	/// upper bound, so Range(-1, 3) yields -1, 0, 1 or 2, and a three-entry singleOrNone list shows
	/// nothing one time in four. An empty list becomes none and touches nothing.
	/// </summary>
	private void generateFromList(List<GameObject> lst, AccessoryType cnt = AccessoryType.exactSingle, GameObject forceItem = null) {
		int genCustomA = -1;
		int genCustomB = -1;
		try {
			if (lst.Count == 0) { // unityexception here if null
				cnt = AccessoryType.none;
			}
		}
		catch (UnityEngine.UnassignedReferenceException ure) {
			cnt = AccessoryType.none;
		}
		/* if we request a forceItem, fill in one slot and demand the other from the rest of the list*/
		if (cnt != AccessoryType.none && forceItem != null) {
			// search for item in lst
			for (int i = 0; i < lst.Count; i++) {
				if (forceItem.name == lst[i].name) {
					genCustomB = i; // set our item first, so changing cnt from twoToOne is possible
					break;
				}
			}
			// Once the forced item is found it takes slot B, and the remaining count drops by one.
			// exactSingle becomes none, so only the forced entry stays active; twoToNone becomes
			// singleOrNone, so one more entry may join it. If the name is not in lst, cnt is left
			// unchanged.
			if (genCustomB != -1) {
				if (cnt == AccessoryType.exactSingle || cnt == AccessoryType.singleOrNone) {
					cnt = AccessoryType.none;
				}
				else if (cnt == AccessoryType.twoToNone) {
					cnt = AccessoryType.singleOrNone;
				}
				else {
					cnt = AccessoryType.exactSingle;
				}
			}
		}
		/* choose a custom item from the list */
		if (cnt == AccessoryType.exactSingle) {
			genCustomA = Random.Range(0, lst.Count);
		}
		else if (cnt == AccessoryType.singleOrNone) {
			genCustomA = Random.Range(-1, lst.Count);// js port: nextCustomizeAccessoryElem
		}
		else if(cnt == AccessoryType.twoToOne || cnt == AccessoryType.twoToNone) {
			// twoToNone may also draw -1 for the first pick, so it shows two, one or no item.
			genCustomA = Random.Range(cnt == AccessoryType.twoToNone ? -1 : 0, lst.Count);
			// Slot B ends as -1 or as any index other than A. With a single entry it is not drawn
			// and stays -1.
			if (lst.Count > 1) {
				do {
					genCustomB = Random.Range(-1, lst.Count);
				}
				while (genCustomB == genCustomA && genCustomB != -1);
			}
		}
		// Null entries are skipped, and every other entry is switched on only if its index matches
		// A or B.
		for (int i = 0; i < lst.Count; i++) {
			if (lst[i] != null) {
				lst[i].SetActive(i == genCustomA || i == genCustomB);
			}
		}
	}

	/// <summary>
	/// Compares by name, so a list holding a different object with the same name also counts as a
	/// match.
	/// </summary>
	bool itemInList(List<GameObject> lst, GameObject finder) {
		try {
			foreach (GameObject go in lst) {
				if (go != null && go.name == finder.name) {
					return true;
				}
			}
		}
		catch (UnityEngine.UnassignedReferenceException ure) {
		}
		return false;
	}

	void setItemOfList(List<GameObject> lst, GameObject setter) {
		for (int i = 0; i < lst.Count; i++) {
			if (lst[i] != null) {
				// A null setter switches every entry off. Otherwise all entries bearing the
				// setter's name are switched on, which lets an object from a weapon list select
				// the like-named object in a hand slot.
				lst[i].SetActive(setter != null && lst[i].name == setter.name);	
			}
		}
	}
	
	/// <summary>
	/// Slots are searched in a fixed order and the first one holding a like-named object wins, so a
	/// name used in two slots always resolves to the earlier slot.
	/// </summary>
	List<GameObject> findListForItem(GameObject finder) {
		if (itemInList(body, finder)) { return body; }
		if (itemInList(head, finder)) { return head; }
		if (itemInList(hat, finder)) { return hat; }
		if (itemInList(shoulders, finder)) { return shoulders; }
		if (itemInList(leftArm, finder)) { return leftArm; }
		if (itemInList(leftHand, finder)) { return leftHand; }
		if (itemInList(rightArm, finder)) { return rightArm; }
		if (itemInList(rightHand, finder)) { return rightHand; }
		if (itemInList(leftFoot, finder)) { return leftFoot; }
		if (itemInList(rightFoot, finder)) { return rightFoot; }
		if (itemInList(leftLeg, finder)) { return leftLeg; }
		if (itemInList(rightLeg, finder)) { return rightLeg; }
		if (itemInList(groin, finder)) { return groin; }
		if (itemInList(chest, finder)) { return chest; }
		if (itemInList(back, finder)) { return back; }
		if (itemInList(special, finder)) { return special; }
		return null;
	}
	
	GameObject itemNameInList(List<GameObject> lst, string finder) {
		try {
			foreach (GameObject go in lst) {
				if (go != null && go.name == finder) {
					return go;
				}
			}
		}
		catch (UnityEngine.UnassignedReferenceException ure) {
		}
		return null;
	}
	
	/// <summary>
	/// Uses the same slot order as findListForItem but returns the object itself for a stored name.
	/// </summary>
	GameObject findItemByName(string finder) {
		GameObject ret;
		if ((ret = itemNameInList(body, finder)) != null) { return ret; }
		if ((ret = itemNameInList(head, finder)) != null) { return ret; }
		if ((ret = itemNameInList(hat, finder)) != null) { return ret; }
		if ((ret = itemNameInList(shoulders, finder)) != null) { return ret; }
		if ((ret = itemNameInList(leftArm, finder)) != null) { return ret; }
		if ((ret = itemNameInList(leftHand, finder)) != null) { return ret; }
		if ((ret = itemNameInList(rightArm, finder)) != null) { return ret; }
		if ((ret = itemNameInList(rightHand, finder)) != null) { return ret; }
		if ((ret = itemNameInList(leftFoot, finder)) != null) { return ret; }
		if ((ret = itemNameInList(rightFoot, finder)) != null) { return ret; }
		if ((ret = itemNameInList(leftLeg, finder)) != null) { return ret; }
		if ((ret = itemNameInList(rightLeg, finder)) != null) { return ret; }
		if ((ret = itemNameInList(groin, finder)) != null) { return ret; }
		if ((ret = itemNameInList(chest, finder)) != null) { return ret; }
		if ((ret = itemNameInList(back, finder)) != null) { return ret; }
		if ((ret = itemNameInList(special, finder)) != null) { return ret; }
		return null;
	}

	/// <summary>
	/// Returns false to make the callers draw again. nogoB and mustB are read at the same indices
	/// as their A lists, and these checks use activeInHierarchy. Only after both checks pass are
	/// the hand slots cleared when hasShield or hasWeapon is off, so a rejected layout is never
	/// altered here.
	/// </summary>
	private bool sanityCheck() {
		// abort if nogos match
		for (int i = 0; i < nogoA.Count; i++) {
			if (nogoA[i].activeInHierarchy == true && nogoB[i].activeInHierarchy == true) {
				return false;
			}
		}
		// abort if musts dont match
		for (int i = 0; i < mustA.Count; i++) {
			if (mustA[i].activeInHierarchy == true && mustB[i].activeInHierarchy == false) {
				return false;
			}
		}
		if (!hasShield) {
			foreach (GameObject go in leftHand) {
				if (go != null) {
					go.SetActive(false);
				}
			}
		}
		if (!hasWeapon) {
			foreach (GameObject go in rightHand) {
				if (go != null) {
					go.SetActive(false);
				}
			}
		}
		return true;
	}

	void setFromList(List<GameObject> lst, GameObject which) {
	}
	
	/// <summary>
	/// A seed other than -1 makes the whole draw repeatable, including both material picks, and the
	/// previous global seed is put back afterwards. With -1 the ongoing random sequence is used and
	/// nothing is restored.
	/// </summary>
	public void generate(System.Int32 randseed = -1) {
		System.Int32 seedsave = Random.seed;
		if (randseed != -1) { Random.seed = randseed; }

		generateFromList(body, AccessoryType.exactSingle);
		generateFromList(head, AccessoryType.exactSingle);
		generateFromList(hat, AccessoryType.exactSingle); // 0, 1
		generateFromList(shoulders, AccessoryType.exactSingle);
		generateFromList(leftArm, AccessoryType.exactSingle);
		generateFromList(leftHand, AccessoryType.exactSingle);
		generateFromList(rightArm, AccessoryType.exactSingle);
		generateFromList(rightHand, AccessoryType.exactSingle);
		generateFromList(leftFoot, AccessoryType.exactSingle); // 2
		generateFromList(rightFoot, AccessoryType.exactSingle);
		generateFromList(leftLeg, AccessoryType.exactSingle);
		generateFromList(rightLeg, AccessoryType.exactSingle);
		generateFromList(groin, groinCount); // 0, 1
		generateFromList(chest, chestCount); // 0, 1
		generateFromList(back, backCount); // 0, 1
		generateFromList(special, specialCount); // 0, 2

		// set textures
		chooseTexture(mainmats, mainmatstag);
		chooseTexture(weapmats, weapmatstag);

		if (randseed != -1) { Random.seed = seedsave; }
	}

	/// <summary>
	/// Draws one material from mats and applies it to renderers tagged filter. An empty array
	/// leaves materials unchanged and consumes no random number.
	/// </summary>
	private void chooseTexture(Material[] mats, string filter) {
		if (mats.Length > 0) {
			setMatsTexture(mats[Random.Range(0, mats.Length)], filter);
		}
	}

	private void setMatsTexture(Material mset, string filter) {
		// GetComponentsInChildren without its includeInactive argument skips inactive objects, so
		// accessories that are switched off at this point keep their old material. Assigning
		// .material gives each renderer its own material instance.
		MeshRenderer[] mrends = gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer mrend in mrends) {
			if (mrend.tag == filter) {
				mrend.material = mset;
			}
		}
		SkinnedMeshRenderer[] smrends = GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer smrend in smrends) {
			if (smrend.tag == filter) {
				smrend.material = mset;
			}
		}
	}
		
	/// <summary>
	/// Draws complete new layouts until sanityCheck accepts one, and each rejected attempt is
	/// simply replaced.
	/// </summary>
	public void generateWithSanity() {
		do {
			generate();
		}
		while (sanityCheck() == false);
	}
	
	/// <summary>
	/// After each draw, every stored name that resolves to an object not active in the hierarchy is
	/// redrawn in its slot with that object forced. Under exactSingle this leaves the object as the
	/// slot's only active entry. Names that no slot holds are ignored. The sanity check then runs
	/// on the combined result.
	/// </summary>
	public void generateWithSanityAndForced(string[] forcedlist) {
		do {
			generate();
			foreach (string findme in forcedlist) {
				GameObject forced = findItemByName(findme);
				if (forced != null && forced.activeInHierarchy == false) {
					List<GameObject> lst = findListForItem(forced);
					if (lst != null) {
						generateFromList(lst, AccessoryType.exactSingle, forced);
					}
				}
			}
		}
		while (sanityCheck() == false);
	}

	/// <summary>
	/// A null item clears the slot. Otherwise the slot entry named by prefdisp is preferred.
	/// Failing that, dispclass picks a weapon list and itemrep chooses an entry by remainder, so
	/// itemrep 7 over a three-entry list gives index 1, and that entry's name then selects the slot
	/// entry. If neither string leads to a choice, the slot keeps whatever generation chose.
	/// </summary>
	private void setItem(Item i, List<GameObject> lst) {
		if (i == null) {
			setItemOfList(lst, null);
		}
		else {
			bool usedprefdisplay = false;
		
			if (i.baseitem.prefdisp != string.Empty) {
				GameObject prefdisp = null;
				foreach (GameObject go in lst) {
					if (go.name == i.baseitem.prefdisp) {
						prefdisp = go;
						break;
					}
				}
				if (prefdisp != null) {
					usedprefdisplay = true;
					setItemOfList(lst, prefdisp);
				}
			}
			if (!usedprefdisplay) {
				if (i.baseitem.dispclass != string.Empty) {
					ItemClass itclass = fallbackClass;
					try {
						// A name that ItemClass lacks throws, and the exception is swallowed,
						// leaving fallbackClass in place.
						itclass = (ItemClass)ItemClass.Parse(typeof(ItemClass), i.baseitem.dispclass);
						if (objectrep[itclass].Count == 0) {
							itclass = fallbackClass;
						}
					}
					catch (System.Exception) {
					}
					List<GameObject> itemlst = objectrep[itclass];
					if (itemlst.Count > 0) {
						setItemOfList(lst, itemlst[i.itemrep % itemlst.Count]);
					}
					else {
						setItemOfList(lst, null);
						Debug.LogWarning("Failed to set Object of Class " + itclass.ToString() + ", objectrep list empty", this);
					}
				}
			}
		}
	}
	
	public void setHero(Item weap, Item shld, List<string> look) {
		// The body is the look stored with the hero (serializeSetup), the rest drawn anew; the hand
		// slots are then overwritten by the hero's actual items.
		generateWithSanityAndForced(look.ToArray());
		// set body material
		chooseTexture(mainmats, mainmatstag);
		// This second material draw replaces the one made during generation. The weapon slot is
		// set after the sanity loop has finished, so hasWeapon does not clear it afterwards.
		setItem(weap, rightHand);
		// jsversion
		// only ArmorDefinition is allowed in shield slot, non-valid is ignored?
		if (shld != null) {
			// A shield whose base definition is not an ArmorDefinition is treated as no shield,
			// which clears the left hand.
			if (!(shld.baseitem is ArmorDefinition)) {
				shld = null;
			}
		}
		setItem(shld, leftHand);
	}
	
	private int getTextureId(Material[] list, string filter) {
		return 0;
	}


	/// <summary>
	/// Lists the names of entries whose own active flag is set, slot by slot, in the same order
	/// that findItemByName searches. setHero can pass this list back to rebuild the same
	/// accessories.
	/// </summary>
	public PlayerCharacter.BCAData serializeSetup() {
		PlayerCharacter.BCAData ret = new PlayerCharacter.BCAData();
		ret.acc.AddRange(getActivated(body));
		ret.acc.AddRange(getActivated(head));
		ret.acc.AddRange(getActivated(hat));
		ret.acc.AddRange(getActivated(shoulders));
		ret.acc.AddRange(getActivated(leftArm));
		ret.acc.AddRange(getActivated(leftHand));
		ret.acc.AddRange(getActivated(rightArm));
		ret.acc.AddRange(getActivated(rightHand));
		ret.acc.AddRange(getActivated(leftFoot));
		ret.acc.AddRange(getActivated(rightFoot));
		ret.acc.AddRange(getActivated(leftLeg));
		ret.acc.AddRange(getActivated(rightLeg));
		ret.acc.AddRange(getActivated(groin));
		ret.acc.AddRange(getActivated(chest));
		ret.acc.AddRange(getActivated(back));
		ret.acc.AddRange(getActivated(special));
		return ret;
	}
}
