/*
 * Keeps the saved game state around the adventuring group: one or more PartyPart groups with
 * activeParty picking the current one, plus town, dungeon, quest, tip, god and general state, game
 * time, weather and battle state. XP, damage, durable effects and thirst go to every part, which
 * passes them to each character, while location changes and new members go only to the active
 * part. doSave prunes expired building states before the parts save themselves. After doLoad,
 * loadingComplete must be called to end the window in which setLocation is ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	// A bunch of characters that are keeping together while adventuring
	[Serializable]
	public class Party : ISaveLoad
	{
        // event to fire when a quest has changed state
        public delegate void QuestStateChangedHandler(string questid);
        /// <summary>
        /// Raised by setQuestState with the quest id, after the new step is stored and triggers are
        /// cleaned up, so handlers see the updated state.
        /// </summary>
        public event QuestStateChangedHandler queststatechanged;

		public List<PartyPart> partypart;
		public int activeParty;
		public SerializableStringDictionary<DungeonState> dungeonstate;
		public SerializableStringDictionary<TownState> townstate;
		public MapState mapstate;
		public SerializableStringDictionary<QuestState> queststate;

        // tips earned while playing
        public SerializableStringDictionary<QBTipArea> tips;

		public SerializableStringDictionary<GeneralState> genstate;
		public List<int> knownPlaces;
		public bool[] mappieces;
		public int[] guardlist;
		/// <summary>
		/// Game time as a raw float; ctime wraps it in a PRIVIVANTime, and doSave compares building
		/// expiry timestamps against it.
		/// </summary>
		public float currentTime;
		/// <summary>
		/// Non-null exactly while a battle is running, which is what inBattle reports.
		/// </summary>
		public BattleState bs;
		public Journey journey;
		public WeatherForecast weather;
		public SchickmapState schickmap;
		public string ISactive;
		public string ISid;

		/// <summary>
		/// Not saved: set by doLoad and cleared by loadingComplete, and while true setLocation
		/// discards position updates.
		/// </summary>
		[XmlIgnore]
		public bool isLoading;

		/// <summary>
		/// Not saved: doLoad resets it to the general area, and advanceCurrentTime passes it to the
		/// weather update.
		/// </summary>
		[XmlIgnore]
		public WeatherForecast.Area area;


		// By now in the Game plan: 
		//            1-6 Characters in a Party
		//            0-1 Companions
		//            0-3 Carried Characters (Ponies are also Persons for now)
		public void filldummydata()
		{	
			// Replaces any existing parts with one part of six preset characters, ids 1 to 6,
			// placed at (58, 1, 13) with rotation 0 in a fixed town, and leaves activeParty at 0.
			activeParty = 0;
			partypart = new List<PartyPart>();
			PartyPart pp1 = new PartyPart();
			PlayerCharacter pc1 = new PlayerCharacter("Arbosch", "Arbosch von Thule");
			PlayerCharacter pc2 = new PlayerCharacter("Hjaldis", "Hjaldis Elfenschwarum");
			pc1.attribs["AE"].val = 27;
			pc1.attribs["cAE"].val = 20;
			pc1.attribs["Level"].val = 2;
			pc1.attribs["XP"].val = 150;
			pc2.attribs["XP"].val = 55;
			
			pc1.addDurableEffect("betrunken", true);
			pc1.charpic = "images/charpic_01";
			pc2.charpic = "images/charpic_02";
			pc1.id = 1;
			pc2.id = 2;

			pp1.character.Add(pc1);
			pp1.character.Add(pc2);
			
			pc1 = new PlayerCharacter("Rhenaya", "Rhenaya Schwertschwinger");
			pc2 = new PlayerCharacter("Talimee", "Talimee Minnesang");
			pc1.charpic = "images/charpic_03";
			pc2.charpic = "images/charpic_04";
			pc1.id = 3;
			pc2.id = 4;
			
			pp1.character.Add(pc1);
			pp1.character.Add(pc2);
			
			pc1 = new PlayerCharacter("Tamion", "Tamion der Graue");
			pc2 = new PlayerCharacter("Yarano", "Yarano Dunkelbaum");
			pc1.charpic = "images/charpic_05";
			pc2.charpic = "images/charpic_06";
			pc1.id = 5;
			pc2.id = 6;
			
			pp1.character.Add(pc1);
			pp1.character.Add(pc2);
			
			Vector3 _pos;
			_pos = new Vector3();
			_pos.x = 58;
			_pos.y = 1;
			_pos.z = 13;

            pp1.setLocation(_pos, 0, "Thorwal");
			
			partypart.Add(pp1);
		}
			
		/// <summary>
		/// Moves only the active part, and its dungeon stays as it is because no dungeon is passed
		/// on.
		/// </summary>
		public void setLocation(Vector3 pos, float rot)
		{
			// Without this check, position updates arriving between doLoad and loadingComplete
			// would overwrite the loaded location.
			if (isLoading ==true) {
				return;
			}
			// An activeParty index outside partypart is swallowed here, leaving every location
			// unchanged.
			try {
				partypart[activeParty].setLocation(pos, rot);
			}
			catch (ArgumentOutOfRangeException )
			{
				// Something is wrong, but we might want to fix it manually in the save
				// no way to recover - maybe let user create new party?
			}
			
		}
		
		public void setDungeon(string newdng)
		{
			// Only a single part may change dungeon; with more than one this throws, and with none
			// the index below throws ArgumentOutOfRangeException.
			if (partypart.Count > 1) {
				throw new  NotSupportedException("Dungeon changes only as a single party");
			}
			partypart[0].loc.dungeon  = newdng;
		}

		public PRIVIVANTime ctime
		{
			get
			{
				return new PRIVIVANTime(currentTime);
			}
		}

		public PartyPart active()
		{
			return partypart[activeParty];
		}
		
		public PartyPart ap
		{
			get 
			{
				return partypart[activeParty];
			}
		}
		
		
		// Save and Load
		public Party() 
		{
            // Every dictionary and list starts empty and non-null, while weather, bs and journey
            // stay null until set; doLoad creates weather if it is still null.
            ISactive = "";
            ISid = "";
			dungeonstate = new SerializableStringDictionary<DungeonState>();
			townstate = new SerializableStringDictionary<TownState>();
			genstate = new SerializableStringDictionary<GeneralState>();
			mapstate = new MapState(); 
			queststate = new SerializableStringDictionary<QuestState>();
            tips = new SerializableStringDictionary<QBTipArea>();
			isLoading = false;
			partypart = new List<PartyPart>(); 
			activeParty = 0;
			guardlist = new int[3];
			for (int i=0; i< 3; i++) {
				guardlist[i] = -1;
			}
			mappieces = new bool[9];
			knownPlaces = new List<int>();
			schickmap = new SchickmapState();
		}

		public void doSave()
		{
			// Remove any leftover building states
            List<string> _toremove = new List<string>();
			// Building states whose expires timestamp lies before currentTime are dropped, and
			// states without an expiry are kept: expires 100 with currentTime 150 is removed, 200
			// is kept.
			foreach (TownState _t in townstate.Values)
			{
                // Keys are gathered first and removed after the inner loop, since removing from a
                // dictionary while enumerating its Keys throws.
                _toremove.Clear();
				foreach(string _bid in _t.bldstate.Keys)
				{
					BuildingState _bs = _t.bldstate[_bid];
					if ( (_bs.expires != null) &&   _bs.expires.timestamp < currentTime) {
                        _toremove.Add(_bid);
					}
				}

                if (_toremove.Count > 0)
                {
                    foreach (string _r in _toremove)
                    {
                        _t.bldstate.Remove(_r);
                    }
                }
			}
			for (int i=0; i< partypart.Count; i++)
			{
				partypart[i].doSave();
			}
		}
		
		public void doLoad()
		{
			// Stays true until loadingComplete is called; doLoad itself does not clear it.
			isLoading = true;
			for (int i=0; i< partypart.Count; i++)
			{
				partypart[i].doLoad();
			}
            QuestDefinition.initGlobalTriggers();
			QuestDefinition.cleanupTriggers(queststate);
			area = WeatherForecast.Area.general;
			if (weather == null) {
				weather = new WeatherForecast();
				weather.calcWeather(ctime.season, WeatherForecast.Area.general, true, true, true, true);
			}

		}

		public void loadingComplete()
		{
			isLoading = false;
		}
		
		public void awardXP(string reason, int amount)
		{
			foreach(PartyPart _pp in partypart)
			{
                // Each part gets the full amount for every able character, not a share: divide is
                // false and characters who cannot act are skipped.
                _pp.awardXP(reason, amount, false, true);
			}
		}
		
		public void dealDamage(string reason, Dice amount,  Damagetype tp = Damagetype.physical, bool mandatory = false)
		{
			foreach(PartyPart _pp in partypart)
			{
				_pp.dealDamage(reason, amount, tp, mandatory);
			}
		}

		public void addDurableEffect(string intname)
		{
			foreach(PartyPart _pp in partypart)
			{
				_pp.addDurableEffect(intname);
			}
		}
		
		public void dealDamage(string reason, int fixedamount, Damagetype tp = Damagetype.physical, bool mandatory = false)
		{
			foreach(PartyPart _pp in partypart)
			{
				_pp.dealDamage(reason, fixedamount, tp, mandatory);
			}
		}
		
		// Break a Party part Off from the Active one
		public string createPartyPart(List<PlayerCharacter>  members)
		{
			PartyPart _newpp = new PartyPart();
			// The new part starts where the active part is, including its dungeon and last trigger
			// id.
			_newpp.setLocation(ap.loc.coords, ap.loc.rotation, ap.loc.dungeon);
			_newpp.lastTrigger = ap.lastTrigger;
			foreach(PlayerCharacter pc in members)
			{
				// Members are moved out of the active part; activeParty is not changed, so the
				// remaining group stays active.
				ap.character.Remove(pc);
				_newpp.character.Add(pc);
			}
			partypart.Add(_newpp);
			return _newpp.guid; // return guid so the user know the name of the partypart
		}
		
		// Have the members set their busy state back to "", so they can do something again
		public void resetBusy()
		{
			// Covers every character in every part, not only the active one, and also resets
			// magicUses to 0.
			foreach(PartyPart _pp in partypart)
			{
				foreach(PlayerCharacter _pc in _pp.character)
				{
					_pc.campDuty = "";
					_pc.magicUses = 0;
				}
			}
		}
		
		//  return THE current state of a quest, but don't update anything
		public QuestState getQuestState(string qid)
		{
			// An unknown id yields a new QuestState that is not stored, so reading never adds
			// entries.
			if (queststate.ContainsKey(qid)) {
				return queststate[qid];
			} else {
				return new QuestState();
			}
		}
		
		//  Get the current definition of the quest 
		public QuestDefinition getQuest(string qid)
		{
			// The returned definition is the shared object from QuestDefinition.quest, with its
			// cstep set in place from the saved step; unknown ids throw KeyNotFoundException.
			if (QuestDefinition.quest.ContainsKey(qid)) {
				QuestDefinition _qd;
				_qd = QuestDefinition.quest[qid];
				_qd.cstep = getQuestState(qid).step;
				return _qd; 
			}
			throw new KeyNotFoundException("Quest width id " + qid + " unknown in Quest Definition!");
		}
		
		public QuestDefinition[] getActiveQuestsByTown(string town, bool needBuilding = true)
		{
			List<QuestDefinition> _res = new List<QuestDefinition>();
			// Only quests with saved state and a known definition are considered, and each one's
			// shared definition gets cstep updated along the way.
			foreach (string qid in queststate.Keys) {
				if (QuestDefinition.quest.ContainsKey(qid)) {
					QuestDefinition _qd;
					_qd = QuestDefinition.quest[qid];
					QuestState _qs = queststate[qid];
					_qd.cstep = _qs.step;
					QuestDefinition.QuestStep _qds = _qd.currentstep;
					if (_qds.town == town) {
						// With needBuilding, a matching step that names no building is left out;
						// without it, every step in the town is returned.
						if (needBuilding == true && _qds.bld == "") {
							// nothing
						} else {
							_res.Add(_qd);
						}
					}
				} 
			}
			return _res.ToArray();
		}

		// function allows the setting of new quest states
		public void setQuestState(string qid, int s)
		{
			Debug.Log("Setting Quest State " + qid + " to " + s);
			// Unknown ids are added with the given step and known ones overwritten, then triggers
			// are cleaned against the whole state before listeners are told.
			if (queststate.ContainsKey(qid)) {
				queststate[qid].step = s;
			} else {
				queststate.Add( qid, new QuestState(s));
			}
			QuestDefinition.cleanupTriggers(queststate);
            if (queststatechanged != null)
            {
                queststatechanged(qid);
            }
		}
		
        public void addTip(int tipid, string area)
        {
            // The area entry is created on its first tip; repeated tip ids within an area are
            // ignored by QBTipArea.
            if (!tips.ContainsKey(area))
            {
                tips.Add(area, new QBTipArea());
            }
            tips[area].addTip(tipid, area);
        }

		public bool hasBuildingState(string town, string id)
		{
			if (townstate.ContainsKey(town) == false) {
				return false;
			}
			return townstate[town].bldstate.ContainsKey(id);
		}
		
		public TownState getTownState(string town)
		{
			// A missing town is created and stored, so calling this adds an entry to townstate,
			// unlike hasBuildingState.
			if (townstate.ContainsKey(town) == false) {
				townstate.Add(town, new TownState());
			}
			return townstate[town]; 
		}
		
		public BuildingState getBuildingState(string town, string id)
		{
			TownState _ts = getTownState(town);
			// A missing building gets a default BuildingState stored, which doSave keeps unless it
			// is given an expiry in the past.
			if (_ts.bldstate.ContainsKey(id) == false) {
				_ts.bldstate.Add(id, new BuildingState());
			}
			
			return _ts.bldstate[id];
		}
		
		public void setBuildingState(string town, string id, BuildingState bs)
		{
			TownState _ts = getTownState(town);
			if (_ts.bldstate.ContainsKey(id) == true) {
				_ts.bldstate[id] = bs;
				return;
			}
			
			_ts.bldstate.Add(id, bs);
			return;
		}
		
		public bool hasGeneralState(string id)
		{
			return genstate.ContainsKey(id);
		}

		public GeneralState getGeneralState(string id)
		{
			if (genstate.ContainsKey(id)) {
				return genstate[id];
			} else {
				genstate.Add(id, new GeneralState());
				return genstate[id];
			}
		}

		public string getGodstateName(GodChoice gc)
		{
			// Ifirn shares Firun's entry and Swafnir shares Efferd's; for example
			// GodChoice.Swafnir gives "godstate_Efferd".
			if (gc == GodChoice.Ifirn) {
				gc = GodChoice.Firun;
			}
			if (gc == GodChoice.Swafnir) {
				gc = GodChoice.Efferd;
			}
			return "godstate_" + gc.ToString();
		}

        public void modifyAllGodState(int delta)
        {
            foreach (GodChoice gc in Enum.GetValues(typeof(GodChoice)))
            {
                // Ifirn and Swafnir are skipped because they map onto the Firun and Efferd
                // entries, which would otherwise change twice.
                if (gc != GodChoice.Ifirn && gc != GodChoice.Swafnir)
                {
                    modifyGodState(gc, delta);
                }
            }

        }

		public GeneralState getGodState(GodChoice gc)
		{
			GeneralState _gs = getGeneralState(getGodstateName(gc));
			// sval is rewritten on every read with the numeric value of the GodChoice passed in.
			_gs.sval = ((int)gc).ToString();
			return _gs;
		}

		public void modifyGodState(GodChoice gc, int delta)
		{
			GeneralState _gs = getGodState(gc);
			_gs.val += delta;
			

		}

		public void modifyThirst(int mod)
		{
			foreach(PartyPart pp in partypart)
			{
				pp.modifyThirst(mod);
			}
		}
		
		public void removeBuildingState(string town, string id)
		{
			if (townstate.ContainsKey(town) == false) {
				return;
			}
			TownState _ts = townstate[town];
			if (_ts.bldstate.ContainsKey(id) == false) {
				return;
			}
			_ts.bldstate.Remove(id);
		}
		
		// Remove a condition or effect that is valid for the entire party
		public void removeDurableEffect(string intname, bool removeAll = true)
		{
			foreach(PartyPart _pp in partypart)
			{
				_pp.removeDurableEffect(intname, removeAll);
			}
		}

		public PartyPart byGUID(string guid)
		{
			foreach(PartyPart _pp in partypart)
			{
				if (_pp.guid == guid)
				{
					return _pp;
				}
			}
			throw new KeyNotFoundException("guid " + guid + " not found in partypart list");
		}

        public bool tipKnown(string tipcode)
        {
            // Expects an area and a number joined by exactly one underscore, the form QBTipArea
            // builds: "tipswaffen_3" checks tip 3 in area tipswaffen. Any other number of parts
            // returns false, and a non-numeric number logs a warning.
            string[] _t = tipcode.Split(new string[] { "_" }, StringSplitOptions.None);
            if (_t.Length == 2)
            {
                int _i;
                if (!int.TryParse(_t[1], out _i))
                {
                    Debug.LogWarning("error parsing for tipcode " + tipcode + ", failed to parse " + _t[1]);
                    return false;
                }
                if (!tips.ContainsKey(_t[0]))
                {
                    return false;
                }
                return tips[_t[0]].containsTip(_i);
            }
            return false;
        }

        public string getGeneralTip(string tipsprefix)
        {
            int _min = 0;
            int _max = -1;
            // Unknown prefixes leave _max at -1, which makes the method return an empty string.
            switch (tipsprefix)
            {
                case "tipswaffen":
                    _max = GlobalSettings.tipsWaffenMax;
                    break;
                case "tipsgemischt":
                    _max = GlobalSettings.tipsGemischtMax;
                    break;
                case "tipskraeuter":
                    _max = GlobalSettings.tipsKraeuterMax;
                    break;
            }
            if (_max != -1)
            {

                // Random.Range excludes its upper bound for ints, so the +1 makes _max reachable:
                // a max of 5 picks from 0 to 5, and the drawn tip is recorded as known.
                int _r = UnityEngine.Random.Range(_min, _max+1);
                addTip(_r, tipsprefix);
                return CraftyLocalization.Loca(tipsprefix + "_" + _r.ToString());
            }
            return "";
        }


		// it can take a lot of time to add things up, do it in one go
		public List<WhoWhat> advanceCurrentTime(float delta)
		{
            // Time is advanced before the parts are processed; the old and new times are kept to
            // compare their dateFraction.
            float oldtime = currentTime;
			currentTime += delta;
            List<WhoWhat> _res = new List<WhoWhat>();
            PRIVIVANTime _tpre = new PRIVIVANTime(oldtime);
            PRIVIVANTime _tpost = new PRIVIVANTime(currentTime);
			
			foreach(PartyPart _pp in partypart)
			{
				// Within each part, effect expiration runs before hunger and thirst for the
				// elapsed delta, and the resulting messages are collected.
				_pp.runEffectExpiration();
				_res.AddRange(_pp.runHungerAndThirst(delta));
			}

            // Weather changes only when the date fraction differs between old and new time, and
            // needs weather to be non-null, which doLoad ensures.
            if (_tpre.dateFraction != _tpost.dateFraction)
            {
                weather.updateWeather(_tpost.season, area);
            }
            return _res;
		}
		
		// How many characters carrying are in this party (optionally excluding companions) (needed for BE calculation)
		public int getPartyCount(bool includeComp = true)
		{
			// Counts across all parts, not just the active one; with includeComp false, companions
			// are left out.
			int _res = 0;
			foreach(PartyPart _pp in partypart)
			{
				foreach(PlayerCharacter _pc in _pp.character)
				{
					if (_pc.isCompanion == false || includeComp == true) {
						_res++;
					}
				}
			}
			return _res;
		}
		
		public bool spaceForCompanion()
		{
			// True only when no part holds any companion, so the whole party can have at most one.
			int _comp = 0;
			foreach(PartyPart _pp in partypart)
			{
				foreach(PlayerCharacter _pc in _pp.character)
				{
					if (_pc.isCompanion == true) {
						_comp++;
					}
				}
			}
			return (_comp==0);
		}
		
		public void addCharacter(PlayerCharacter pc)
		{
			// Limits apply across all parts: one companion and six non-companions in total, and
			// the new character joins the active part.
			if (pc.isCompanion && !spaceForCompanion()) {
				throw new RPGException("Hat bereits einen NPC");
			}
			if (!pc.isCompanion && getPartyCount(false) >= 6) {
				throw new RPGException("Maximale Partygröße");
			}
			ap.addCharacter(pc);
		}
		
		public bool partyIsDead()
		{
			
			// True only if every part is dead; an empty part list, or parts without characters,
			// count as dead.
			foreach(PartyPart _pp in partypart)
			{
				if (_pp.PartyIsDead() == false) {
					return false;
				}
			}
			return true;
		}
		
		// is the party currently busy with a battle? (meaning don not show the normal party menus)
		public bool inBattle
		{
			get
			{
				return (bs != null);
			}
			
		}

        public int getPartypartForCharacter(PlayerCharacter pc)
        {
            // Returns the index of the first part holding pc, or -1 when none does.
            for (int i = 0; i < partypart.Count; i++)
            {
                if (partypart[i].character.Contains(pc))
                {
                    return i;
                }
            }
            return -1;
        }
		
	}

	// This is a message sent to every (each) character
	// used to notify of condition changes
	public class WhoWhat
	{
		/// <summary>
		/// advanceCurrentTime returns these, one for each hunger or thirst message.
		/// </summary>
		public WhoWhat(PlayerCharacter pc, string message)
		{
			who = pc;
			what = message;
		}
		public PlayerCharacter who;
		public string what;
	}
		
}
