using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using System;
using System.Linq;

namespace PRIVIVAN.Model {

    /// <summary>
    /// Holds one battle: the board, every combatant, the turn order and the running rewards. Board,
    /// start points and last-attack results are XmlIgnore'd, so they must be rebuilt or recomputed
    /// after loading.
    /// </summary>
    public class BattleState : ISaveLoad { 

        //The Dictionary containing the actual Battleground, has to be initialized by visual part.
        [XmlIgnore]   public Dictionary<Point, Tile> board;

		//the possible start positions for the party (needed because new parties are created every battle)
		[XmlIgnore]   public List<Point> startposition;

		//the maximum distance to the center point in start position
		[XmlIgnore]   public int startposRadius;

        //List of Tiles from which PCs are able to escape
        public List<Point> escape;
        public string arenaname;

        //the players and the opponents. Monsters can repeat, so we need different references
        public List<BattleCharacter> chars; 

		//Which round of the current combat is it? Used to calculate effect expiration
		public int round;

		//TurnOrder of characters based on initiative roll
		public List<int> initiativequeue;

		//XP gained from defeated opponents
		public int xp;
        //Average Party Level at beginning of the battle, used to scale the XP rewards of defeated opponents
        public int avgPartyLevel;

		//Items left behind by defeated opponents
		public ItemSet loot;

        //temporary fields containing the results of the last operation: attack
        [XmlIgnore]     public string catkResult;
        [XmlIgnore]     public int catkDamage;
        [XmlIgnore]     public int catkSpecial;
        [XmlIgnore]     public bool catkDidBlock;     //true if the defender used up a block

        //outcome of the battle, set when checking whether the battle is over
        [XmlIgnore]     public BattleResult result;

		//The AI of NPCs
		public BattleAI npcai;

		//the AI of PCs (only to be used during testing and playerAttractMode)
		public BattleAI pcai;

        //to save xml Battle file, battlecharacters need unique ids
        public int uniqueidcounter;

        //battle tile information
        [XmlIgnore]
        public Point boardsize {get; private set;}  //Xmax and Ymax of the battle board
        private Point startposPC;       //position for party start, not to be saved
        private Point startposNPC;      //position for NPC start, not to be saved

        /// <summary>
        /// avgPartyLevel starts at 1 until the caller sets it. handleNPCDeath compares monster
        /// levels against it.
        /// </summary>
        public BattleState() {

            chars = new List<BattleCharacter>();
            loot = new ItemSet();

            pcai = new BattleAI();
            npcai = new BattleAI();
            
            xp = 0;
            uniqueidcounter = 0;
            round = 0;
            avgPartyLevel = 1;
            
            startposPC = null;
            startposNPC = null;
            
        }

        public void doSave() {
        }

        /// <summary>
        /// The outcome, as the after-battle script gets it in battleresult: victory or fleeordie.
        /// </summary>
        public override string ToString() {
            return result.ToString();
        }

        /// <summary>
        /// AI lists are not serialized, so they are rebuilt from chars after loading.
        /// </summary>
        public void doLoad() {
            initializeAI();
        }

        // ################################################################################
        // Battle focus handling
        // ################################################################################

        //Initialize the board given a list of materialized tiles (visual must instantiate them)
        public void initializeBoard(Tile[] tiles) {
            // Dictionary.Add throws ArgumentException if two tiles share a location.
            board = new Dictionary<Point, Tile>(tiles.Length);
            Point pmax = new Point(0, 0);
            foreach (var t in tiles) {
                board.Add(t.LocationStraight, t);
                // boardsize is one past the largest coordinate. Tiles up to X 9 and Y 6 give a
                // boardsize of (10, 7).
                if (t.LocationStraight.X + 1 > pmax.X) {
                    pmax.X = t.LocationStraight.X + 1;
                }
                if (t.LocationStraight.Y + 1 > pmax.Y) {
                    pmax.Y = t.LocationStraight.Y + 1;
                }
            }
            boardsize = pmax;
        }

		//Initialize the party. Adds them to the list of chars.
        public void initializeChars(List<PlayerCharacter> pcs) {
            // Must run after initializeBoard and before initializeOpps, which reads startposPC.
            if (board == null) {
                throw new MissingReferenceException("Board uninitialized!");
            }
            // Picks the party's start centre until it differs from the monsters' centre. An empty
            // startposition makes the index throw. If the other side has already taken the only
            // distinct point, the loop cannot end.
            while (startposPC == null || (startposPC != null && startposNPC != null && startposPC.X == startposNPC.X && startposPC.Y == startposNPC.Y)) {
                startposPC = startposition[UnityEngine.Random.Range(0, startposition.Count)];
            }
            string d = "Current Board contains: \n";
            foreach (Point p in board.Keys) {
                d += p + " ";
            }
            Debug.LogWarning(d);
			//iterate over the player characters, set their position to start position randomly selected
            foreach (PlayerCharacter pc in pcs) {
                BattleCharacter b = new BattleCharacter(pc);
                // Ids come from one shared counter across party and monsters, so they stay unique
                // within a battle.
                b.uniqueid = uniqueidcounter++;
                bool founddestination = false;
                int trycount = 100;
                Point tmpstartpos = new Point(0, 0);
                string logtxt = "";
                while (!founddestination && trycount > 0) {
                    trycount--;
                    // Random.Range with ints excludes the maximum, so the +1 keeps the radius
                    // inclusive. Centre X 5 with radius 2 yields 3..7.
                    tmpstartpos.X = UnityEngine.Random.Range(startposPC.X - startposRadius, startposPC.X + startposRadius + 1);
                    tmpstartpos.Y = UnityEngine.Random.Range(startposPC.Y - startposRadius, startposPC.Y + startposRadius + 1);
                    if (board.ContainsKey(tmpstartpos) && board[tmpstartpos].Passable) {
                        // setPosition marks the chosen tile as occupied on the board.
                        b.setPosition(tmpstartpos, board);
                        founddestination = true;
                    } else if (!board.ContainsKey(tmpstartpos)) {
                        logtxt += "Field " + tmpstartpos + " not on the board for " + pc.shortname + "\n";
                    } else {
                        logtxt += "Field " + tmpstartpos + " impassable or nonexist for " + pc.shortname + ": " + board[tmpstartpos].hasCharacter + " / " + board[tmpstartpos].hasObstacle + "\n";
                    }
                }
                // After 100 failed random draws, the whole setup aborts instead of placing the
                // character elsewhere.
                if (!founddestination) {
                    Debug.LogError("Passing log: \n" + logtxt);
                    throw new RPGException("No start position found with " + startposPC + " / " + startposRadius);
                }
                chars.Add(b);
            }
        }

		//Initialize the opponents. Adds them to the list of chars.
        public void initializeOpps(List<FightMonster> npcs) {

            if (board == null) {
                throw new MissingReferenceException("Board uninitialized!");
            }
            // startposPC is read here without a null check, so initializeChars must have run
            // first. The loop keeps the monster centre off the party centre.
            while (startposNPC == null || (startposNPC != null && startposPC.X == startposNPC.X && startposPC.Y == startposNPC.Y)) {
                startposNPC = startposition[UnityEngine.Random.Range(0, startposition.Count)];
            }
			//iterate over the monster characters, copy them and set their position to start position randomly selected
            foreach (FightMonster fm in npcs) {
                // A fresh NonPlayerCharacter is built from the monster id for every entry, so
                // repeated monsters get separate stats.
                NonPlayerCharacter c = new NonPlayerCharacter();
                c.monsterid = fm.monsterid;
                c.initMonster();

                BattleCharacter b = new BattleCharacter(c);
                bool founddestination = false;
                int trycount = 100;
                Point tmpstartpos = new Point(0, 0);
                string logtxt = "";
                b.uniqueid = uniqueidcounter++;
                while (!founddestination && trycount > 0) {
                    trycount--;
                    Debug.Log("StartposNPC: " + startposNPC);
                    tmpstartpos.X = UnityEngine.Random.Range(startposNPC.X - startposRadius, startposNPC.X + startposRadius + 1);
                    tmpstartpos.Y = UnityEngine.Random.Range(startposNPC.Y - startposRadius, startposNPC.Y + startposRadius + 1);
                    if (board.ContainsKey(tmpstartpos) && board[tmpstartpos].Passable) {
                        b.setPosition(tmpstartpos, board);
                        founddestination = true;
                    } else if (!board.ContainsKey(tmpstartpos)) {
                        logtxt += "Field " + tmpstartpos + " not on the board for " + c.shortname + "\n";
                    } else {
                        logtxt += "Field " + tmpstartpos + " impassable or nonexist for " + c.shortname + ": " + board[tmpstartpos].hasCharacter + " / " + board[tmpstartpos].hasObstacle + "\n";
                    }
                }
                if (!founddestination) {
                    Debug.LogError("Passing log: \n" + logtxt);
                    throw new RPGException("No start position found with " + startposNPC + " / " + startposRadius);
                }
                chars.Add(b);
            }
        }

		//roll for initiative
        public void rollInitiative() {
            // The round counter advances and effects expire before the new initiative rolls.
            // Effects are therefore timed against the round being started.
            round++;
            foreach (var bchar in chars) {
                bchar.chara.runEffectExpiration();
            }
            // The queue stores indices into chars. Entries in chars must never be removed or
            // reordered during a battle, or the queue would point at the wrong characters.
            initiativequeue = new List<int>(chars.Count);
            for (int i = 0; i < chars.Count; i++) {
                // Grounded characters get no turn. Their blocks and BP are not reset either.
                if (!chars[i].grounded) {
                    initiativequeue.Add(i);
                    chars[i].rollIni();
                }
            }
            // Sorts descending by rolled initiative, then initiativeBase, then the GE attribute.
            // List.Sort is not stable, so a full tie leaves the order undefined.
            initiativequeue.Sort((a, b) => {
                int result = chars[b].ini.CompareTo(chars[a].ini);
                if (result == 0) {
                    result = chars[b].chara.initiativeBase.CompareTo(chars[a].chara.initiativeBase);
                }
                if (result == 0) {
                    result = chars[b].chara.attr("GE").CompareTo(chars[a].chara.attr("GE"));
                }
                return result;
            });
        }

        // ################################################################################
        // AI handling
        // ################################################################################

		//Initialize AI
        public void initializeAI() {
            // pcai and npcai mirror each other: each side's team list is the other's opponent
            // list.
            pcai.bs = this;
            npcai.bs = this;
            // The lists are appended, not cleared, so a second call would add every character
            // twice. lastTarget is reset in initAI, though.
            foreach (var bc in chars) {
                if (bc.isnpc) {
                    pcai.opponentList.Add(bc);
                    npcai.teamList.Add(bc);
                } else {
                    npcai.opponentList.Add(bc);
                    pcai.teamList.Add(bc);
                }
            }
            pcai.initAI();
            npcai.initAI();
        }

        // ################################################################################
        // Combat System Handling
        // ################################################################################
        private void logCombat(string txt) {
            MCPIF.LogDiceroll(txt);
        }

        // ################################################################################
        // Attack and spell handling
        // ################################################################################

		//Attack another character
        public void calculateAttack(BattleCharacter at, BattleCharacter pa, bool isMelee, bool isThrow = false) {
            // The attack roll happens first. Whether a block is spent is decided independently of
            // that roll.
            PRIVIVAN.Dice.RollResult atkresult = at.chara.checkWeapon("AT", 0);
            // A block applies only to melee and only while the defender has one left. It is spent
            // even when the attack then misses.
            catkDidBlock = pa.blocksLeft <= 0 ? false : isMelee;
            if (catkDidBlock) {
                pa.blocksLeft--;
            }
            // The attack allowance drops whether or not the attack hits.
            if (isMelee) {
                at.meleeLeft--;
            } else {
                at.rangedLeft--;
            }
            if (atkresult == PRIVIVAN.Dice.RollResult.success || atkresult == PRIVIVAN.Dice.RollResult.criticalsuccess) {
                if (isMelee) {
                    Debug.Log("calculateAttack isMelee");
                    if (catkDidBlock) {
                        PRIVIVAN.Dice.RollResult defenseaction = pa.chara.checkWeapon("PA", 0);
                        if (defenseaction == PRIVIVAN.Dice.RollResult.success || defenseaction == PRIVIVAN.Dice.RollResult.criticalsuccess) {
                            this.catkResult = "block";
                            this.catkDamage = 0;
                        } else {
                            this.catkResult = "blockHit";
                            // catkDamage 1 marks a hit that still needs a damage roll. The real
                            // amount replaces it below.
                            this.catkDamage = 1;
                        }
                    } else {
                        logCombat(String.Format("Defender {0} no more blocks available", pa.cname));
                        this.catkResult = "hit";
                        this.catkDamage = 1;
                    }
                } else {
                    logCombat(String.Format("Defender {0} ranged attack unblockable", pa.cname));
                    this.catkResult = "hit";
                    this.catkDamage = 1;
                }
            } else {
                this.catkResult = "miss";
                this.catkDamage = 0;
            }
            if (catkDamage == 1) {
                PRIVIVAN.Dice rollDamage;
                if (at.isnpc) {
                    if (isMelee) {
                        // meleeLeft is already decremented here. With numatk 2, the first attack
                        // takes it from 2 to 1 and uses datk1; the second takes it to 0 and uses
                        // datk2.
                        if (at.meleeLeft == 1 || at.npc.def.numatk == 1) {
                            rollDamage = at.npc.def.datk1;
                        } else {
                            rollDamage = at.npc.def.datk2;
                        }
                    } else {
                        if (isThrow) {
                            rollDamage = at.npc.def.dthrow;
                        } else {
                            rollDamage = at.npc.def.dshot;
                        }
                    }
                } else {
                    // For player characters, the damage always comes from the equipped weapon,
                    // whether the attack is melee or ranged.
                    rollDamage = at.pc.currentWeaponDamage;
                }
                // catkDamage becomes whatever dealDamage reports. Death is then read from
                // grounded, not from a threshold here.
                this.catkDamage = pa.chara.dealDamage("Attack from " + at.cname, rollDamage, Damagetype.physical);
                if (pa.grounded) {
                    this.catkResult += "Die";
                    if (pa.isnpc) {
                        handleNPCDeath(pa);
                    }
                }
            }
            // Always reset to 0, so callers never see a stale value from an earlier attack.
            this.catkSpecial = 0;
        }

        //Cast a spell on another character
        public void calculateSpell(BattleCharacter at, BattleCharacter pa, string spellid, int spellSetting) {
            // at.pc is used directly, so the caster must be a player character. For an NPC, pc is
            // null and this line throws.
            var ms = at.pc.magicskills[spellid];
            var res = at.chara.checkSpell(ms.skillname, ms.getModifier(pa.chara));
            if (res.isSuccess) {
                // The setting is applied only after a successful check, so a missed spell leaves
                // the skill's earlier setting in place.
                ms.setSpellSetting(spellSetting);
                ms.exec(res, pa.chara, at.chara);
                if (ms.eff.isPositive) {
                    this.catkResult = "receive";
                } else if (ms.eff.targetDamage > 0) {
                    this.catkResult = "hit";
                } else {
                    this.catkResult = "suffer";
                }
                this.catkDamage = ms.eff.targetDamage;
                // Spells use a death threshold of 5 cLE and set grounded themselves, unlike
                // calculateAttack, which relies on dealDamage.
                if (pa.chara.attr("cLE") <= 5) {
                    this.catkResult += "Die";
                    pa.grounded = true;
                    //Not reducing cLE to not blur the numbers with effect calculations (e.g. what's already been dealt - always show original damage)
                    if (pa.isnpc) {
                        handleNPCDeath(pa);
                    }
                }
            } else {
                this.catkResult = "miss";
                this.catkDamage = 0;
            }
        }

        //if a defeated npc still produces AP for the gamegroup, record that number
        private void handleNPCDeath(BattleCharacter pa) {
            NonPlayerCharacter npc = pa.npc;
            //ignore low-level NPCs
            if (npc.level + 3 <= avgPartyLevel) {
                return;
            }
            //scale the AP by the level difference to the party
            GlobalSettings.CharacterSettings csettings = GlobalSettings.charset;
            int baseap = npc.def.baseap;
            // The multiplier is keyed by the level difference, which can be negative. BaseAP 50 at
            // a multiplier of 1.5 gives 75.
            float xpmult = csettings.getAPMultiplier(npc.level - avgPartyLevel);
            int curr = Mathf.RoundToInt(baseap * xpmult);
            MCPIF.LogDiceroll(String.Format("Logging AP total for monster {1}: BaseAP {2} x Mult {3} = {0}", curr, npc.shortname, baseap, xpmult));
            // Accumulated here for the whole battle and paid out only by awardxp.
            this.xp += curr;
        }

        public void handleDeadCharacter(BattleCharacter bchar) {
            Debug.Log("Handling Death of Character " + bchar.chara.shortname);
            int idx = chars.IndexOf(bchar);
            if (idx != -1) {
                // Only the dead character's queue entry is removed. Other indices stay valid
                // because chars itself is untouched.
                int queueidx = initiativequeue.IndexOf(idx);
                if (queueidx != -1) {
                    initiativequeue.RemoveAt(queueidx);
                }
            }
            // Once grounded, updateOccupation clears the tiles so others can walk there.
            bchar.updateOccupation(board);
        }

        //check whether the battle is over, because one team of characters is dead.
        public bool battleOver() {
            // Index 0 counts standing monsters and index 1 counts standing party members.
            int[] standing = new int[] { 0, 0 };

            foreach (var c in chars) {
                if (c.isnpc && !c.grounded) {
                    standing[0] += 1;
                } else if (!c.isnpc && !c.grounded) {
                    standing[1] += 1;
                }
            }

            // If both sides are down at once, victory wins. While the battle is still running,
            // result keeps its previous value.
            if (standing[0] == 0) {
                result = BattleResult.victory;
            } else {
                if (standing[1] == 0) {
                    result = BattleResult.fleeordie;
                }
            }

            return (standing[0] == 0 || standing[1] == 0);
        }

        //the current BattleCharacter that turn it is, or null
        public BattleCharacter curChar {
            get {
                // Null when the round's queue is empty. checkInventoryMove and estimate
                // dereference it without a check, so they work only during a turn.
                if (initiativequeue.Count > 0) {
                    return chars[initiativequeue[0]];
                }
                return null;
            }
        }

		//Validate whether an inventory position change is valid within this round of battle.
        public string checkInventoryMove(PlayerCharacter pc, string oldpos, string newpos) {
            // Moves inside the backpack (inventory01..21) are free and allowed at any time. Every
            // other move must be a weapon or shield change by the acting character.
            if (oldpos.StartsWith("inventory") && newpos.StartsWith("inventory")) {
                return ""; //no texterror
            }
            BattleCharacter bc = curChar;
            if (bc.chara != pc) {
                // The return values are text keys, with the empty string meaning allowed.
                return "battletext_onlyequiponturn";
            } else {
                if (bc.currBP < 2) {
                    return "battletext_notenoughbp";
                } else if (oldpos != "weapon" && newpos != "weapon" && oldpos != "shield" && newpos != "shield") {
                    return "battletext_onlychangeweapon";
                }
                // The 2 BP are deducted during validation, so call this only when the move will
                // actually be carried out.
                bc.currBP -= 2;
                return "";
            }
        }

		//distance of adjacent tile
        public int adjacentDistance(Tile t1, Tile t2) {
            // Manhattan distance, used as the per-step cost. Between orthogonal neighbours it is
            // 1.
            return Mathf.Abs(t1.X - t2.X) + Mathf.Abs(t1.Y - t2.Y);
        }

		//distance of any tile to the current character using standard metric
        public int estimate(Tile t1) {
            // Measured from the current character's position, not from the path target.
            Point cpos = curChar.position;
            return Mathf.Abs(t1.X - cpos.X) + Mathf.Abs(t1.Y - cpos.Y);
        }

		//Find path between two points on the board
        public Path<Tile> calculatePath(Point start, Point target) {
            // Both points must be on the board, or the dictionary lookup throws. findDistances
            // treats a null path as unreachable.
            Tile fromTile = board[start];
            Tile targetTile = board[target];
            return PathFinder.FindPath<Tile>(fromTile, targetTile, adjacentDistance, estimate);
        }

		//Award Battle XP to the Party
        public void awardxp(string battlename, int extraxp) {
            // Monster AP plus the extra amount is paid only on victory. Fleeing or defeat pays
            // nothing.
            if (result == BattleResult.victory) {
                MCPIF.cp.ap.awardXP("Battle " + battlename + " won", this.xp + extraxp);
            }
        }

		//Calculate the distance between two points
        public int calculateDistance(Point viewer, Point target) {
            float deltaX = viewer.X - target.X;
            float deltaY = viewer.Y - target.Y;
            // Euclidean distance rounded up. Offset (3,4) gives 5, and the diagonal neighbour
            // (1,1) gives 2.
            return Mathf.CeilToInt(Mathf.Sqrt(deltaX * deltaX + deltaY * deltaY));
        }

		//Calculate the line of sight from one point to another on the board
        public Path<Tile> calculateLOS(Point viewer, Point target) {
            // Walks a Bresenham-style line from the viewer. The returned path starts at the
            // viewer's tile and ends at the target or at the first tile that blocks.
            Path<Tile> edges = new Path<Tile>(board[viewer]);
            Point edgepoint;
            int x;
            int y;
            int i;
            int Xdist = target.X - viewer.X;
            int Ydist = target.Y - viewer.Y;
            int Xdir = (int)Mathf.Sign(Xdist);
            int Ydir = (int)Mathf.Sign(Ydist);
            int Xdirp;
            int Ydirp;
            int Xdirb;
            int Ydirb;
            int Xl;
            int Yl;
            int Xg;
            if (Xdist < 0) {
                Xdist = -Xdist;
            }
            if (Ydist < 0) {
                Ydist = -Ydist;
            }
            // Yl is the longer axis and the loop's step count. Xl is the shorter axis, added to
            // the error term Xg on each step. Xdirp is the straight step and Xdirb the diagonal
            // step.
            if (Xdist > Ydist) {
                Xdirp = Xdir;
                Ydirp = 0;

                Xdirb = Xdir;
                Ydirb = Ydir;

                Xl = Ydist;
                Yl = Xdist;
            } else {
                Xdirp = 0;
                Ydirp = Ydir;

                Xdirb = Xdir;
                Ydirb = Ydir;

                Xl = Xdist;
                Yl = Ydist;
            }
            x = viewer.X;
            y = viewer.Y;
            // Starting the error at half the long axis centres the line. From (0,0) to (4,2), Xg
            // starts at 2 and a diagonal step falls on every second iteration.
            Xg = Yl / 2;
            for (i = 0; i < Yl; i++) {
                Xg -= Xl;
                if (Xg < 0) {
                    Xg += Yl;
                    x += Xdirb;
                    y += Ydirb;
                    edgepoint = new Point(x, y);
                    // On a diagonal step of a line that is not a pure diagonal, the corner tile
                    // passed on the long axis is checked too. A tile that cannot be seen through
                    // ends the line there.
                    if (Xdist != Ydist) {
                        if (Xdirp == 0) {
                            edgepoint.X -= Xdirb;
                        } else {
                            edgepoint.Y -= Ydirb;
                        }
                        if (board[edgepoint].Seethrough) {
                            edges = edges.AddStep(board[edgepoint], 1);
                        } else {
                            return edges.AddStep(board[edgepoint], 1);
                        }
                    }
                } else {
                    x += Xdirp;
                    y += Ydirp;
                }
                edgepoint = new Point(x, y);
                // The target tile is always appended whatever it holds. Any other tile must be
                // passable.
                if (edgepoint.X == target.X && edgepoint.Y == target.Y) {     //NO CHECK IF THE TARGET POINT IS AVAILABLE!
                    edges = edges.AddStep(board[edgepoint], 1);
                } else if (board[edgepoint].Passable) {
                    edges = edges.AddStep(board[edgepoint], 1);
                } else {
                    // The blocking tile is included as the last step, so callers must compare the
                    // last tile with the target.
                    return edges.AddStep(board[edgepoint], 1);
                }
            }
            return edges;
        }
    }

	//The class handling any NPC AI aspects
    [Serializable]
    public class BattleAI {

        /// <summary>
        /// A candidate destination. dist starts at 9999 as a placeholder until findDistances fills
        /// in the path cost, and targetid is an index into opponentList.
        /// </summary>
        private struct targetDist {
            public Point tgt;
            public int dist;
            public int targetid;
            public targetDist(Point pt, int d, int tid) {
                tgt = pt;
                dist = d;
                targetid = tid;
            }
        }

        [XmlIgnore]     public List<BattleCharacter> opponentList;
        [XmlIgnore]     public List<BattleCharacter> teamList;

        // this one has to be set from outside, it's Battle State of this battle
        [XmlIgnore]     public BattleState bs;
        /// <summary>
        /// lastTarget runs parallel to teamList and holds an opponentList index, or -1 for none.
        /// Both lists must be changed together.
        /// </summary>
        public List<int> lastTarget;
        public BattleAI() {
            opponentList = new List<BattleCharacter>();
            teamList = new List<BattleCharacter>();
            lastTarget = new List<int>();
        }

		//init battle AI, index all characters
        public void initAI() {
            lastTarget.Clear();
            for (int i = 0; i < teamList.Count; i++) {
                lastTarget.Add(-1);
            }
        }

        private void thinkLog(string txt) {
            Debug.Log("AILog: " + txt);
        }

        private void sortTarget(List<targetDist> targets) {
            targets.Sort((a, b) => { return a.dist.CompareTo(b.dist); });
        }

        private List<targetDist> findAttackPositions(int oppid) {
            List<targetDist> attackPositions = new List<targetDist>();
            BattleCharacter tgt = opponentList[oppid];
            //just check the four free places around to walk
            for (int i = -1; i <= 1; i += 2) {
                Point posp = new Point(tgt.position.X + i, tgt.position.Y);
                if (bs.board.ContainsKey(posp) && bs.board[posp].Passable) {
                    attackPositions.Add(new targetDist(posp, 9999, oppid));
                }
                posp = new Point(tgt.position.X, tgt.position.Y + i);
                if (bs.board.ContainsKey(posp) && bs.board[posp].Passable) {
                    attackPositions.Add(new targetDist(posp, 9999, oppid));
                }
            }
            return attackPositions;
        }

        private void findDistances(ref List<targetDist> targets, Point pos) {
            int index = 0;
            // Unreachable entries are removed in place, so the index advances only when an entry
            // is kept.
            while (index < targets.Count) {
                targetDist t = targets[index];
                string txt = "Calculating cost to destination " + t.tgt + " ";
                Path<Tile> p = bs.calculatePath(pos, t.tgt);
                if (p != null) {
                    txt += "cost is " + p.TotalCost;
                    t.dist = p.TotalCost;
                    targets[index] = t;
                    index++;
                } else {
                    txt += "unreachable";
                    targets.RemoveAt(index);
                }
                thinkLog(txt);
            }
        }

        private void executeAttack(BattleCharacter who, IBattleController bc) {
            int idc = teamList.IndexOf(who);
            // Requires lastTarget[idc] to be set before the call. Both callers set it first.
            BattleCharacter tgt = opponentList[lastTarget[idc]];
            string txt = "Target " + tgt.cname + " is in range";
            // An attack needs at least 3 BP. With less, the character waits instead of attacking.
            if (who.currBP >= 3) {
                txt += "got enough BP, attacking --- done";
                bc.execAttackCharacterAt(tgt);
            } else {
                txt += "not enough BP, waiting --- done";
                bc.execWait();
            }
            thinkLog(txt);
        }

        private targetDist findClosestExit(BattleCharacter who) {
            List<targetDist> exitTargets = new List<targetDist>();
            foreach (var escapetile in bs.escape) {
                exitTargets.Add(new targetDist(escapetile, 9999, -1));
            }
            // With no escape tiles, the result is the sentinel point (-1,-1).
            if (exitTargets.Count > 0) {
                findDistances(ref exitTargets, who.position);
                sortTarget(exitTargets);
                return exitTargets[0];
            }
            return new targetDist(new Point(-1, -1), 9999, -1);
        }

        //simple AI deciding the next action of a character; the action is issued immediately
        public IEnumerator think(BattleCharacter who, IBattleController bc) {
            thinkLog("Starting to Think");
            int wid = teamList.IndexOf(who);
            if (wid == -1) {
                thinkLog(who.cname + " is not on this AI team, waiting");
                bc.execWait();
                return null;
            }
            // A dead character is removed from teamList and lastTarget together to keep their
            // indices aligned.
            if (who.grounded) {
                teamList.RemoveAt(wid);
                lastTarget.RemoveAt(wid);
                thinkLog("current character is dead, doing bcwait");
                bc.execWait();
                return null;
            } else if (who.currBP <= 1) {
                thinkLog("Too few BP to do anything useful, waiting for next turn --- done");
                bc.execWait();
                return null;
            }
            thinkLog("Thinking about move for " + who.cname + ", current position " + who.position);
            if (lastTarget[wid] != -1) {
                BattleCharacter tgt = opponentList[lastTarget[wid]];
                thinkLog("Got lastTarget " + tgt.cname + ", current position " + tgt.position);
                if (tgt.grounded) {
                    lastTarget[wid] = -1;
                    thinkLog("lastTarget " + tgt.cname + " is dead, looking for another");
                } else {
                    // The remembered target is preferred. The AI attacks it if possible, otherwise
                    // walks to its cheapest reachable neighbouring tile.
                    if (who.canAttack(tgt)) {
                        executeAttack(who, bc);
                        return null;
                    } else {
                        //walk closer
                        thinkLog("out of range, walking to it");
                        List<targetDist> attackPositions = new List<targetDist>();
                        attackPositions.AddRange(findAttackPositions(lastTarget[wid]));
                        if (attackPositions.Count > 0) {
                            findDistances(ref attackPositions, who.position);
                        }
                        if (attackPositions.Count > 0) {
                            sortTarget(attackPositions);
                            targetDist r = attackPositions[0];
                            bc.execMoveCharacterTo(bs.board[r.tgt]);
                            thinkLog("found " + attackPositions.Count + " valid attack positions, closest at " + r.dist + " (" + r.tgt + "), moving --- done");
                            return null;
                        } else {
                            thinkLog("No attack positions, looking for another target");
                            lastTarget[wid] = -1;
                        }
                    }
                }
            }
            if (lastTarget[wid] == -1) {
                thinkLog("No lastTarget saved, look for targets");
                //look for neighbour targets
                for (int i = 0; i < opponentList.Count; i++) {
                    BattleCharacter tgt = opponentList[i];
                    if (!tgt.grounded && who.canAttack(tgt)) {
                        lastTarget[wid] = i;
                        executeAttack(who, bc);
                        return null;
                    }
                }
                //next: evaluate which target is the closest to walk to
                List<targetDist> attackPositions = new List<targetDist>();
                for (int i = 0; i < opponentList.Count; i++) {
                    BattleCharacter tgt = opponentList[i];
                    if (!tgt.grounded) {
                        attackPositions.AddRange(findAttackPositions(i));
                    }
                }
                // Otherwise the AI moves toward the cheapest attack position over all standing
                // opponents, and that opponent becomes the new target.
                findDistances(ref attackPositions, who.position);
                if (attackPositions.Count > 0) {
                    sortTarget(attackPositions);
                    targetDist r = attackPositions[0];
                    bc.execMoveCharacterTo(bs.board[r.tgt]);
                    lastTarget[wid] = r.targetid;
                    thinkLog("found " + attackPositions.Count + " valid attack positions, closest at " + r.tgt + " (dist: " + r.dist + "), moving --- done");
                    return null;
                } else {
                    thinkLog("No attack positions, waiting --- done");
                    bc.execWait();
                    return null;
                }
            }
            return null;
        }
    }

    //the class containing battle character information and AI parameters
    public class BattleCharacter {
        /// <summary>
        /// Wraps a Character for one battle, adding position, turn counters and per-round
        /// allowances.
        /// </summary>
        Character _char;            //underlying character vitals
        Point pos;                  //the tile where the character is standing
        List<Point> occ;            //cached list of occupied tile fields of Largesize Monsters
        public FaceDir facing;              //the direction the character is facing ATM
        public int mid;                     //instance id if there are multiple monsters with the same name, e.g. "Zombie 2" to use
        public int ini;                     //current round initiative for battle turn order, reset in Battle.Start()
        public bool turndone;               //if counted as done, move to next in round in Battle.Start()
        public int currBP;                  //current battle points available, reset in Battle.Start()
		public bool grounded;               //state: is the character still alive or unconscious?
		public int blocksLeft;              //available PA attacks to defend themselves from Nahkampf handling
		public int rangedLeft;              //available ranged attacks this round
		public int meleeLeft;               //available melee attacks this round
		public int uniqueid;                //there might be multiple NPCs from the same type (e.g. monsters)
		
		[XmlIgnore]
		public UnityEngine.Object visual; //the game object that represents the character on the battleground

        //when attacking, set these variables to set the Battle Log
        [XmlIgnore]    public string selSpell;
        [XmlIgnore]    public int selSpellSetting; //selected spell setting (-1..+1) or (0..2) if whatever the NPC uses
        [XmlIgnore]    public ActionChoice chosenaction; //when attacking, the kind of action
        private string bcres;

        public bool isnpc {
            get {
                return (_char is NonPlayerCharacter);
            }
        }

        public BattleCharacter() {
            occ = new List<Point>(0);
            grounded = false;
        }


        private void writeToLog(string txt) {
            MCPIF.LogDiceroll(txt);
        }

		//Roll initiative value at the beginning of each battle round, to evaluate turn order
        public void rollIni() {
            // Initiative is a d6 plus initiativeBase. The log shows both parts, for example 4 + 3
            // = 7.
            Dice diceIni = new Dice(6);
            ini = diceIni.roll();
            writeToLog(String.Format("Initiative {0}: {1} + {2} = {3}", cname, _char.initiativeBase, ini, _char.initiativeBase + ini));
            ini += _char.initiativeBase;
            turndone = false;
            // Called every round, so BP, blocks and attack allowances are refilled here.
            currBP = _char.attr("BP"); //when rolling initiative every turn => reset BP points
            if (isnpc) {
                blocksLeft = 1;
                // Monsters that shoot use their shot count. Otherwise they use their throw count.
                rangedLeft = ((this.npc.def.numshot > 0) ? npc.def.numshot : npc.def.numthrow);
                meleeLeft = npc.def.numatk;
            } else {
                blocksLeft = 1;
                rangedLeft = 1;
                meleeLeft = 1;
            }
        }

        //properties

        //get/set the current position
        public Point position {
            get { return pos; }
            // Passes a null board, so setPosition falls back to the current party's battle board.
            set { setPosition(value, null); } //tile can be null here because it is only called at initializeChars and updates are performed on game turn
        }

        //the underlying character vitals
        public Character chara {
            get { return _char; }
        }

        //underlying NPC data, if this character is an NPC
        public NonPlayerCharacter npc {
            get {
                if (this.isnpc) {
                    return _char as NonPlayerCharacter;
                }
                return null;
            }
            set {
                _char = value;
            }
        }

		//underlying PC data
        public PlayerCharacter pc {
            get {
                if (!isnpc) {
                    return _char as PlayerCharacter;
                }
                return null;
            }
        }

		//Short name of this character
        public string cname {
            get {
                // Numbers duplicate monsters, as in "Zombie 2". An mid of 0 leaves the bare name.
                if (isnpc && mid > 0) {
                    return string.Format("{0} {1}", _char.shortname, mid);
                } else {
                    return _char.shortname;
                }
            }
        }

        public BattleCharacter(Character basechar, int _mid = 0) {
            _char = basechar;
            // Links back from the character, so each Character belongs to at most one
            // BattleCharacter at a time.
            _char.bc = this;
            mid = _mid;
            occ = new List<Point>(1);
            bcres = "battle/" + basechar.battleCharResource;
            // The int Range excludes 8, so the facing is one of the eight values 0..7.
            facing = (FaceDir)UnityEngine.Random.Range(0, 8);
        }

		//Set the characters position on the board via tile mapping
        public void setPosition(Point newpos, Dictionary<Point, Tile> board) {
            if (board == null) {
                board = MCPIF.cp.bs.board;
            }
            if (board != null) {
                // The old tiles are freed before moving, so the character never occupies two
                // places at once.
                foreach (Point p in occ) {
                    board[p].hasCharacter = false;
                }
            }
            this.pos = newpos;
            occ.Clear();
            // occ holds only the anchor tile here, so one tile is marked per character.
            occ.Add(this.pos);
            if (board != null) {
                updateOccupation(board);
            }
        }

		//Update the mapping of this character's position to tiles
        public void updateOccupation(Dictionary<Point, Tile> board) {
            foreach (Point p in occ) {
                // Writing !grounded means this same call frees the tiles once a character falls.
                board[p].hasCharacter = !grounded;
            }
        }

		//Name of the visual Character resource
        public string visualCharResource {
            get {
                return bcres;
            }
        }

        public void checkWeaponReady() {
            if (!isnpc) {
                pc.checkWeaponReady();
            } else {
                Debug.Log("BChar checkWeaponReady: NPCs always ready");
            }
        }

        public void weaponPostAttackHandling(BattleState bs) {
            if (!isnpc) {
                if (pc.inventory["weapon"] != null) {
                    Item curItem = pc.inventory["weapon"];
                    Item pcshield = pc.inventory["shield"];
                    List<ItemEffect> needammolist = pc.hasItemEffect("needammo");
                    // Ammunition is drawn from the stack in the shield slot, one per attack, and
                    // the slot empties at 0.
                    if (needammolist.Count > 0) {
                        Debug.Log("Reducing Shield Item " + pcshield.name + " count " + pcshield.count + " by 1");
                        pc.inventory["shield"].count -= 1;
                        if (pcshield.count <= 0) {
                            pc.inventory["shield"] = null;
                        }
                    } else {
                        Debug.Log("BC weaponPostAttack: no ammo required");
                    }
                    List<ItemEffect> throwlist = pc.hasItemEffect("throwing");
                    if (throwlist.Count > 0) {
                        // A thrown item goes to the battle loot unless checkBF returns true.
                        // Either way one is taken from the stack.
                        if (!curItem.checkBF()) {
                            bs.loot.AddItem(curItem, 1);
                        }
                        curItem.count -= 1;
                        if (curItem.count <= 0) {
                            pc.inventory["weapon"] = null;
                        }
                    } else {
                        Debug.Log("BC weaponPostAttack:not a throwing weapon");
                    }
                    // Weight and AT/PA are recomputed because the equipped items may have changed.
                    pc.updateInventoryWeight();
                    pc.updateATPA();
                } else {
                    Debug.Log("BC weaponPostAttack:No Weapon, no ammoneed");
                }
            } else {
                Debug.Log("BC weaponPostAttack:NPCs don't need ammo");
            }
        }

		//Name of the large size character portrait resource
        public string imageCharResource {
            get {
                if (isnpc) {
                    // NPC portraits use the skeleton image for that one resource and the orc image
                    // for all others.
                    return this.bcres == "battle/skeleton_accessory" ? "battle/monsterportrait/skeleton" : "battle/monsterportrait/orc";
                }
                return pc.charpic;
            }
        }

		//True if the character is equipped with a ranged weapon ready to use
        public bool isRanged {
            get {
                if (isnpc) {
                    return (npc.def.numshot > 0 && npc.currentWeapon == cAttackType.ranged) || (npc.def.numthrow > 0 && npc.currentWeapon == cAttackType.throwing);
                }
                return pc.isRangedWeapon;
            }
        }

		//True if the character can attack another character
		public bool canAttack(BattleCharacter bc) {
			// Spellcasters need only a ranged attack left, with no distance check.
			if (this._char.canDoMagic) {
				return this.rangedLeft >= 1; 
			}
			Vector2 distance = new Vector2( bc.position.X - pos.X, bc.position.Y - pos.Y );
			if (isRanged) {
				// Ranged attacks need a distance of at least 2, so even a diagonal neighbour at
				// 1.41 is too close.
				return distance.magnitude >= 2.0f && rangedLeft >= 1;
			} else {
				// Melee needs exactly one orthogonal step, since sqrMagnitude 1. Diagonal
				// neighbours (sqrMagnitude 2) cannot be hit in melee.
				return distance.sqrMagnitude == 1.0f && meleeLeft >= 1;
			}
		}

		//True if the character still has a block left this round
		public bool canDefend() {
			return ( blocksLeft > 0 );
		}
    }
}
