/*
 * Runs one turn-based fight on the grid. initBattleScreen hides the overworld, builds or reuses
 * the shared battle state in MCP.cp.bs, sets up the board, HUDs and initiative bar, and then hands
 * control to stateHandling. On each turn, stateHandling takes the character at the head of
 * bs.initiativequeue and either starts the AI coroutine or unlocks input. Tile and character
 * events then call the exec methods, which change the battle state first, lock input and start
 * animations. The animated characters report back through VisualTurnDone, VisualBlock,
 * VisualGetHit and VisualMoveDone; the last of these advances initiative and loops back into
 * stateHandling. Once battleOver holds, endBattle tears down the scene, grants rewards on victory,
 * and handleBattleFinalize runs the fight's post-battle script before clearing the state.
 */
using PRIVIVAN.Model;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using UnityEngine;


public class BattleController : MonoBehaviour, IBattleController
{
    /// <summary>
    /// Starts locked, so no click is acted on before delayedStart has run the first stateHandling.
    /// Write it through the inputlocked property so the next-character button stays in step with
    /// it.
    /// </summary>
    protected bool _inputlocked = true;
    private bool inBattle = true;

    public GameObject scene;	// the instantiated battle scene prefab
    /// <summary>
    /// Supplies the loot and monster list for a new battle, the name and extraAP used for the XP
    /// award, and the optional post-battle script.
    /// </summary>
    public FightDefinition data;

    /// <summary>
    /// initBattleScreen replaces this with the first MainCamera-tagged camera under the scene, if
    /// there is one; otherwise the assigned object is used.
    /// </summary>
    public GameObject fightcam;

    /// <summary>
    /// When false, the existing MCP.cp.bs is reused as it is, for a loaded save: characters,
    /// opponents, AI and initiative are not set up again, and the initiative view is not rebuilt.
    /// </summary>
    public bool isNewBattle;

    public GameObject charHUD;
    public GameObject prefabHUD;

    public UIToggleButton btNextChar;

    public InitiativeView iv;
    public BattleArenaView bav;

    /// <summary>
    /// Attacker and target of the action now being animated. stateHandling resets both to null once
    /// it has checked them for deaths.
    /// </summary>
    protected BattleCharBehaviour currentTarget;
    protected BattleCharBehaviour currentAttacker;
    /// <summary>
    /// The attack animation starts only after both flags are true; each flag is set when that
    /// side's turn-to-face finishes, or set up front when that side does not turn.
    /// </summary>
    protected bool atready;
    protected bool defready;

    public UILabel bplabel;
    /// <summary>
    /// Cost preview shown next to the current BP; 0 hides the preview.
    /// </summary>
    protected int cbpcost;

    /// <summary>
    /// Copied from bs.catkResult. VisualBlock and VisualGetHit compare it against fixed strings and
    /// clear it once the matching reaction has played, so each reaction plays at most once.
    /// </summary>
    protected string attackResponse;
    /// <summary>
    /// Set to "move", "spell" or "attack" by the exec methods. VisualMoveDone only runs the weapon
    /// post-attack handling for "attack" and then clears it.
    /// </summary>
    protected string lastMove = String.Empty;

    protected BattleState bs;	// convenience reference to battle state

    /// <summary>
    /// Maps a character's uniqueid to its on-board behaviour. It must hold an entry for every
    /// character in bs.chars before initCombatHUD runs, because the indexer throws on a missing id.
    /// </summary>
    public Dictionary<int, BattleCharBehaviour> forvisual;

    /// <summary>
    /// The private setter also disables the next-character button while input is locked, so the
    /// player cannot skip a turn in the middle of an animation.
    /// </summary>
    public bool inputlocked { get { return _inputlocked; } private set {
        _inputlocked = value;                 
        btNextChar.buttonenabled = !_inputlocked;
    }}
    /// <summary>
    /// Behaviour of the character at the head of the initiative queue, looked up through its
    /// uniqueid.
    /// </summary>
    public BattleCharBehaviour curVisual { get { return forvisual[bs.curChar.uniqueid]; }}

    public Transform targetTransform { get { return currentTarget.transform; } }


    // Called to initialize the battle screen with the given battle state definition
    //   used to showBattle and load campaign savegames    
    public void initBattleScreen()
    {
        // Reset so that endBattle can run its teardown exactly once for this battle.
        inBattle = true;
        forvisual = new Dictionary<int, BattleCharBehaviour>();

        // The overworld party, the location and any active controller are hidden here; endBattle
        // makes them visible again.
        MCP.mInst.currentParty.SetActive(false);
        MCP.mInst.currentLocation.gameObject.SetActive(false);
        if (MCP.mInst.currentControl != null)
        {
            MCP.mInst.currentControl.ins.gameObject.SetActive(false);
        }
        // The true argument includes inactive children, so the scene's camera is found even while
        // it is disabled.
        Camera[] cameras = scene.GetComponentsInChildren<Camera>(true);
        foreach (Camera cam in cameras)
        {
            if (cam.tag == "MainCamera")
            {
                fightcam = cam.gameObject;
                break;
            }
        }
        fightcam.SetActive(true);

        MCP.mInst.setActiveUI(MCP.UIType.combat);
        MCP.lockMovementScene = true;

        bav = scene.GetComponent<BattleArenaView>();
        bav.bc = this;

        // A fresh state must exist before bav.initBoard reads it; a loaded game keeps its saved
        // state.
        if (isNewBattle)
        {
            MCP.cp.bs = new BattleState();
        }

        bs = MCP.cp.bs;

        bav.initBoard(bs);

        if (isNewBattle)
        {
            // Order matters: both sides must be in place before the AI is initialized, and
            // initiative is rolled last over all characters.
            bs.loot = new ItemSet(data.loot);
            bs.initializeChars(MCP.cp.ap.character);
            bs.initializeOpps(data.monster);

            bs.initializeAI();

            bs.rollInitiative();
        }

        bav.initializeBattle(bs, this);

        // Creates the per-character HUDs, which depends on forvisual already being filled.
        initCombatHUD();
        if (isNewBattle)
        {
            iv.initIni(bs, this);
        }

        currentAttacker = null;
        currentTarget = null;

        // bs.initiativequeue holds indices into bs.chars. For example, queue [2,0] with Ana at 0
        // (ini 12) and Bob at 2 (ini 15) logs "Bob(15), Ana(12)".
        string order = String.Empty;
        foreach (int ci in bs.initiativequeue)
        {
            order += ", " + bs.chars[ci].cname + "(" + bs.chars[ci].ini + ")";
        }
        // Each entry starts with ", ", so Substring(2) cuts off the first separator. If the
        // initiative queue is empty, order is empty and Substring(2) throws.
        MCP.LogDiceroll("Initiative-Reihenfolge: " + order.Substring(2));

        // The first turn runs from a coroutine, not directly from this call.
        StartCoroutine(delayedStart());
    }



    /// <summary>
    /// Inits the combat HU.
    /// </summary>
    private void initCombatHUD()
    {
        // Builds one HUD under charHUD for each character and links the HUD and the board
        // behaviour to each other.
        foreach (var chara in bs.chars)
        {            
              GameObject hudObject = NGUITools.AddChild(this.charHUD, this.prefabHUD);
              BattleCharUI hud = hudObject.GetComponent<BattleCharUI>();
              BattleCharBehaviour bcb = forvisual[chara.uniqueid];
              bcb.ui = hud;
              hud.setBattleChar(bcb, UICamera.currentCamera, fightcam.camera);                    
        }  
    }

    private IEnumerator delayedStart()
    {           
        // Waits for five frames to finish before the first turn is processed; input stays locked
        // during that time.
        yield return new WaitForEndOfFrame(); yield return new WaitForEndOfFrame(); yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame(); yield return new WaitForEndOfFrame();
        

        stateHandling();
    }


    /// <summary>
    /// Central step of the turn loop, run after setup, after each finished action and after a wait.
    /// It removes characters that the last action grounded, stops if the battle is over, and
    /// otherwise prepares the turn of the queue head.
    /// </summary>
    private void stateHandling()
    {
        bool hadDead = false;
        // Both sides of the last action are checked, because an attacker can also end up grounded
        // through its own attack.
        if (currentAttacker != null && currentAttacker.data.grounded)
        {            
            bs.handleDeadCharacter(currentAttacker.data);
            hadDead = true;
        }
        if (currentTarget != null && currentTarget.data.grounded)
        {
            bs.handleDeadCharacter(currentTarget.data);
            hadDead = true;
        }
        if (hadDead)
        {
            // The dead may have been the last of the round, which then ends as in advanceIni.
            if (bs.initiativequeue.Count == 0)
            {
                bs.rollInitiative();
            }
            iv.initIni(bs, this);                        
        }

        if (checkBattleEnd())
        {
            return;
        }

        // These are cleared only after the death checks above, which need them.
        currentTarget = null;
        currentAttacker = null;
        highlightCurChar();

        BattleCharacter curchar = bs.curChar;

        // A spell picked in an earlier turn is never carried over into this one.
        curchar.selSpell = String.Empty;
        if (curchar.isnpc)
        {
            inputlocked = true;
            // NPC turns keep input locked; the AI drives the exec methods itself.
            StartCoroutine(handleAIMove(true));
        }
        else
        {
            inputlocked = false;
        }
        // Clears any leftover cost preview and shows the new current character's BP.
        showBPCost(0);
        updateBPDisplay();
    }


    /// <summary>
    /// Highlights the current character.
    /// </summary>
    private void highlightCurChar()
    {
        // Marks only the queue head as current and removes every hover and target highlight. This
        // throws if the initiative queue is empty, which is why callers refill it first.
        for (int i=0; i<bs.chars.Count; i++)
        {
            BattleCharacter ci = bs.chars[i];
            BattleCharBehaviour vbi = forvisual[ci.uniqueid];
            vbi.iscurrent = bs.initiativequeue[0] == i;
            vbi.highlight = false;
            vbi.highlight_target = false;
            if (bs.initiativequeue[0] == i)
            {
                vbi.setState("current");                
            }
            else
            {
                vbi.setState("none");
            }
        }
    }


    /// <summary>
    /// Handles the AI move.
    /// </summary>
    /// <param name="teamNPC">If set to <c>true</c> then NPC team, otherwise PC team.</param>
    private IEnumerator handleAIMove(bool teamNPC = true)
    {
        // Only the NPC branch is used here, since stateHandling always passes true.
        if (teamNPC)
        {
            Debug.Log("Doing the NPC-thinking");
            yield return bs.npcai.think(bs.curChar, this);
        }
        else
        {
            yield return bs.pcai.think(bs.curChar, this);
        }
    }

    /// <summary>
    /// Advances the ini.
    /// </summary>
    private void advanceIni()
    {
        // Ends the current character's turn. If the round is used up, a new initiative order is
        // rolled and the bar is rebuilt; otherwise the bar is only updated.
        bs.initiativequeue.RemoveAt(0);
        if (bs.initiativequeue.Count == 0)
        {
            bs.rollInitiative();
            iv.initIni(bs, this);
        }
        else
        {
            iv.updateIni(bs, this);
        }
    }


    /// <summary>
    /// Walks the linked path backwards and collects every step except the starting node, whose
    /// PreviousSteps is null. For A→B→C the result is [C,B], which callers reverse to [B,C]. Only
    /// the local reference p moves.
    /// </summary>
    public List<Tile> revertPath(Path<Tile> p)
    {
        List<Tile> res = new List<Tile>();

        while (p.LastStep != null && p.PreviousSteps != null)
        {
            res.Add(p.LastStep);
            p = p.PreviousSteps;
        }

        return res;
    }


    /// <summary>
    /// Updates the BP display.
    /// </summary>
    private void updateBPDisplay()
    {
        // BP is only shown during a player's turn; during NPC turns the label is empty.
        if (!bs.curChar.isnpc)
        {
            String bpText = bs.curChar.currBP.ToString();

            if (this.cbpcost != 0)
            {
                // A cost above the available BP is wrapped in NGUI colour markup, which "[-]"
                // closes. For example, BP 5 and cost 7 show "5[FF80C0] (7)[-]".
                if (cbpcost > bs.curChar.currBP) { bpText += "[FF80C0]"; }
                bpText += " (" + this.cbpcost.ToString() + ")";
                if (cbpcost > bs.curChar.currBP) { bpText += "[-]"; }
            }

            bplabel.text = bpText;
        }
        else
        {
            bplabel.text = String.Empty;
        }
    }

    /// <summary>
    /// Sets the a BP cost display values for the current movement preview.
    /// </summary>
    /// <param name="cost">Cost.</param>
    private void showBPCost(int cost)
    {
        cbpcost = cost;
        updateBPDisplay();
    }


    /// <summary>
    /// Raises the tile click event. 
    /// </summary>
    /// <param name="tile">Tile.</param>
    public void OnTileClick(Tile tile)
    {
        // Clicks are ignored while an animation or an NPC turn holds the lock.
        if (!inputlocked)
        {
            bav.undrawPath();
            execMoveCharacterTo(tile);
        }
    }

    /// <summary>
    /// Executes the move character to the given coordinates.
    /// </summary>
    /// <returns><c>true</c>, if operation was successful, <c>false</c> otherwise.</returns>
    /// <param name="p">The target location.</param>
    public bool execMoveCharacterTo(Tile tile)
    {
        // The path runs from the current position to the clicked tile; null means the tile cannot
        // be reached.
        Path<Tile> path = bs.calculatePath(bs.curChar.position, tile.LocationStraight);
        if (path != null)
        {            
            // Cuts steps off the end until the remaining path fits the BP. For example, with 4 BP
            // and cumulative step costs 2, 4 and 6, the last step is dropped and the character
            // moves two steps for 4 BP.
            while (path.TotalCost > bs.curChar.currBP)
            {
                path = path.PreviousSteps;
            }

            List<Tile> steps = revertPath(path);
            steps.Reverse();
            if (steps.Count > 0)
            {
                Debug.Log("execMove Following Path of length " + steps.Count);
                inputlocked = true;
                
                // BP is deducted right away while the figure animates. VisualMoveDone then unlocks
                // input and advances initiative once BP reaches 0.
                curVisual.setFollowPath(steps);
                bs.curChar.currBP -= path.TotalCost;
                lastMove = "move";
            }
            else
            {
                Debug.Log("Found Path Length is zero, not following");
            }

            // Returns true even if nothing moved; false only means no path was found.
            return true;
        }

        Debug.Log("Failed to find a path to " + tile.LocationStraight + ", returning false");
        return false;
    }

    /// <summary>
    /// Executes a spell casting action using the currently selected spell and attack
    /// option.
    /// </summary>
    /// <returns><c>true</c>, if operation was successful, <c>false</c> if there was an insane error.</returns>
    public bool execSpellCharacterAt(BattleCharacter tgt)
    {
        currentAttacker = curVisual;
        currentTarget = forvisual[tgt.uniqueid];
        currentTarget.setState("target");  
        currentTarget.highlight_target = false;

        // Casting uses up all BP, so VisualMoveDone will pass the turn on.
        bs.curChar.currBP = 0;
        
        // The result string read below comes from this calculation and is kept in bs.catkResult.
        bs.calculateSpell(currentAttacker.data, currentTarget.data, bs.curChar.selSpell, bs.curChar.selSpellSetting);

        atready = false;
        // Set before the turn, which reports at once when the caster already faces the target.
        defready = true;
        attackResponse = bs.catkResult;
        // atready turns true through VisualTurnDone once this turn-to-face finishes.
        currentAttacker.turnTowards(currentTarget.data.position, bs.curChar.isRanged ? -33 : 0);        
        inputlocked = true;
        lastMove = "spell";
        
        return true;
    }

    /// <summary>
    /// Executes an attack on the given target.
    /// </summary>
    /// <returns><c>true</c>, if the operation was successful, <c>false</c> if there was an unexpected 
    /// error.</returns>
    /// <param name="tgt">Tgt.</param>
    public bool execAttackCharacterAt(BattleCharacter tgt)
    {
        currentAttacker = curVisual;
        currentTarget = forvisual[tgt.uniqueid];
        currentTarget.setState("target");
        currentTarget.highlight_target = false;

        // With BP at 0, VisualMoveDone advances the initiative after the animation.
        bs.curChar.currBP = 0; // attacking always uses all BP
        // The third argument is true exactly when the attacker is not ranged.
        bs.calculateAttack(currentAttacker.data, currentTarget.data, !bs.curChar.isRanged, false);

        atready = false;
        // Set before the turn, which reports at once when the attacker already faces the target.
        defready = !bs.catkDidBlock;
        attackResponse = bs.catkResult;
        currentAttacker.turnTowards(
            currentTarget.data.position, 
            bs.curChar.isRanged ? -33 : 0);
        
        // On a block the defender also turns to face the attacker, and the animation waits until
        // both turns have reported.
        if (bs.catkDidBlock)
        {
            defready = false;
            currentTarget.turnTowards(
                currentAttacker.data.position,
                0);                        
        }
        else
        {
            defready = true;
        }

        inputlocked = true;
        lastMove = "attack";
        
        return true;
    }


    /// <summary>
    /// Executes the wait-action for the current character.
    /// </summary>
    public void execWait()
    {
        // Ends the turn at once, whatever BP is left, and starts the next one.
        advanceIni();
        stateHandling();
    }




    /// <summary>
    /// Called by a character when its turn-to-face finishes. Once attacker and target are both
    /// ready, it picks the attack animation; the animation later calls VisualBlock or VisualGetHit
    /// and finally VisualMoveDone.
    /// </summary>
    public void VisualTurnDone(BattleCharBehaviour bcb)
    {
        if (bcb.Equals(currentTarget)) { defready = true; }
        if (bcb.Equals(currentAttacker)) { atready = true; }

        if (atready && defready)
        {
            Debug.Log("BC VisualTurnDone: Both ready, starting attack");

            // Both camera points are in the attacker's local frame. With no rotation and the
            // attacker at the origin, campos1 is (0,1,1) and campos2 is (-2,1,0.5).
            Vector3 campos1 = currentAttacker.transform.localPosition;
            Vector3 campos2 = campos1 + currentAttacker.transform.localRotation * new Vector3(-2f, 1f, 0.5f);
            campos1 += currentAttacker.transform.localRotation * new Vector3(0.0f, 1f, 1f);

            // The action camera is used only when a player character's melee attack did not miss,
            // and only for characters that cannot cast magic.
            if (attackResponse != "miss" && !currentAttacker.data.isnpc && !currentAttacker.data.pc.isRangedWeapon && !currentAttacker.data.pc.canDoMagic)
            {
                bav.activateActionCam(campos1, campos2);
            }

            // A player who chose magic plays the cast; NPCs and melee players play melee, with a
            // block variant when the response is "block"; the remaining cases play the ranged
            // shot.
            if (!currentAttacker.data.isnpc && currentAttacker.data.chosenaction == ActionChoice.magic)
            {
                currentAttacker.attackCast(currentAttacker.data.selSpell, bs.catkResult);
            }
            else if (currentAttacker.data.isnpc || !currentAttacker.data.pc.isRangedWeapon)
            {
                currentAttacker.attackMelee(attackResponse == "block");
            }
            else
            {
                currentAttacker.attackRanged(bs.catkResult);
            }
        }
    }

    /// <summary>
    /// Visuals the move done.
    /// </summary>
    public void VisualMoveDone()
    {
        // Runs when an action's animation has finished. It restores the normal view and input,
        // settles the weapon and the UI, and then goes on to the next turn step.
        bav.deactivateActionCam();
        inputlocked = false;

        if (lastMove == "attack")
        {
            // This runs before the grounded check below, because this handling can itself ground
            // the attacker.
            bs.curChar.weaponPostAttackHandling(bs);
        }
        lastMove = String.Empty;

        // grounded is true if the attacker killed himself, trippled or broke his weapon for instance
        if (bs.curChar.grounded) { currentAttacker.playGetHit(1, true, true); }
        
        // Update UI values
        curVisual.ui.checkValueModification();
        // Only the target's UI is refreshed when a target exists; after a plain move it is null.
        if (currentTarget != null) { currentTarget.ui.checkValueModification(); }

        // If BP are left, the same character acts again and stateHandling keeps it at the queue
        // head.
        if (bs.curChar.currBP <= 0)
        {
            advanceIni();
        }
        else
        {
            updateBPDisplay();
        }

        attackResponse = String.Empty;
        
        // stateHandling also removes anyone the action grounded and checks whether the battle has
        // ended.
        stateHandling();
    }

    public virtual void VisualBlock()
    {
        // Plays the defender's reaction for the three block results; any other response is left
        // for VisualGetHit.
        if (attackResponse == "block") { currentTarget.playGetHit(2, false, true); attackResponse = string.Empty; }
        else if (attackResponse == "blockHit") { currentTarget.playGetHit(3, false, true); attackResponse = string.Empty; }
        else if (attackResponse == "blockHitDie") { currentTarget.playGetHit(3, true, true); attackResponse = string.Empty; }
    }

	/// <summary>
	/// Visuals the get hit.
	/// </summary>
	public virtual void VisualGetHit()
    {
        // Character sheets and the initiative bar are refreshed before the hit reaction plays, so
        // the bars show the damage already applied to the battle state.
        DDCharacters.updateCharacterView(false);

        iv.updateDisplay();        

        // Only "hit", "hitDie" and "suffer" are consumed here; other values stay in attackResponse
        // until VisualMoveDone clears it.
        if (attackResponse == "hit") { currentTarget.playGetHit(1, false, true); attackResponse = string.Empty; }
        else if (attackResponse == "hitDie") { currentTarget.playGetHit(1, true, true); attackResponse = string.Empty; }        
        else if (attackResponse == "suffer") { currentTarget.playGetHit(1, false, false); attackResponse = string.Empty; }
    }

    public virtual void VisualAttackStarted()
    {
        Debug.Log("VisualAttackStarted");
    }

    /// <summary>
    /// Raises the tile hover event.
    /// </summary>
    /// <param name="tile">The tile from which this event originated.</param>
    /// <param name="isIn">If set to <c>true</c> is in.</param>
    public void OnTileHover(Tile tile, bool isIn)
    {
        // Shows the BP cost of the path to the hovered tile and passes the current BP along with
        // the drawn path; leaving a tile clears the drawing.
        if (!inputlocked)
        {
            showBPCost(0);

            if (isIn)
            {
                Tile cur = bs.board[bs.curChar.position];
                Path<Tile> path = bs.calculatePath(cur.LocationStraight, tile.LocationStraight);
                if (path != null)
                {
                    showBPCost(path.TotalCost);
                }
                bav.DrawPath(path, cur, bs.curChar.currBP);
            }
            else
            {
                bav.DrawPath(new List<Tile>(), null, 0);
            }
        }
    }

    /// <summary>
    /// Raises the tile tooltip event.
    /// </summary>
    /// <param name="tile">Tile.</param>
    /// <param name="isIn">If set to <c>true</c> is in.</param>
    public void OnTileTooltip(Tile tile, bool isIn)
    {
    }

    private bool checkBattleEnd()
    {
        // On a finished battle, endBattle(false) is called, so rewards are granted when the result
        // is victory.
        if (bs.battleOver())
        {
            endBattle(false);
            return true;
        }

        return false;
    }



    /// <summary>
    /// Ends the battle and exits the GUI Element.
    /// </summary>
    public void endBattle(bool force = false)
    {
        // Later calls in the same battle only log, so the scene is never destroyed twice.
        if (this.inBattle)
        {
            Debug.Log("Closing Battle");
            this.inBattle = false;
            this.fightcam.SetActive(false);


            // Without a controller, the location and its movement are restored; otherwise only the
            // controller's view is shown again.
            if (MCP.mInst.currentControl == null)
            {
                Debug.Log("Currentcontrol is null");
                // On the travel map the walking party stays hidden.
                MCP.mInst.currentParty.SetActive(!(MCP.mInst.currentLocation is MapView));
                MCP.mInst.currentLocation.gameObject.SetActive(true);
                MCP.lockMovementScene = false;
            }
            else
            {
                Debug.Log("Currentcontrol is NOT null, reactivating");
                MCP.mInst.currentControl.ins.gameObject.SetActive(true);
            }

            

            Debug.Log("Destroying Battle");
            GameObject.Destroy(scene);

            // The HUDs live under charHUD, not under the scene, so each one has to be destroyed on
            // its own.
            foreach (BattleCharBehaviour cc in this.forvisual.Values)
            {
                GameObject.Destroy(cc.ui.gameObject);                
            }


            // on forced closing, no reward is given
            if (force)
            {
                this.handleBattleFinalize();
                return;
            }

            // XP and loot depend on the result in the shared state, which handleBattleFinalize
            // will clear later.
            if (MCP.cp.bs.result == BattleResult.victory)
            {
                MCP.cp.bs.awardxp(data.name, data.extraAP);
                if (bs.loot.entry.Count > 0)
                {
                    // handleBattleFinalize is passed as the callback, so it runs only once the
                    // loot window has closed.
                    LootController.show(MCP.cp.bs.loot, true, handleBattleFinalize);
                }
                else
                {
                    this.handleBattleFinalize();
                }
            }
            else
            {
                this.handleBattleFinalize();
            }
        }
        else
        {
            Debug.Log("Not in Battle");
        }
    }


    /// <summary>
    /// Must run while MCP.cp.bs is still set, because the post-battle script is built from it. The
    /// state is cleared at the very end.
    /// </summary>
    public void handleBattleFinalize()
    {
        MCP.mInst.currentLocation.battleEnded();

        if (MCP.mInst.currentControl == null)
        {
            Debug.Log("CurrentControl is null, using resetController");
            MCP.mInst.resetController();
            executePostBattleScript();
        }
        else
        {
            Debug.Log("CurrentControl is NOT null, using executePostBattleScript");

            // A CampController receives the script text and runs its own recovery in place of the
            // direct script run and menu call below.
            if (MCP.mInst.currentControl is CampController)
            {
                (MCP.mInst.currentControl as CampController).recoverAfterBattle(getPostBattleScript());
            }
            else
            {
                executePostBattleScript();
                MCP.mInst.currentControl.setMenu();
            }
        }

        MCP.cp.bs = null;
        this.bs = null;
    }
    
    private string getPostBattleScript()
    {
        if (data.script == String.Empty)
        {
            return String.Empty;
        }

        // Prefixes the fight's script with the serialized result as a quoted string. Backslashes
        // are doubled before quotes are escaped, so the added escape backslashes are not doubled
        // again. For example, a'b\c becomes a\'b\\c.
        return "var battleresult = '" + MCP.cp.bs.ToString().Replace("\\", "\\\\").Replace("'", "\\'") + "';\n" + data.script;
    }

    private void executePostBattleScript()
    {
        if (data.script != String.Empty)
        {
            try
            {
                // Failures in the script are logged and do not stop the finalizing.
                MCP.mInst.currentLocation.engine.Execute(getPostBattleScript());
            }
            catch (Exception)
            {
                MCP.LogError("Error executing Post-Battle-Script");
            }
        }
    }

    #region Debug Functions

    public void debugCloseBattle()
    {
        endBattle(false);
    }

    public void debugNextChar()
    {
        execWait();
    }

    #endregion

    #region RotateHandling

    /// <summary>
    /// Raises the sender press event. The sender is either global_rot_left or global_rot_right
    /// </summary>
    /// <param name="sender">Sender.</param>
    public void OnRotatePress(GameObject sender)
    {
        // A sender named "rotLeft" rotates left and any other name rotates right; the second
        // argument marks press (true) or release (false).
        bav.OnRotate(sender.name == "rotLeft", true);
    }

    /// <summary>
    /// Raises the sender release event. The sender is either global_rot_left or global_rot_right
    /// </summary>
    /// <param name="sender">Sender object.</param>
    public void OnRotateRelease(GameObject sender)
    {
        bav.OnRotate(sender.name == "rotLeft", false);
    }
    #endregion

    #region CharacterClick handling

    /// <summary>
    /// Raises the character hover event.
    /// </summary>
    /// <param name="bcb">The character from which the event originated.</param>
    public void OnCharacterHover(BattleCharBehaviour bcb, bool isIn)
    {
        // Hover feedback during the player's turn. Leaving a character clears its highlights.
        // Hovering over oneself highlights the character. For an attackable character the code
        // shows the 3 BP cost, either directly for melee non-casters or only when line of sight
        // reaches the target.
        if (!inputlocked) {
            showBPCost(0);
            bcb.ui.setFixeddataVisible(isIn);
            if (!isIn)
            {
                bcb.highlight = false;
                bcb.highlight_target = false;
                bcb.setState("none");
                // A line-of-sight drawing from an earlier hover is removed when a ranged
                // attacker's hover ends.
                if (bs.curChar.isRanged)
                {
                    bav.undrawPath();
                }
            }
            else if (bcb.data == bs.curChar)
            {
                Debug.Log("Handle Flyover own character");
                bcb.highlight = true;
            }
            else if (bs.curChar.canAttack(bcb.data))
            {
                Debug.Log("Handle Flyover attackable character");
                bcb.setState("none");
                if (!bs.curChar.isRanged && !bs.curChar.pc.canDoMagic)
                {
                    // NPCs get the target highlight and player characters the normal one.
                    if (bcb.data.isnpc)
                    {
                        bcb.highlight_target = true;
                    }
                    else
                    {
                        bcb.highlight = true;
                    }
                    showBPCost(3);
                }
                else
                {
                    Point tgt = bcb.data.position;
                    Path<Tile> path = bs.calculateLOS(bs.curChar.position, tgt);

                    bool willBlock = true;
                    // Line of sight counts as clear only when the computed path ends on the
                    // target's own tile; otherwise willBlock stays true and the drawing shows it
                    // as blocked.
                    if (path.LastStep.LocationStraight.X == tgt.X && path.LastStep.LocationStraight.Y == tgt.Y)
                    {
                        willBlock = false;
                        if (bcb.data.isnpc)
                        {
                            bcb.highlight_target = true;
                        }
                        else
                        {
                            bcb.highlight = true;
                        }
                        showBPCost(3);
                    }
                    bav.DrawLOS(path.PreviousSteps, bs.curChar.position, tgt, willBlock);
                }
            }
            else
            {
                Debug.Log("Character is not attackable");
            }
        }
    }

    /// <summary>
    /// Handles the cast magic.
    /// </summary>
    /// <param name="bcb">Bcb.</param>
    private void HandleCastMagic(BattleCharBehaviour bcb)
    {
        // Works as a step-by-step flow that calls itself again after each dialog. First a spell is
        // chosen, then the range is checked, then a setting is entered if the effect needs one,
        // and finally the spell is cast. Cancelling a dialog leaves the flow without casting.
        BattleCharacter acting = bs.curChar;

        // you can't cast if you can't cast.
        if (!acting.chara.canDoMagic) { return; }

        if (acting.selSpell == String.Empty) {
            SpellSelection.choose(acting.pc, delegate(string spellid) {
                acting.selSpell = spellid;
                MagicSkill ms = acting.pc.magicskills[acting.selSpell];
                try
                {
                    ms.prepare(acting.pc.spellval(acting.selSpell), acting.pc);                    
                    // A fresh choice resets the setting to -99; the needSettings check below asks
                    // for input only while it still holds that value.
                    acting.selSpellSetting = -99;
                    HandleCastMagic(bcb);                    
                }
                catch (RPGException e)
                {
                    // An RPGException from preparing the spell drops the choice and shows a
                    // warning, with no cast.
                    acting.selSpell = String.Empty;
                    Messagebox.showWarn("Spruch " + spellid + " noch nicht implementiert (" + e.Message + ")");
                }
            }, true);
        } else if (acting.selSpell != String.Empty) {
            MagicSkill ms = acting.pc.magicskills[acting.selSpell];
            Point tgt = bcb.data.position;
            int dist = bs.calculateDistance(acting.position, tgt);
            int r = ms.range;
            // With rangezfw set, the range comes from ms.val and not from ms.range. For example,
            // distance 5 against range 4 gives a warning and clears the spell choice.
            if (ms.rangezfw) { r = ms.val;}
            if (dist > r) {
                Messagebox.showWarn(CraftyLocalization.Loca("battletext_targetoutofrange", new object[2] {dist, r}));
                acting.selSpell = String.Empty;
                return;
            }
            ms.prepare(acting.pc.spellval(acting.selSpell), acting.pc);

            if (ms.eff.needSettings && acting.selSpellSetting == -99) {
                // After a value within setMin..setMax has been entered, the flow runs again with
                // the setting stored and then casts.
                CraftyInputBox.Show(ms.eff.settingsText, ms.eff.setMin, ms.eff.setMax, 1, delegate(bool success, int val) {
                    if (success) {
                        acting.selSpellSetting = val;
                        HandleCastMagic(bcb);
                    }
                });
                return;
            }
        }

        // if we're after here, then cast the spell
        if (acting.selSpell != String.Empty) {
            acting.chosenaction = ActionChoice.magic;
            execSpellCharacterAt(bcb.data);
        }
    }

    /// <summary>
    /// Handles the attack.
    /// </summary>
    /// <param name="bcb">Bcb.</param>
    private void HandleAttack(BattleCharBehaviour bcb)
    {
        // The chosen action is set before any confirmation, and VisualTurnDone reads it to pick
        // the weapon animation.
        bs.curChar.chosenaction = ActionChoice.weapon;
        if (!bcb.data.isnpc)
        {
            // attacking a player character? (dumb... but who knows)
            Confirmbox.askWarning("battletext_attackfriend", delegate(bool ok) {
                if (ok) {
                    execAttackCharacterAt(bcb.data);
                }
            });
        }
        else
        {
            execAttackCharacterAt(bcb.data);
        }
    }

    /// <summary>
    /// Raises the character click event.
    /// </summary>
    /// <param name="bcb">The character from which the event originated</param>
    public void OnCharacterClick(BattleCharBehaviour bcb)
    {
        // Clicking oneself opens the self-action menu; clicking an attackable character checks BP,
        // line of sight and weapon readiness, then attacks or casts directly or offers a choice.
        if (!inputlocked)
        {
            BattleCharacter cur = this.bs.curChar;

            if (cur == bcb.data)
            {
                List<string> actions = new List<string>();
                List<string> tooltips = new List<string>();

                actions.Add("battletext_openinventory");
                tooltips.Add("battletext_ttopeninventory");

                if (cur.chara.canDoMagic)
                {
                    actions.Add("text_castspell");
                    tooltips.Add(String.Empty);
                }

                actions.Add("battletext_wait");
                tooltips.Add("battletext_ttwait");

                // The menu indices depend on which entries were added. Without magic the list is
                // [inventory, wait], so index 1 falls through to execWait through the !canDoMagic
                // check. -1 returns at once.
                ContextAction.show(actions.ToArray(), tooltips.ToArray(), delegate(int actionid) {
                    if (actionid == -1) { return; }
                    if (actionid == 0) { // Open Inventory Chooser.. no spells; 
                        MCP.ShowCharacter(cur.chara as PRIVIVAN.Model.PlayerCharacter); 
                    } else if (actionid == 1 && cur.chara.canDoMagic) { // Open Spell Select
                        HandleCastMagic(bcb);
                    } else if ((actionid == 2)||(!cur.chara.canDoMagic)) { // Wait, we're done here
                        execWait();
                    }
                });

                // if canatacken, he wants to wait, wants to handle a spell
                // else, he just wants to wait
            }
            else if (cur.canAttack(bcb.data))
            {
                // Attacks and spells here need at least 3 BP, the same cost that the hover preview
                // shows.
                if (cur.currBP < 3) {
                    Messagebox.showWarn("battletext_notenoughbp");
                    return;
                }

                // Grid offset between attacker and target. sqrMagnitude 1 means orthogonally
                // adjacent; a diagonal neighbour gives 1+1 = 2, which counts as neither melee nor
                // adjacent.
                Vector2 sep = new Vector2(cur.position.X - bcb.data.position.X,
                                          cur.position.Y - bcb.data.position.Y);

                // if ranged weapon, check if we have LOS -- also, only return this and our own char, if ranged weapon, or a mage
                if (cur.isRanged || (cur.chara.canDoMagic && sep.sqrMagnitude > 1)) {
                    bav.undrawPath();
                    Point tgt = bcb.data.position;
                    Path<Tile> path = bs.calculateLOS(cur.position, tgt);

                    if (path.LastStep.LocationStraight.X != tgt.X || path.LastStep.LocationStraight.Y != tgt.Y) {
                        Messagebox.show("battletext_nolos");
                        return;
                    }
                }

                List<string> actions = new List<string>();
                if (cur.chara.canDoMagic) {
                    actions.Add("text_castspell");
                }

                bool canattackhere = true;
                // If the weapon is not ready, a caster keeps only the spell option, while anyone
                // else gets a warning and the click ends.
                try {
                    // check if the current attack action is even active (time, magic protection, etc)
                    bs.curChar.checkWeaponReady();
                } catch (RPGException e) {
                    if (actions.Count == 0) {
                        Messagebox.showWarn(e.Message);
                        return;
                    } else {
                        canattackhere = false;
                    }
                }

                if (canattackhere) {
                    if (cur.isRanged && sep.sqrMagnitude > 1) {
                        actions.Add("battletext_ranged");
                    } else if (!cur.isRanged && sep.sqrMagnitude == 1) {
                        // otherwise, for a non-mage class, also check if technically reachable (distance 1)
                        actions.Add("battletext_melee");
                    }
                }

                // With one option the action runs at once. When the menu is shown, both options
                // are present, so index 0 is the spell and index 1 the attack.
                if (actions.Count == 1) {
                    if (actions[0] == "text_castspell") {
                        HandleCastMagic(bcb);
                    } else {
                        HandleAttack(bcb);
                    }
                } else {
                    ContextAction.show(actions.ToArray(), null, delegate(int actionid) {
                        if (actionid == 0) { // Cast Spell
                            HandleCastMagic(bcb);
                        } else if (actionid == 1) { // Attack
                            HandleAttack(bcb);
                        }
                    });
                }
            }
        }
    }

    #endregion
}
