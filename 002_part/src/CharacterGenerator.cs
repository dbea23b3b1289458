/*
 * Runs the character creation window. It picks a random class, gender, name, portrait and avatar,
 * and rolls base values into a fresh PlayerCharacter. The player then places dice results on seven
 * positive and seven negative attribute entries, can trade points between them, and saves. The
 * entries call back into entryClicked, which drives a state machine held in inRollState,
 * inPosState, attribsToGo and inExchangeState. Every change ends in copyAttributes, which writes
 * entry values into pc, recomputes derived values, refreshes the display and decides whether Save
 * is enabled.
 */
using UnityEngine;
using System.Collections;
using PRIVIVAN;
using PRIVIVAN.Model;
using System.Collections.Generic;
using System.IO;

public class CharacterGenerator: WindowControl {

    private static CharacterGenerator mInst;
    /// <summary>
    /// These attribute codes line up by index with positiveVals and negativeVals and with the
    /// pc.attribs keys, and the loops index the entry arrays by these lengths, so both sizes must
    /// match.
    /// </summary>
    private string[] positiveAttr = new string[] {"MU", "KL", "CH", "FF", "GE", "IN", "KK" };
    private string[] negativeAttr = new string[] {"AG", "HA", "RA", "GG", "TA", "NG", "JZ" };

    public oneEntry[] positiveVals;
    public oneEntry[] negativeVals;
    public UILabel[] baseValues;
    public UILabel[] baseCaptions;

    public UIInput shortName;
    public UIInput longName;
    public UICraftyPopupList classDD;
    public UICraftyImageButton btGender;
    public GameObject rolledTexts;
    public UILabel rollResult;

    public UICraftyImageButton btExchange;
    public UICraftyImageButton btRoll;
    public UICraftyImageButton btSave;
    public UITexture charImage;
    public GameObject vischarParent;
    private GameObject vischar;
    private BattleCharAccessory bca;

    private PlayerCharacter pc;

    private Gender _cGen = Gender.w;
    /// <summary>
    /// Setting the gender relabels the toggle button and then runs OnGenderChange, so a plain
    /// assignment refills the class list, may rename the character and reloads portrait and avatar.
    /// </summary>
    private Gender cGen {
        get {
            return _cGen;
        }
        set {
            _cGen = value;
            btGender.targetLabel.text = CraftyLocalization.Loca("chartext_" + (_cGen == Gender.w ? "fe" : string.Empty) + "male");
            OnGenderChange();
        }
    }

    /// <summary>
    /// Classes in dropdown order, built once by fillClassByGender; cClassIndex indexes this list.
    /// </summary>
    private List<CharacterClass> idToClass;
    private int cClassIndex;
    
    /// <summary>
    /// Set when the user types a name, so later gender changes stop replacing it; regenName clears
    /// it again.
    /// </summary>
    private bool userChangedName;

    private int imageIndex;

    private CharacterClass cClass;


    /// <summary>
    /// Links each entry back to this generator so its clicks reach entryClicked, and registers the
    /// instance that the static show() uses.
    /// </summary>
    private void Start() {
        mInst = this;
        idToClass = new List<CharacterClass>();
        for (int i = 0; i < positiveAttr.Length; i++) {
            positiveVals[i].chargen = this;
        }

        for (int i = 0; i < negativeAttr.Length; i++) {
            negativeVals[i].chargen = this;
        }
    }

    /// <summary>
    /// Gives each entry the attribute code it displays and later passes to entryClicked.
    /// </summary>
    public void OnLocalize() {
        for (int i = 0; i < positiveAttr.Length; i++) {
            positiveVals[i].attribute = positiveAttr[i];
        }

        for (int i = 0; i < negativeAttr.Length; i++) {
            negativeVals[i].attribute = negativeAttr[i];
        }
    }

    public override void closeWindow() {
        hideWindow();
    }

    public void close() {
        closeWindow();
    }

    

    public void OnToggleGender() {
        if (cGen == Gender.m)
            cGen = Gender.w;
        else
            cGen = Gender.m;
    }

    /// <summary>
    /// Closes the load screen first if it is open, then starts a new random character every time
    /// the window opens.
    /// </summary>
    public override void showWindow() {
        if (CharLoadScreen.mInst.visible)
            CharLoadScreen.mInst.closeLoadScreen();
        
        base.showWindow();
        initializeView();
    }

    public static void show() {
        mInst.showWindow();
    }

    /// <summary>
    /// Resets to the unrolled state: all entries 0, only Roll enabled, no exchange running. The
    /// gender assignment already triggers OnGenderChange, and updateClass(true) then rerolls base
    /// values into a new pc.
    /// </summary>
    private void newCharacter() {
        cClassIndex = Random.Range(0, idToClass.Count);
        cGen = Random.Range(0, 2) == 0 ? Gender.m : Gender.w;

        for (int i = 0; i < positiveVals.Length; i++) {
            positiveVals[i].cVal = 0;
        }

        for (int i = 0; i < negativeVals.Length; i++) {
            negativeVals[i].cVal = 0;
        }

        inRollState = false;
        inExchangeState = -1;
		rollResult.text = string.Empty;
        btRoll.isEnabled = true;
        btExchange.isEnabled = false;
        btSave.isEnabled = false;
        regenName();

        updateClass(true);
    }

    /// <summary>
    /// The short name is the text before the first comma or space of the generated full name, e.g.
    /// "Arn of Vale" gives "Arn".
    /// </summary>
    public void regenName() {
        userChangedName = false;
        string cname = RandomName.generateCharName(cGen == Gender.m, cClass.nameset);
        shortName.text = cname.Substring(0, cname.IndexOfAny(new char[] { ',', ' ' }));
        longName.text = cname;
    }

    /// <summary>
    /// idToClass is only filled while empty, so class indices stay stable. The labels are rebuilt
    /// on every call because they depend on gender.
    /// </summary>
    private void fillClassByGender() {
        classDD.items.Clear();
        CraftyLocalization cl = CraftyLocalization.instance;
        bool writeIndex = idToClass.Count == 0;
        foreach (CharacterClass cc in CharacterClass.repo.Values) {
            if (writeIndex)
                idToClass.Add(cc);

            classDD.items.Add(cl.Get(cc.langkey(cGen)));
        }
        classDD.selection = classDD.items[cClassIndex];
    }

    void OnNameTyped() {
        userChangedName = true;
    }

    /// <summary>
    /// Passes false to updateClass, so a gender change keeps rolled attributes and base values;
    /// only the name (unless typed), portrait and avatar change.
    /// </summary>
    public void OnGenderChange() {
        fillClassByGender();
        if (!userChangedName)
            regenName();

        updateClass(false);
        pc.geschlecht = cGen;
    }

    public void OnClassChange() {
        cClassIndex = classDD.selectionIndex;
        updateClass(true);
    }

    private void initializeView() {
        newCharacter();
    }

    /// <summary>
    /// Hands each entry the class prerequisite for its attribute, or null when the class sets none.
    /// </summary>
    void updateMinMax() {
        CharacterClass k = cClass;
        for (int i = 0; i < positiveVals.Length; i++) {
            if (k.prerequisites.ContainsKey(positiveAttr[i])) {
                positiveVals[i].prereq = k.prerequisites[positiveAttr[i]];
            } else {
                positiveVals[i].prereq = null;
            }
        }

        for (int i = 0; i < negativeVals.Length; i++) {
            if (k.prerequisites.ContainsKey(negativeAttr[i])) {
                negativeVals[i].prereq = k.prerequisites[negativeAttr[i]];
            } else {
                negativeVals[i].prereq = null;
            }
        }
    }

    /// <summary>
    /// Picks a random portrait index and lets changeImage move on from there to a loadable image.
    /// Only reroll replaces pc with new base values.
    /// </summary>
    void updateClass(bool reroll) {
        cClass = idToClass[cClassIndex];
        imageIndex = Random.Range(0, cClass.charimgs[cGen].Count);
        changeImage(null);

        updateAvatar();
        updateMinMax();
        if (reroll)
            rerollBaseValues();
    }

    /// <summary>
    /// Returns false when the index is past the list or the file is missing, so callers can try
    /// another; -1 shows the gender's dummy image. True only means loading has started, and
    /// LoadCharImage falls back to the dummy if it fails later.
    /// </summary>
    bool updateImage(int newimage) {
        if (newimage >= cClass.charimgs[cGen].Count)
            return false;

        imageIndex = newimage;
        if (imageIndex == -1) {
            charImage.mainTexture = Resources.Load("images/dummy_" + (cGen == Gender.w ? "fe" : string.Empty) + "male", typeof(Texture2D)) as Texture2D;
        } else {

            string imgfile = GlobalSettings.DataFilePath("charimg/" + cClass.charimgs[cGen][imageIndex]);

            if (File.Exists(imgfile)) {
                StartCoroutine(LoadCharImage(imgfile, cClass.charimgs[cGen][imageIndex]));
            } else {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Loads the file asynchronously and, on success, also records the image name on pc; any
    /// failure shows the dummy instead.
    /// </summary>
    IEnumerator LoadCharImage(string filepath, string imagename) {
        WWW img = new WWW("file://" + filepath);
        yield return img;

        bool wasset = false;
        if (string.IsNullOrEmpty(img.error)) {
            try {
                charImage.mainTexture = img.texture;
                pc.charpic = imagename;
                wasset = true;
            } catch (System.Exception e) {
                Debug.LogWarning("Error Setting Characterimage " + filepath + " for Class " + cClass.id + " " + cGen.ToString() + ": " + e.ToString());
            }
        } else {
            Debug.LogWarning("Error Loading Characterimage " + filepath + " for Class " + cClass.id + " " + cGen.ToString() + ": " + img.error);
        }
        if (!wasset)
            updateImage(-1);
    }

    

    /// <summary>
    /// With several images it steps forward, or backward for BtPrevious, with wrap-around until one
    /// loads; the start index itself is not retried. E.g. 3 images, index 1, forward: tries 2, then
    /// 0, then reaches 1 and shows the dummy. Once the dummy is shown (index -1) it returns at
    /// once.
    /// </summary>
    void changeImage(GameObject sender) {
        if (imageIndex == -1)
            return;

        
        if (cClass.charimgs[cGen].Count == 0) {
            updateImage(-1);
        } else if (cClass.charimgs[cGen].Count == 1) {
            updateImage(0);
        } else {
            int incDec = 1;
            if (sender != null && sender.name == "BtPrevious")
                incDec = -1;

            int startIndex = imageIndex;
            int newindex = imageIndex + incDec;

            while (startIndex != newindex) {
                if (newindex >= cClass.charimgs[cGen].Count)
                    newindex = 0;
                if (newindex < 0)
                    newindex = cClass.charimgs[cGen].Count - 1;
                if (startIndex == newindex)
                    break;

                if (updateImage(newindex))
                    break;
                newindex += incDec;
            }
            if (startIndex == newindex)
                updateImage(-1);
        }
    }

    /// <summary>
    /// Replaces the preview figure with the class's battle prefab for the current gender. It is put
    /// on the UI layer with collider and root motion off and no weapon or shield, then its look is
    /// randomized.
    /// </summary>
    void updateAvatar() {
        if (vischar != null)
            Destroy(vischar);
        
        GameObject prefab = Resources.Load("battle/" + cClass.battlechar(cGen), typeof(GameObject)) as GameObject;
        if (prefab == null) Debug.LogError("Failed loading Battlechar for class " + cClass.id + ": battle/" + cClass.battlechar(cGen) + " is null");
        vischar = NGUITools.AddChild(vischarParent, prefab);
        NGUITools.SetLayer(vischar, LayerMask.NameToLayer("User Interface"));
        vischar.collider.enabled = false;
        vischar.GetComponent<Animator>().applyRootMotion = false;

        bca = vischar.GetComponent<BattleCharAccessory>();
        bca.hasWeapon = false;
        bca.hasShield = false;
        bca.generateWithSanity();
    }

    /// <summary>
    /// inRollState holds while dice are placed, and inPosState picks the positive or negative side.
    /// attribsToGo counts entries left on that side, and rollres is the current result.
    /// inExchangeState is -1 when idle and 0 to 2 during exchange steps.
    /// </summary>
    private bool inRollState = false;
    private bool inPosState = false;
    private int attribsToGo = 0;
    private int rollres = 0;
    private int exchangeDelta = 0;
    private int inExchangeState = -1;

    /// <summary>
    /// A first positive value of 2 or more means values were already placed, so base values are
    /// rerolled into a new pc and the portrait is re-applied. Right after newCharacter it is 0, so
    /// the base values from updateClass are kept.
    /// </summary>
    void initNewRoll() {
        if (positiveVals [0].cVal >= 2) {
            rerollBaseValues ();
            updateImage (imageIndex);
        }
        btExchange.isEnabled = false;
        inRollState = true;
        inPosState = true;
        updateRollstateVals();
        makeClickable(false, false);
        makeClickable(false, true);
        attribsToGo = positiveVals.Length;
        rollNextNumber();
    }

    /// <summary>
    /// In the positive pass positives are cleared to -1 and negatives held at 0; in the negative
    /// pass negatives go to -1. Only the side being filled is active, and both are when not
    /// rolling.
    /// </summary>
    void updateRollstateVals() {
        for (int i = 0; i < positiveAttr.Length; i++) {
            if (inPosState && inRollState)
                positiveVals[i].cVal = -1;

            positiveVals[i].isActive = inPosState || !inRollState;
        }

        for (int i = 0; i < negativeAttr.Length; i++) {
            if (inRollState)
                negativeVals[i].cVal = inPosState ? 0 : -1;

            negativeVals[i].isActive = !inPosState || !inRollState;
        }
    }

    /// <summary>
    /// When a side runs out, it switches from positives to the seven negatives, or after the
    /// negatives ends rolling and validates. Positive results get 7 and negative results 1 added to
    /// the die.
    /// </summary>
    void rollNextNumber() {
        if (attribsToGo == 0) {
            if (inPosState) {
                attribsToGo = 7;
                inPosState = false;
                updateRollstateVals();
            } else {
                inRollState = false;
                updateRollstateVals();
                validateChar();
                return;
            }
        }

        rollres = Dice.roll(6, 0, 1);
        if (inPosState) {
            rollres += 7;
            rollResult.text = CraftyLocalization.Loca("chartext_rollpos", rollres).ToUpper();
        } else {
            rollres += 1;
            rollResult.text = CraftyLocalization.Loca("chartext_rollneg", rollres).ToUpper();
        }
    }

    void validateChar() {
        btRoll.targetLabel.text = CraftyLocalization.Loca("chartext_reroll").ToUpper();
        btExchange.isEnabled = true;
        rollResult.text = string.Empty;
        copyAttributes();
    }

    /// <summary>
    /// Builds a new pc on every call, so earlier attributes and any school choice are dropped. Size
    /// includes maxSize. Weight is stored as (size + weightDelta) * 40, e.g. size 180 and delta
    /// -100 give 3200, shown as 80. Money is stored times 100. MR and AU get -99 until computed,
    /// shown as "?". Gottheit is 0..11 and birthday 1..30.
    /// </summary>
    void rerollBaseValues() {
        pc = new PlayerCharacter(shortName.text, longName.text);
        pc.klasse = new CharacterClass(cClass);
        pc.attribs["size"].val = Random.Range(cClass.minSize, cClass.maxSize + 1);
        pc.attribs["weight"].val = (pc.attribs["size"].val + cClass.weightDelta) * 40;
        pc.attribs["Geld"].val = Dice.roll(6, 0, 1) * 100;
        pc.attribs["LE"].val = cClass.startle.roll();
		if (cClass.candomagic) {
            pc.attribs["AE"].val = cClass.startae.roll();
		} else
            pc.attribs["AE"].val = 0; ;
        pc.attribs["MR"].val = -99;
        pc.attribs["AU"].val = -99;
        pc.attribs["Gottheit"].val = Random.Range(0, 12);
        pc.birthday = Random.Range(1, 31);
        copyAttributes();
    }

    /// <summary>
    /// Returns retdefval when the value equals the sentinel, e.g. AE 0 shows "-" and MR -99 shows
    /// "?".
    /// </summary>
    string defval(int val, int defval, string retdefval) {
        if (val == defval) {
            return retdefval;
        } else {
            return val.ToString();
        }
    }

    void updateBasevalDisplay() {
        CraftyLocalization cl = CraftyLocalization.instance;
        baseValues[0].text = string.Format("{0}\n{1}", pc.attribs["size"].val, pc.attribs["weight"].val / 40);
        baseValues[1].text = string.Format("{0}\n{1}\n{2}\n{3}", pc.attribs["LE"].val,
                          defval(pc.attribs["AE"].val, 0, "-"),
                          defval(pc.attribs["AU"].val, -99, "?"),
                          defval(pc.attribs["MR"].val, -99, "?"));
		baseValues[2].text = string.Format("{0}", pc.attribs["Geld"].val/100);

        // Gottheit is stored as an offset from GodChoice.Praios.
        GodChoice gc = (GodChoice) (pc.attribs["Gottheit"].val + (int) GodChoice.Praios);
        List<GlobalSettings.GodGift.Gift> gifts = GlobalSettings.godgift.gifts[gc];
        // caption1 and caption2 grow in step: birthday beside god name, then each gift's signed
        // value beside its name, so the two labels stay aligned row by row.
        string caption1 = string.Format("{0}.\n", pc.birthday);
        string caption2 = cl.Get("text_" + (int) gc) + "\n";
        foreach (GlobalSettings.GodGift.Gift g in gifts) {
            int v = g.val;
            // Zero and negative values already print without a "+".
            if (v > 0) {
                caption1 += "+" + v + "\n";
            } else {
                caption1 += v + "\n";
            }
			try {
	            switch (g.type) {
	                case ModifierType.skill:
	                case ModifierType.weaponskill:
	                    caption2 += SkillDefinition.skills[g.id].getLoca() + "\n";
	                    break;
	                case ModifierType.spell:
	                    caption2 += PRIVIVAN.Model.SkillDefinition.magicskills[g.id].getLoca() + "\n";
	                    break;
	                default:
	                    caption2 += g.id + "\n";
	                    break;
	            }
	        }catch(KeyNotFoundException){
				Debug.LogWarning("Key "+g.id+" not found");
				caption2+=g.id+"\n";
			}
        }

        baseValues[3].text = caption1;
        baseCaptions[3].text = caption2;
    }

    void makeClickable(bool clickable, bool positives) {
        if (positives) {
            for (int i = 0; i < positiveAttr.Length; i++) {
                positiveVals[i].isClickable = clickable;
            }
        } else {
            for (int i = 0; i < negativeAttr.Length; i++) {
                negativeVals[i].isClickable = clickable;
            }
        }
    }

    /// <summary>
    /// Copies entry values into pc. Save stays off while any positive is below 8 or an entry
    /// reports invalid. AU and MR are only computed once all their inputs are above zero, i.e.
    /// rolled; unrolled entries hold -1 or 0, so MR keeps -99 until then.
    /// </summary>
    void copyAttributes () {
        bool isValid = true;
        for (int i = 0; i < positiveAttr.Length; i++) {
            pc.attribs[positiveAttr[i]].val = positiveVals[i].cVal;
            if (pc.attribs[positiveAttr[i]].val < 8 ||  !positiveVals[i].isValid)
                isValid = false;
        }
        for (int i = 0; i < negativeAttr.Length; i++) {
            pc.attribs[negativeAttr[i]].val = negativeVals[i].cVal;
            if (pc.attribs[positiveAttr[i]].val < 2 || !negativeVals[i].isValid)
                isValid = false;
        }
        if (pc.attribs ["KK"].val > 0 && pc.attribs ["GE"].val > 0) {
            pc.calculateAU ();
        }
        if (pc.attribs ["MU"].val > 0 && pc.attribs ["KL"].val > 0 && pc.attribs ["IN"].val > 0 && pc.attribs ["AG"].val > 0) {
            pc.attribs ["MR"].val = pc.calculateMR ();
        }
        pc.geschlecht = cGen;
        pc.attribs["Level"].val = 0;
        // Save also needs that no roll and no exchange is in progress.
        btSave.isEnabled = isValid && !inRollState && inExchangeState == -1;

        updateBasevalDisplay();
    }

    

    /// <summary>
    /// The first click fixes the direction. Raising a positive by 1 (limit 13) is paid by raising
    /// two negatives by 1 each (limit 7). Lowering two negatives by 1 each (floor 2) is paid by
    /// lowering one positive by 1 (floor 8). An out-of-range choice shows a warning and repeats the
    /// step. After the third step Roll is enabled again and the state returns to -1.
    /// </summary>
    void doExchange(int chosenentry) {
        if (inExchangeState < 0)
            return;
        if (inExchangeState == 0) {
            if (inPosState)
                exchangeDelta = 1;
            else
                exchangeDelta = -1;
        }

        if (inPosState) {
            if (positiveVals [chosenentry].cVal + exchangeDelta > 13) {
                Messagebox.showWarn ("chartext_posmax");
                return;
            }
            if (positiveVals [chosenentry].cVal + exchangeDelta < 8) {
                Messagebox.showWarn ("chartext_posmin");
                return;
            }
            positiveVals [chosenentry].cVal += exchangeDelta;
            makeClickable (false, true);
            inPosState = false;
            inExchangeState++;
        } else {
            if (negativeVals [chosenentry].cVal + exchangeDelta < 2) {
                Messagebox.showWarn ("chartext_negmin");
                return;
            }
            if (negativeVals [chosenentry].cVal + exchangeDelta > 7) {
                Messagebox.showWarn ("chartext_negmax");
                return;
            }
            negativeVals [chosenentry].cVal += exchangeDelta;
            if (inExchangeState == 0) {
                makeClickable (false, true);
            } else if (inExchangeState == 1 && exchangeDelta == -1) {
                makeClickable (false, false);
                makeClickable (true, true);
                inPosState = true;
            }
            inExchangeState++;
        }

        if (inExchangeState < 3) {
            string locaid = string.Format ("chartext_enhance{0}{1}", exchangeDelta == -1 ? "neg" : "pos", inExchangeState == 2 ? "2" : string.Empty);
            rollResult.text = CraftyLocalization.Loca (locaid);
        } else {
            rollResult.text = string.Empty;
            btExchange.isEnabled = false;
            btRoll.isEnabled = true;
            inExchangeState = -1;
            makeClickable (false, false);
        }
        copyAttributes ();
    }

    /// <summary>
    /// Looks the attribute up on the side chosen by inPosState. On the first exchange click, an
    /// attribute from the other side flips inPosState and retries, which fixes the side the
    /// exchange starts on. While rolling, the current result goes to the clicked entry and the next
    /// number is rolled.
    /// </summary>
    public void entryClicked(string attrib) {
        int index = -1;
        string[] attribs = inPosState ? positiveAttr : negativeAttr;
        oneEntry[] entries = inPosState ? positiveVals : negativeVals;
        for (int i = 0; i < attribs.Length; i++) {
            if (attribs[i] == attrib) {
                index = i;
                break;
            }
        }

        if (index == -1 && inExchangeState == 0) {
            inPosState = !inPosState;
            entryClicked(attrib);
        }
        if (inRollState) {
            if (index != -1) {
                entries[index].cVal = rollres;
                copyAttributes();
                attribsToGo--;
                rollNextNumber();
            }
        } else if (inExchangeState >= 0 && index != -1) {
            doExchange(index);
        }
    }

    public void OnRoll() {
        initNewRoll();
    }

    public void regenCharacter() {
        if (vischar != null)
            bca.generateWithSanity();
    }

    /// <summary>
    /// Only works when idle. It disables Roll and Exchange until the exchange finishes and makes
    /// both sides clickable for the first choice.
    /// </summary>
    public void OnExchange() {
        if (!inRollState && inExchangeState == -1) {
            btRoll.isEnabled = false;
            btExchange.isEnabled = false;
            inExchangeState = 0;
            rollResult.text = CraftyLocalization.Loca("chartext_enhancewhich");
            makeClickable(true, true);
            makeClickable(true, false);
        }
    }

    /// <summary>
    /// Lists the class's schools; a pick stores its key on pc.klasse and calls OnSave again, while
    /// a negative result cancels the save.
    /// </summary>
    void chooseSchool() {
        List<string> schools = new List<string> ();
        List<int> schoolid = new List<int> ();
        foreach (int school in cClass.schools.Keys) {
            schools.Add (cClass.schools [school]);
            schoolid.Add (school);
        }
        Dialog.show (cClass.schooltext, string.Empty, string.Empty, schools.ToArray (), delegate(int resid) {
            if (resid >= 0) {
                pc.klasse.school = schoolid [resid];
                OnSave ();
            }
        });
    }

    public void OnLoad() {
        CharLoadScreen.show();
    }

    public void OnNew() {
        newCharacter();
    }

    /// <summary>
    /// A class with schools but school 0 first asks for a school and resumes through chooseSchool.
    /// Current LE, AE and AU start at their maximums. The character is then saved and a fresh one
    /// started; an RPGException message is shown as a warning.
    /// </summary>
    public void OnSave() {

        if (cClass.hasschool && pc.klasse.school == 0) {
            chooseSchool ();
            return;
        }

        pc.shortname = shortName.text;
        pc.longname = longName.text;
        cClass.initSkillsAndSpells(pc);
        cClass.initInventory(pc);
        pc.attribs["cLE"].val = pc.attribs["LE"].val;
        pc.attribs["cAE"].val = pc.attribs["AE"].val;
        pc.attribs["cAU"].val = pc.attribs["AU"].val;
        // The battle figure keeps the look drawn here.
        pc.charsetup = bca.serializeSetup();

        try {
            pc.saveCharacter();
            Messagebox.show(CraftyLocalization.Loca("chartext_savednew", pc.shortname));
            newCharacter();
        } catch (RPGException e) {
            Messagebox.showWarn(e.Message);
        }
    }
}
