/*
 * Runs a dungeon location in the scene. It loads a dungeon definition, binds each floor's child
 * object, spawns trigger objects, and seeds or restores per-dungeon state for triggers, chests,
 * doors and item sets. It registers functions with a Jurassic JavaScript engine so the dungeon
 * script can read and change doors, objects and special state, move or turn the party, and start
 * battles. Trigger entries and door or chest clicks go to script handlers first; if a handler does
 * not stop them, the view handles fights and stairs or builds a menu for the clicked object. That
 * object is held in dio, which the lockpick, run-in and Foramen flows act on and which LateUpdate
 * clears once the party walks away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using UnityEngine;

using Jurassic;
using Jurassic.Library;

using PRIVIVAN;
using PRIVIVAN.Model;

public class DungeonView : LocationView {
	/// <summary>
	/// Definition loaded by loadDD; its level collection is keyed by floor number and supplies each
	/// floor's triggers, fights, chest data and door data.
	/// </summary>
	public PRIVIVAN.Model.Dungeondefinition dd;
	/// <summary>
	/// Instantiated once per spawned trigger; initDungeon resizes its BoxCollider and configures
	/// its TriggerView when present.
	/// </summary>
	public GameObject triggerprefab;
	/// <summary>
	/// Saved dungeon state whose trigger, chest and door entries are keyed "&lt;floor&gt;_&lt;name
	/// or id&gt;"; assigned near the end of initialization.
	/// </summary>
	public DungeonState ds;
	/// <summary>
	/// Floor number to floor GameObject, filled during initialization and used by the currentLevel
	/// setter.
	/// </summary>
	private Dictionary<int, GameObject> golevel;
	/// <summary>
	/// Spawned triggers stored as "&lt;floor&gt;_&lt;trigger name&gt;", and stairs stored under
	/// their own GameObject names; used for teleport, look-at and stair targets.
	/// </summary>
	private Dictionary<string, TriggerView> triggers;
	/// <summary>
	/// The door or chest currently selected for the interaction menu; null when nothing is
	/// selected.
	/// </summary>
	private DungeonInteractionObject dio;
	private int _clevel;

	/// <summary>
	/// Compared with a squared distance in LateUpdate, so 16 drops the selection once the party is
	/// more than 4 units away.
	/// </summary>
	public static float clickDist = 16f;
	/// <summary>
	/// The setter rejects floors that are absent from the definition. Only the dungeon named
	/// "dngship" also shows the chosen floor object and hides the others.
	/// </summary>
	public int currentLevel {
		get {
			return _clevel;
		}
		set {
			if (!dd.level.ContainsKey(value))
				throw new NotSupportedException("floor " + value + " not found in Dungeon!");
			if (dd.intname == "dngship")
				foreach (int level in golevel.Keys)
					golevel[level].SetActive(level == value);
			_clevel = value;
		}
	}
	public Dungeonlevel currentLevelData {
		get {
			return dd.level[_clevel];
		}
	}
	/// <summary>
	/// Searches for the "floor N" child on every access. Any exception from the search is logged
	/// and turned into null, so callers have to check for null.
	/// </summary>
	public GameObject currentLevelGO {
		get {
			try {
				return MCP.findInChildren(gameObject, "floor " + currentLevel);
			} catch (Exception) {
				Debug.LogWarning("didnt find Level " + currentLevel);
				return null;
			}
		}
	}

	public override string displayname {
		get {
			// The key is the intname without its first three characters, with a "d" in front and
			// "_0" after; for example "dngabc" becomes "dabc_0".
			return CraftyLocalization.instance.Get("d" + this.intname.Substring(3)+"_0");
		}
	}

	/// <summary>
	/// Adds the dungeon functions on top of the base ones. Each is cast to the LocationView
	/// delegate type that matches its parameters and return value, and scripts call it by the
	/// registered name.
	/// </summary>
	protected override void InitEngine() {
		base.InitEngine();
		engine.SetGlobalFunction("setDungeonObjectState", (LocationView.DoubleString)this.setDungeonObjectState);
		engine.SetGlobalFunction("getDungeonObjectState", (LocationView.SingleStringReturn)this.getDungeonObjectState);
		engine.SetGlobalFunction("setDoorState", (LocationView.StringInt)this.setDoorState);
		engine.SetGlobalFunction("getDoorState", (LocationView.StringIntOut)this.getDoorState);
		engine.SetGlobalFunction("lookAtTrigger", (LocationView.SingleString)this.lookAtTrigger);
		engine.SetGlobalFunction("lookAtDIO", (LocationView.SingleString)this.lookAtDIO);
		engine.SetGlobalFunction("teleportToTrigger", (LocationView.StringInt)this.teleportToTrigger);
		engine.SetGlobalFunction("moveToTrigger", (LocationView.StringInt)this.moveToTrigger);
	}

	#region "JS Functions"
	/// <summary>
	/// Turns the party toward pos for duration seconds of real time. Both points are flattened to
	/// y=0, so only yaw changes. Each frame slerps by speed*deltaTime clamped to 0..1; at speed 6
	/// and 60 fps that covers 0.1 of the remaining angle per frame, so the turn eases toward the
	/// target.
	/// </summary>
	IEnumerator lookAtPosition(Vector3 pos, float duration = 0.5f, float speed=6f) {
		float endTime = Time.realtimeSinceStartup + duration;

		Transform pt = MCP.mInst.currentPartyTrans;

		while (endTime > Time.realtimeSinceStartup) {
			Vector3 partypos = pt.position;
			pos.y = 0; partypos.y = 0;
			Vector3 lookdir = pos - partypos;
			Quaternion lookRot = Quaternion.LookRotation(lookdir);
			pt.rotation = Quaternion.Slerp(pt.rotation, lookRot, Mathf.Clamp01(speed * Time.deltaTime));
			yield return new WaitForEndOfFrame();
		}

	}

	/// <summary>
	/// Puts the teleport effect 1.5 units in front of the party and locks movement. After 1.5
	/// seconds it places the party, then keeps movement locked for another 1.5 seconds.
	/// </summary>
	IEnumerator teleportToPosition(LocationState ls) {

		GameObject effectPrefab = Resources.Load("dungeon/teleport", typeof(GameObject)) as GameObject;
		GameObject effect = Instantiate(effectPrefab) as GameObject;
		Transform t = effect.transform;
		t.parent = MCP.mInst.currentPartyTrans;
		t.localPosition = Vector3.forward * 1.5f;

		MCP.lockMovement = true;

		yield return new WaitForSeconds(1.5f);
		MCP.mInst.placePlayerAt(ls, true);

		yield return new WaitForSeconds(1.5f);
		MCP.lockMovement = false;

	}

	/// <summary>
	/// which is a full trigger key such as "2_gate". Only its first character is read as the floor,
	/// so the key must use a single-digit floor.
	/// </summary>
	public virtual void teleportToTrigger(string which, int rotation) {
		if (triggers.ContainsKey(which)) {
			LocationState ls = new LocationState();
			ls.rotation = rotation;
			ls.coords = triggers[which].transform.position;
			currentLevel = Convert.ToInt32(which.Substring(0, 1));
			ls.dlevel = currentLevel;
			// Casts down from 40 units above the trigger, for up to 90 units, against the
			// DungeonFloor layer only, so the party lands on the floor surface at the trigger's x
			// and z. On a miss the trigger's own height is kept.
			int layerMask = 1 << LayerMask.NameToLayer("DungeonFloor");
			RaycastHit hit;
			if (Physics.Raycast(ls.coords+Vector3.up*40f, Vector3.down, out hit, 90, layerMask))
				ls.coords = new Vector3(ls.coords.x, hit.point.y, ls.coords.z);

			// currentLevel is already switched here; the placement itself happens later inside the
			// coroutine.
			StartCoroutine(teleportToPosition(ls));

		} else {
			MCP.LogWarning("Trigger " + which + " not found in teleportToTrigger");
		}

	}

	/// <summary>
	/// Resolves the target the same way as teleportToTrigger, but places the party at once, with no
	/// effect and no movement lock.
	/// </summary>
	public virtual void moveToTrigger(string which, int rotation) {
		if (triggers.ContainsKey(which)) {
			LocationState ls = new LocationState();
			ls.rotation = rotation;
			ls.coords = triggers[which].transform.position;
			currentLevel = Convert.ToInt32(which.Substring(0, 1));
			ls.dlevel = currentLevel;
			int layerMask = 1 << LayerMask.NameToLayer("DungeonFloor");
			RaycastHit hit;
			if (Physics.Raycast(ls.coords + Vector3.up * 40f, Vector3.down, out hit, 90, layerMask))
				ls.coords = new Vector3(ls.coords.x, hit.point.y, ls.coords.z);
			Debug.Log("moveToTrigger "+which+", Moving to coordinates "+ls.coords);
			MCP.mInst.placePlayerAt(ls, true);
		} else {
			MCP.LogWarning("Trigger " + which + " not found in teleportToTrigger");
		}

	}

	/// <summary>
	/// Unlike the teleport functions, this takes the bare trigger name and adds the current floor,
	/// e.g. "gate" on floor 1 looks up "1_gate".
	/// </summary>
	public virtual void lookAtTrigger(string which) {
		string triggername = currentLevel+"_"+which;
		if (triggers.ContainsKey(triggername)) {
			Vector3 targetpos = triggers[triggername].transform.position;
			StartCoroutine(lookAtPosition(targetpos, 0.5f,6f));
		} else {
			MCP.LogWarning("Trigger " + triggername + " not found in lookAtTrigger");
		}
	}

	/// <summary>
	/// Accepts either a plain object name on the current floor or the "&lt;floor&gt;_&lt;name&gt;"
	/// form that getDIO handles.
	/// </summary>
	public virtual void lookAtDIO(string which) {
		DungeonInteractionObject dio = getDIO(which);
		if (dio != null) {
			Vector3 targetpos = dio.transform.position;
			StartCoroutine(lookAtPosition(targetpos, 0.5f,6f));
		} else {
			MCP.LogWarning("lookAtDIO: " + which + " not found");
		}
	}

	/// <summary>
	/// The int is cast directly to LockableState, so scripts must pass that enum's numeric values.
	/// The currentLevelGO check only confirms the floors are reachable; getDoor does the actual
	/// door lookup.
	/// </summary>
	public void setDoorState(string doorid, int state) {
		GameObject location = currentLevelGO;
		if (location != null) {

			Door targetdoor = getDoor(doorid);
			if (targetdoor != null)
				targetdoor.setDoorState((LockableState)state, false);
			else {
				errorLog("setDoorState: Unknown Dungeon Doorid " + doorid + ", new state " + state);
			}
		} else {
			errorLog("setDoorState: Not ready yet for dungeon access, currentlevel " + currentLevel);
		}
	}

	/// <summary>
	/// Global fights are tried first through the base class, and only an RPGException from it leads
	/// to the current floor's fights. args[0] is the fight name and the optional args[1] is an
	/// arena that overrides the fight's own. In debug mode only a message is shown. A fight missing
	/// from this floor throws.
	/// </summary>
	public override void startBattle(params object[] args) {
		try {
			base.startBattle(args);
			return;
		} catch (PRIVIVAN.Model.RPGException) { }
		string fight = args[0].ToString();
		string arena = string.Empty;
		if (args.Length>1)
			arena = args[1].ToString();
		if (!_inbattle && !MCP.isDebugMode) {
			if (this.currentLevelData.fight.ContainsKey(fight)) {
				// While this flag is true, triggerEntered and later startBattle calls skip their
				// work.
				_inbattle = true;
				var fd = this.currentLevelData.fight[fight];
				if (arena == string.Empty)
					arena = fd.getArena();

				MCP.startBattle(arena, fd);
			} else {
				throw new PRIVIVAN.Model.RPGException("Failed Starting battle " + fight + ", not found neither global nor in DungeonData");
			}
		} else if (MCP.isDebugMode) {
			if (this.currentLevelData.fight.ContainsKey(fight)) {
				arena = this.currentLevelData.fight[fight].getArena();
			}
			Messagebox.show("Debug-Mode: NOT starting battle " + fight + " in arena " + arena, false);
		}
	}

	/// <summary>
	/// Accepts a plain number, searched on the current floor, or "&lt;floor
	/// digit&gt;_&lt;number&gt;", searched on that floor. For example, "3" finds doorid 3 on the
	/// current floor and "2_5" finds doorid 5 under "floor 2". The first matching door is returned;
	/// other formats and no match give null.
	/// </summary>
	private Door getDoor(string dooridstring) {
		GameObject location;
		int dooridint;
		if (!int.TryParse(dooridstring, out dooridint)) {
			if (dooridstring.Substring(1, 1) == "_") {
				location = MCP.findInChildren(gameObject, "floor " + dooridstring.Substring(0, 1));
				if (location == null) {
					Debug.LogWarning("getDoor floor " + dooridstring.Substring(0, 1) + " not found");
					return null;
				}
				if (!int.TryParse(dooridstring.Substring(2), out dooridint)) {
					Debug.LogWarning("getDoor " + dooridstring + " second part not parsable");
					return null;
				}
			} else {
				Debug.LogWarning("getDoor " + dooridstring + " not parsable AND doesn't contain _ on index 1");
				return null;
			}
		} else {
			location = currentLevelGO;
		}
		Door[] doors = location.GetComponentsInChildren<Door>();

		foreach (var door in doors) {
			if (door.doorid == dooridint)
				return door;
		}
		return null;
	}


	/// <summary>
	/// Returns the door's lock state as its enum integer, or -1 when the id does not resolve, so
	/// scripts can tell a missing door apart from any state.
	/// </summary>
	public int getDoorState(string dooridstring) {
		Door door = getDoor(dooridstring);

		if (door == null) {
			errorLog("getDoorState: Unknown Dungeon Doorid: " + dooridstring);
			return -1;
		}

		return (int)door.lockstate;

	}


	/// <summary>
	/// Uses the same id forms as getDoor but matches on GameObject name; the first object with
	/// exactly that name wins.
	/// </summary>
	protected DungeonInteractionObject getDIO(string objectname) {
		GameObject currentLocationGO;
		string cleanobjectname;
		// if the objectname is composed by floor_xxxx then it has to be searched for in the right floor
		if (objectname.Substring(1,1) == "_") {
			currentLocationGO = MCP.findInChildren(gameObject, "floor " + objectname.Substring(0, 1));
			cleanobjectname = objectname.Substring(2);
		} else {
			currentLocationGO = currentLevelGO;
			cleanobjectname = objectname;
		}

		Debug.Log("Trying to get DIO with name "+objectname+" from origin "+currentLocationGO.name);
		DungeonInteractionObject[] objects = currentLocationGO.GetComponentsInChildren<DungeonInteractionObject>();
		foreach (DungeonInteractionObject candidate in objects) {
			if (candidate.name == cleanobjectname) {
				Debug.Log("Found DIO " + candidate.name + ", returning");
				return candidate;
			}
		}
		Debug.Log("Did not find DIO " + objectname);
		return null;
	}
	/// <summary>
	/// An empty string tells the script the object was unknown; the error log records it as well.
	/// </summary>
	public string getDungeonObjectState(string objectname) {
		DungeonInteractionObject dio = getDIO(objectname);
		if (dio != null) {
			return dio.getState();
		}
		errorLog("getDungeonObjectState: Unknown DO " + objectname + string.Empty);

		return string.Empty;
	}

	public void setDungeonObjectState(string objectname, string val) {
		DungeonInteractionObject dio = getDIO(objectname);
		if (dio != null) {
			Debug.Log("Setting DIO " + objectname + " to value " + val);
			dio.setState(val);

		} else {
			errorLog("setDungeonObjectState: Unknown DO " + objectname + ", new value " + val);
		}
	}

	/// <summary>
	/// Always writes to this dungeon's own state, even for dotted names, which getSpecialState then
	/// reads back from here ahead of global state.
	/// </summary>
	public override void setSpecialState(string valname, string val) {
		if (ds.specialstate.ContainsKey(valname)) {
			ds.specialstate[valname] = val;
		} else {
			ds.specialstate.Add(valname, val);
		}
	}

	public override string getSpecialState(string valname) {
		// Names containing a dot go to global state, unless this dungeon stored them itself
		// (setSpecialState stores every name here). All others belong to this dungeon.
		if (valname.Contains(".") && !ds.specialstate.ContainsKey(valname)) {
			return getGlobalSpecialState(valname);
		}
		// Names never set here and without a dot return an empty string.
		if (ds.specialstate.ContainsKey(valname))
			return ds.specialstate[valname];

		return string.Empty;
	}
	#endregion


	/// <summary>
	/// Replaces dd with a freshly loaded definition from the file named by intname plus ".xml".
	/// </summary>
	public void loadDD() {
		dd = new PRIVIVAN.Model.Dungeondefinition();
		dd.load(intname + ".xml");
	}

	[Obsolete("Only for the last imports!")]
	public void initDungeonLegacy(ref DungeonState state,bool skipjsinit=false) {
		loadDD();
		dio = null;
		RenderSettings.ambientLight = Color.black;
		golevel = new Dictionary<int, GameObject>(dd.level.Count);
		currentLevel = 0;
		Debug.Log("Importing Legacy Dungeon");
		foreach (int i in dd.level.Keys) {
			Dungeonlevel dl = dd.level[i];
			Transform floor = gameObject.transform.FindChild("floor " + i);
			try {
				golevel.Add(i, floor.gameObject);
			} catch (Exception e) {
				Debug.LogWarning("Problem adding level " + i + ", because Floor " + i + " doesn't exist: " + e);
				Debug.Break();
			}

			#region "trigger initialization"
			Debug.Log("Legacy Trigger import: " + dl.trigger.Count + " triggers on floor " + i);
			foreach (Dungeontrigger trigger in dl.trigger) {
				string triggername = i+"_" + trigger.name;
				// Triggers already marked inactive in saved state are not spawned, so spent
				// triggers stay gone after a reload.
				if (state != null && state.trigger.ContainsKey(triggername) && state.trigger[triggername] == TriggerState.inactive) {
					continue;
				}
				if (state != null) {
					if (!state.trigger.ContainsKey(triggername)) {
						state.trigger.Add(triggername, TriggerState.active);
					} else {
						Debug.LogWarning("Duplicate Triggername "+triggername+" in DungeonLevel "+i);
					}
				}

				GameObject triggerGO = Instantiate(triggerprefab) as GameObject;
				triggerGO.transform.parent = floor;
				triggerGO.transform.localPosition = new Vector3(trigger.start.x * 3f, 0f, trigger.start.y * -3);
				triggerGO.name = triggername;
				TriggerView tv = triggerGO.GetComponent<TriggerView>();
				if (tv != null) {
					tv.oneshot = trigger.oneshot;
					if (!tv.oneshot) {
						tv.gameObject.layer = LayerMask.NameToLayer("DungeonClickable");
					}
					tv.msgtarget = gameObject;
				}
			}
			#endregion
		}

		// Passed to the script's InitDungeon so it can tell a fresh dungeon from a loaded one.
		bool newstate = (state == null);
		if (state == null) {
			state = new DungeonState();

			foreach (int i in dd.level.Keys) {
				string levelname = i + "_";
				Dungeonlevel dl = dd.level[i];
				GameObject floor = gameObject.transform.FindChild("floor " + i).gameObject;
				foreach (Dungeontrigger trigger in dl.trigger) {
					state.trigger[levelname + trigger.name] = TriggerState.active;
				}

				Chest[] cs = floor.GetComponentsInChildren<Chest>(true);
				foreach (Chest c in cs) {
					state.chest[levelname + c.chestid] = c.lockstate;
				}

				Door[] doors = floor.GetComponentsInChildren<Door>(true);
				foreach (Door d in doors) {
					state.door[levelname + d.doorid] = d.lockstate;
				}


			}
			// Assigns dd.itemset directly, whereas initDungeon wraps it in a new
			// SerializableStringDictionary.
			state.itemset = dd.itemset;
		} else {
			loadState(state);
		}

		ds = state;
		if (!skipjsinit) {
			InitEngine();
			try {
				engine.Execute(this.dd.script);
				enginecall("InitDungeon", new object[] { newstate });
			} catch (JavaScriptException e) {
				Debug.LogError("Error Parsing Javascript: " + e);
			}
		}
	}

	/// <summary>
	/// Main setup. For every floor it binds the floor object, spawns a trigger for each definition
	/// trigger that is not inactive in state, and registers the floor's Stair views. With no state
	/// it builds one from the definition, falling back to scene values for chests and doors the
	/// definition lacks. loadState then pushes the state into the scene, the script runs
	/// InitDungeon(newstate), and the view starts on floor 0.
	/// </summary>
	public void initDungeon(ref DungeonState state, bool skipjsinit=false) {
		loadDD();
		dio = null;
		RenderSettings.ambientLight = Color.black;
		golevel = new Dictionary<int, GameObject>(dd.level.Count);
		// Initial capacity of five triggers per floor; the dictionary grows as needed.
		triggers = new Dictionary<string, TriggerView>(dd.level.Count*5);
		foreach (int i in dd.level.Keys) {
			Dungeonlevel dl = dd.level[i];
			GameObject floorGO = MCP.findInChildren(gameObject, "floor " + i);
			Transform floor = floorGO.transform;
			try {
				golevel.Add(i, floor.gameObject);
			} catch (Exception e) {
				Debug.LogWarning("Problem adding level " + i + ", because Floor " + i + " doesn't exist: " + e);
				Debug.Break();
			}

			#region "trigger initialization"
			foreach (Dungeontrigger trigger in dl.trigger) {
				// For example, trigger "gate" on floor 1 becomes "1_gate". The same key names the
				// spawned object, its triggers entry and its state entry.
				string triggername = i + "_" + trigger.name;
				if (state != null && state.trigger.ContainsKey(triggername) && state.trigger[triggername] == TriggerState.inactive) {
					continue;
				}
				if (state != null) {
					// A saved state that lacks a trigger gets it added as active.
					if (!state.trigger.ContainsKey(triggername)) {
						state.trigger.Add(triggername, TriggerState.active);
					}
				}

				GameObject triggerGO = Instantiate(triggerprefab) as GameObject;
				triggerGO.transform.parent = floor;
				// Definition coordinates are used as floor-local units, with x mapped to x and y
				// mapped to z; the box keeps the prefab's height.
				triggerGO.transform.localPosition = new Vector3(trigger.start.x, 0f, trigger.start.y);
				BoxCollider bc = triggerGO.collider as BoxCollider;
				bc.size = new Vector3(trigger.size.x, bc.size.y, trigger.size.y);
				triggerGO.name = triggername;
				TriggerView tv = triggerGO.GetComponent<TriggerView>();
				if (tv != null) {
					// Two triggers with the same name on one floor make this Add throw.
					triggers.Add(triggername, tv);
					tv.oneshot = trigger.oneshot;
					// Only repeatable triggers move to the DungeonClickable layer; one-shot
					// triggers keep the prefab's layer.
					if (!tv.oneshot) { 
						tv.gameObject.layer = LayerMask.NameToLayer("DungeonClickable");
					} 
					tv.msgtarget = gameObject; 
				}
			}
			#endregion

			#region "stair initialization"
			// Stairs come from the scene, inactive ones included, and are keyed by GameObject
			// name. A repeated name is logged and the later stair is skipped.
			Stair[] sts = floorGO.GetComponentsInChildren<Stair>(true);
			foreach (Stair st in sts) {
				if (!triggers.ContainsKey(st.name))
					triggers.Add(st.name,st);
				else
				{
					Debug.LogWarning("Duplicate Stairtrigger name "+st.name+ " in DungeonLevel " + i);
				}
			}
			#endregion
		}

		bool newstate = (state == null);
		if (state == null) {
			state = new DungeonState();

			foreach (int i in dd.level.Keys) {
				string levelname = i + "_";
				Dungeonlevel dl = dd.level[i];
				GameObject floor = MCP.findInChildren(gameObject, "floor " + i);
				floor.SetActive(true);
				foreach (Dungeontrigger trigger in dl.trigger) {
					state.trigger.Add(levelname + trigger.name, TriggerState.active);
				}

				Chest[] cs = floor.GetComponentsInChildren<Chest>(true);
				foreach (Chest c in cs) {
					string chestname = levelname + c.chestid;
					// Chest state comes from the floor definition when it has the id. A repeated
					// id in the scene keeps the first entry, and a chest unknown to the definition
					// starts locked.
					if (dl.chest.ContainsKey(c.chestid)) {
						if (!state.chest.ContainsKey(chestname)) {
							state.chest.Add(chestname, dl.chest[c.chestid].state);
						} else {
							Debug.LogWarning("ChestID " + chestname + " already in state, double ID in Scene!");
						}
					} else {
						Debug.LogWarning("ChestID "+chestname+" not present in Dungeondefintion");
						state.chest.Add(chestname, LockableState.locked);
					}
				}

				Door[] doors = floor.GetComponentsInChildren<Door>(true);
				foreach (Door d in doors) {
					string doorname = levelname + d.doorid;
					if (dl.door.ContainsKey(d.doorid)) {
						if (!state.door.ContainsKey(doorname)) {
							state.door.Add(doorname, dl.door[d.doorid].state);
						} else {
							Debug.LogWarning("DoorID " + doorname + " already in state, double ID in Scene!");
						}
					} else {
						Debug.LogWarning("Unknown DoorID "+doorname+" in Dungeondefintion");
						if (!state.door.ContainsKey(doorname)) {
							// Doors unknown to the definition start open or locked according to
							// the door's own open flag.
							state.door.Add(doorname, d.open ? LockableState.open : LockableState.locked);
						} else {
							Debug.LogWarning("DoorID " + doorname + " already in state, double ID in Scene!");
						}
					}
				}


			}
			// openDio looks up chest loot in this copy under keys of the form
			// "chest_<floor>_<chestid>".
			state.itemset = new SerializableStringDictionary<ItemSet>(dd.itemset);
		} 
		// Runs for both new and loaded state, so every chest and door reflects the state before
		// the script starts.
		loadState(state);
		ds = state;

		if (!skipjsinit) {
			InitEngine();
			try {
				engine.Execute(dd.script);
				enginecall("InitDungeon", new object[] { newstate });
			} catch (JavaScriptException e) {
				Debug.LogError("Error Parsing Dungeon Script:\n" + e);
			}
		}

		// Set last, after golevel holds every floor, so the floor toggling for "dngship" covers
		// all floors.
		currentLevel = 0;
	}

	/// <summary>
	/// Copies state into every chest and door on every floor, inactive ones included, and gives
	/// each the "&lt;floor&gt;_&lt;id&gt;" internal name. A door without a state entry is logged
	/// and left unchanged. Each door also receives the state's door dictionary.
	/// </summary>
	private void loadState(DungeonState state) {
		foreach (int i in dd.level.Keys) {
			string levelname = i.ToString() + "_";
			GameObject floor = gameObject.transform.FindChild("floor " + i).gameObject;

			Chest[] cs = floor.GetComponentsInChildren<Chest>(true);
			foreach (Chest c in cs) {
				string chestname = levelname + c.chestid;
				c.lockstate = state.chest[chestname];
				c.internalname = chestname;
			}

			Door[] doors = floor.GetComponentsInChildren<Door>(true);
			foreach (Door d in doors) {
				string doorname = levelname + d.doorid;
				if (!state.door.ContainsKey(doorname)) {
					Debug.LogError("DoorState for " + doorname + " missing!");
					continue;
				}
				d.forceDoorState(state.door[doorname]);
				d.dds = state.door;
				d.internalname = doorname;
			}
		}
	}

	/// <summary>
	/// Does nothing during a battle. Because &amp;&amp; binds tighter than ||, a name containing
	/// "stair" always fires, while other triggers fire only when they are not inactive and are not
	/// the last trigger entered. OnTrigger runs first and may stop further handling. Otherwise a
	/// fight named like the trigger without its floor prefix starts, or a stair asks to travel.
	/// </summary>
	public void triggerEntered(string tname) {
		if (!_inbattle) {
			if (tname.ToLower().Contains("stair") ||
				(!ds.trigger.ContainsKey(tname) || ds.trigger[tname] != TriggerState.inactive ) &&
				cp.ap.lastTrigger != tname) {
				cp.ap.lastTrigger = tname;
				bool stop = enginereturn<bool>("OnTrigger", tname);
				if (!stop) {
					// For example, "1_gate" looks for fight "gate" in the current floor's data.
					string room = tname.Substring(2);
					if (this.currentLevelData.fight.ContainsKey(room)) {
						startBattle(tname.Substring(2));
					}
					else {
						if (triggers.ContainsKey(tname)) {
							TriggerView tv = triggers[tname];
							if (tv is Stair) {
								stop= handleStair(tv as Stair);
								if (stop)
									return;
							}
						}
						if (!stop) {
							Debug.LogWarning("Unhandled trigger "+ tname);
						}
					}
				}
			} else {
				Debug.Log("Unsent Trigger " + tname + ": lasttrigger "+cp.ap.lastTrigger + ", containskey " + ds.trigger.ContainsKey(tname) + ", state " + ds.trigger[tname]);
			}

			// Update Trigger State
			int tlevel = Convert.ToInt32(tname.Substring(0, 1));
			Dungeonlevel level = dd.level[tlevel];
			Dungeontrigger target = level.findTrigger(tname.Substring(2));
			if (target != null) {
				if (target.oneshot)
					ds.trigger[tname] = TriggerState.inactive;
			} else {
				ds.trigger[tname] = TriggerState.inactive;
			}
		}

	}

	/// <summary>
	/// Looks up the stair's target in triggers and asks the player to confirm. Returns true as soon
	/// as the question is shown, before the answer arrives. On yes, the party takes the target's
	/// yaw and is placed on the floor given by the target name's first character.
	/// </summary>
	bool handleStair (Stair st) {
		string tgtname = st.targetStair;
		if (triggers.ContainsKey(tgtname)) {
			Confirmbox.askNormal(CraftyLocalization.Loca("dungeon_confirmstair",CraftyLocalization.Loca(st.targetName)), delegate(bool ok) {
				if (ok) {
					Transform t = triggers[tgtname].transform;
					LocationState ls = new LocationState();
					ls.rotation = t.eulerAngles.y;
					// The party lands 0.6 units beyond the front face of the target's box along
					// its forward axis; a z extent of 1 puts it 1.6 units ahead of the centre.
					ls.coords = t.position + t.rotation * (Vector3.forward * ((t.collider as BoxCollider).extents.z + 0.6f));
					ls.dlevel = Convert.ToInt32(tgtname.Substring(0, 1));
					MCP.mInst.placePlayerAt(ls, true);
				}
			}, true);
			return true;
		} else {
			Debug.LogWarning("Target stair "+tgtname+" of Stair "+st.name+" not found");
			return false;
		}
	}
	
	public void doorClicked(DungeonDoor which) {
		// The script receives "<current floor>_<doorid>" and may return true to take over.
		// Otherwise the door becomes the selection and the menu is rebuilt.
		bool stop = enginereturn<bool>("doorClicked", currentLevel + "_" + which.doorid);
		if (!stop) {
			dio = which;
			setMenu();
		}
	}

	public void secretDoorClicked(SecretDoor which) {
		// Secret doors only notify the script and are never selected.
		enginecall("doorClicked", currentLevel + "_" + which.doorid);
	}

	public void chestClicked(Chest which) {
		bool stop = enginereturn<bool>("chestClicked", currentLevel + "_" + which.chestid);
		if (!stop) {
			dio = which;
			setMenu();
		}
	}

	public bool chestOpened(Chest which) {
        // A true result means the script handled the opened chest, and openDio then skips the loot
        // display.
        return enginereturn<bool>("chestOpened", currentLevel + "_" + which.chestid);
	}

	public void entranceClicked() {
		leaveLocation();
	}

	public void triggerLeft(string tname) {
		// Clearing lastTrigger lets the same trigger fire again the next time it is entered.
		if (cp.ap.lastTrigger == tname)
			cp.ap.lastTrigger = string.Empty;

		enginecall("OnTriggerLeft", tname);
	}

	#region "Door and Chest Interaction"
	/// <summary>
	/// Context choice indexes follow the order of the labels passed to ContextAction.show in
	/// setMenu. Doors offer run-in, lockpick and Foramen; chests offer lockpick and Foramen. Each
	/// choice is handed on as its menu event id.
	/// </summary>
	void handleDioContext(int choice) {
		if (dio is DungeonDoor) {
			switch (choice) {
				case 0:
					handleMenuClick((int)FCEventId.DIO_RUNIN);
					break;
				case 1:
					handleMenuClick((int)FCEventId.DIO_LOCKPICK);
					break;
				case 2:
					handleMenuClick((int)FCEventId.DIO_FORAMEN);
					break;
				default:
					break;
			}
		} else if (dio is Chest) {
			switch (choice) {
				case 0:
					handleMenuClick((int)FCEventId.DIO_LOCKPICK);
					break;
				case 1:
					handleMenuClick((int)FCEventId.DIO_FORAMEN);
					break;
				default:
					break;

			}

		}

	}

	/// <summary>
	/// A locked selection shows the full menu plus a short context list whose order
	/// handleDioContext depends on. An unlocked, unbroken selection opens straight away, and a
	/// broken lock only shows a message. With no door or chest selected, the base menu is used.
	/// </summary>
	public override void setMenu() {
		if (dio is DungeonDoor) {
			if (dio.lockstate == LockableState.locked) {
				MCP.setMenu(new int[] { (int)FCEventId.DIO_USE, (int)FCEventId.DIO_ASKSIGHT, (int)FCEventId.DIO_ASKSMELL, (int)FCEventId.DIO_LISTEN, (int)FCEventId.DIO_CASTSPELL, (int)FCEventId.DIO_FORMCAMP, (int)FCEventId.DIO_RUNIN, (int)FCEventId.DIO_LOCKPICK, (int)FCEventId.DIO_FORAMEN }, new string[] { "text_537", "text_535", "text_536", "text_534", "text_castspell", "text_formcamp", "text_runin", "text_picklock", "text_castforamen" });
				ContextAction.show(new string[] {"text_runin", "text_picklock","text_castforamen" }, null, handleDioContext);
			} else if (dio.lockstate != LockableState.broken) {
				openDio();
			} else {
				Messagebox.show("text_brokenlockdoor", false);
			}
		} else if (dio is Chest) {
			if (dio.lockstate == LockableState.locked) {
				MCP.setMenu(new int[] { (int)FCEventId.DIO_USE, (int)FCEventId.DIO_ASKSIGHT, (int)FCEventId.DIO_ASKSMELL, (int)FCEventId.DIO_LISTEN, (int)FCEventId.DIO_CASTSPELL, (int)FCEventId.DIO_FORMCAMP, (int)FCEventId.DIO_LOCKPICK, (int)FCEventId.DIO_FORAMEN }, new string[] { "text_537", "text_535", "text_536", "text_534", "text_castspell", "text_formcamp", "text_picklock", "text_castforamen" });
				ContextAction.show(new string[] { "text_picklock", "text_castforamen" }, null, handleDioContext);
			} else if (dio.lockstate != LockableState.broken) {
				openDio();
			} else {
				Messagebox.show("text_brokenlockchest", false);
			}
		} else {
			base.setMenu();
		}
	}

	/// <summary>
	/// Drops the selection and rebuilds the menu once the party is 5 units away, because 25 is
	/// greater than clickDist.
	/// </summary>
	void LateUpdate() {
		if (dio != null) {
			Vector3 currentpos = cp.ap.loc.coords;
			if ((currentpos - dio.transform.position).sqrMagnitude > clickDist) {
				dio = null;
				setMenu();
			}
		}
	}

	/// <summary>
	/// Requires an able character holding an item with "enablelockpick", and the best such item
	/// must not be broken. The check is made at minus lockpickmod, plus 100 in debug mode. On
	/// success, a trapped chest asks for a second check, and failing it deals the trap damage. On
	/// failure, the pick breaks on a bad failure or when Dice.roll(20, 0, 1) gives 18 or more, and
	/// a trapped chest deals its damage.
	/// </summary>
	private bool checkLockpick(PlayerCharacter pc, DungeonInteractionObjectData diod) {
		if (!checkCanAct(pc))
			return false;
		int lockpickmod = diod.lockpickmod;
		if (pc.hasItemEffect("enablelockpick").Count == 0) {
			Messagebox.show(CraftyLocalization.Loca("text_nolockpicks", pc.shortname), false);
			return false;
		}
		Item bestlockpick = pc.getBestWithEffect("enablelockpick", true);
		if (bestlockpick.isBroken) {
			Messagebox.show(CraftyLocalization.Loca("text_lockpickbroken", pc.shortname), false);
			return false;
		}
		Dice.SkillRoll lockpickroll;
		if (MCP.isDebugMode) {
			lockpickroll = pc.checkSkill("schloesser", -lockpickmod + 100, bestlockpick);
		} else {
			lockpickroll = pc.checkSkill("schloesser", -lockpickmod, bestlockpick);
		}
		if (lockpickroll.isSuccess) {
			if (diod is DungeonChestData) {
				DungeonChestData dcd = diod as DungeonChestData;
				if (dcd.trapType != "none") {
					Dice.SkillRoll trapdetectroll = pc.checkSkill("sinnensch", -lockpickmod, bestlockpick);
					if (trapdetectroll.isSuccess) {
						Messagebox.show(CraftyLocalization.Loca("text_lockpicksucctrap", pc.shortname),false);
					} else {
						Messagebox.show(CraftyLocalization.Loca("text_lockpicksuccfailtrap", pc.shortname),false);
						pc.dealDamage("Lockpick Success Trap fail", dcd.trapDamage,Damagetype.physical);
					}
				}
			}
			DDCharacters.updateCharacterView(false);

			return true;
		} else {
			bool badfail = lockpickroll.isBadFail;
			if (badfail) {
				MCP.LogDiceroll("Roll was bad failure, lockpicks broken");
			} else {
				int breakdiceroll = PRIVIVAN.Dice.roll(20, 0, 1);
				if (breakdiceroll >= 18) {
					MCP.LogDiceroll("Chance Roll was "+breakdiceroll+", lockpicks broken");
					badfail = true;
				}
			}
			string msg = string.Empty;
			if (badfail) {
				msg = CraftyLocalization.Loca("text_lockpickbreakfail", pc.shortname);
				pc.breakItem(bestlockpick.hlpslot);
			} else {
				msg = CraftyLocalization.Loca("text_lockpickfail", pc.shortname);
			}

			if (diod is DungeonChestData) {
				DungeonChestData dcd = diod as DungeonChestData;
				if (dcd.trapType != "none") {
					msg += CraftyLocalization.Loca("text_lockpickfailtrap", pc.shortname);
					pc.dealDamage("Lockpick Fail Trap", dcd.trapDamage, Damagetype.physical);
				}
			}
			Messagebox.show(msg, false);
			DDCharacters.updateCharacterView(false);
			return false;
		}
	}

	/// <summary>
	/// Shows the incapacitated warning when the character cannot act, and returns whether it can.
	/// </summary>
	private bool checkCanAct(PlayerCharacter pc) {
		if (!pc.canAct)
			Messagebox.showWarn(CraftyLocalization.Loca("text_incapacitated", pc.shortname), false);
		return pc.canAct;
	}

	/// <summary>
	/// Needs at least two runners who can all act; otherwise the combined messages are shown and
	/// nothing is rolled. Each runner checks at minus twice the difficulty, and one failure fails
	/// the whole group. On a group failure, critical or automatic successes take no damage, other
	/// successes take half and failures take full damage. On a group success only plain successes
	/// take half. Difficulty 5 gives checks at -10, half damage 2 and full damage 5.
	/// </summary>
	private bool checkRunin(List<PlayerCharacter> runners,int difficulty) {
		string err = string.Empty;
		foreach (PlayerCharacter pc in runners) {
			if (!pc.canAct) {
				err+= CraftyLocalization.Loca("text_incapacitated", pc.shortname);
			} 
		}
		if (runners.Count < 2) {
			err+= CraftyLocalization.Loca("text_runinneeds2");
		}
		if (err != string.Empty) {
			Messagebox.showWarn(err, false);
			return false;
		}
		bool failed = false;
		Dice.SingleRoll[] rs = new Dice.SingleRoll[runners.Count];
		for (int i = 0; i < runners.Count; i++) {
			if (MCP.isDebugMode) {
				rs[i] = runners[i].checkAttribute("KK", -difficulty * 2 + 100);
			} else {
				rs[i] = runners[i].checkAttribute("KK", -difficulty * 2);
			}
			if (!rs[i].isSuccess)
				failed = true;
		}
		for (int i = 0; i < runners.Count; i++) {

			if (failed) {
				if (rs[i].res == Dice.RollResult.autosuccess || rs[i].res == Dice.RollResult.criticalsuccess) {
					MCP.LogDiceroll(string.Format("Door runin, no damage for {0}, critical success",runners[i].shortname));
				} else if (rs[i].isSuccess) {
					runners[i].dealDamage("Door runin, half Damage for success", difficulty/2, Damagetype.physical);
				} else {
					runners[i].dealDamage("Door runin, full Damage for failure",difficulty,Damagetype.physical);
				}
			} else {
				if (rs[i].res == Dice.RollResult.success) {
					runners[i].dealDamage("Door runin, half Damage for success", difficulty / 2, Damagetype.physical);
				} else {
					MCP.LogDiceroll(string.Format("Door runin, no damage for {0}, auto or critical success",runners[i].shortname));
				}
			}

		}
		DDCharacters.updateCharacterView(false);
		if (failed) {
			Messagebox.show(CraftyLocalization.Loca("text_runinfail", runners[0].shortname, runners[1].shortname), false);
		}
		return !failed;
	}

	/// <summary>
	/// Requires an able, magic-capable character whose "cAE" value covers the Foramen cost. The
	/// check is made at minus the difficulty plus the character's own modifier, plus 100 in debug
	/// mode.
	/// </summary>
	private bool checkForamen(PlayerCharacter pc, int difficulty) {
		if (!checkCanAct(pc))
			return false;
		if (!pc.canDoMagic) {
			Messagebox.show(CraftyLocalization.Loca("text_nomagic", pc.shortname), false);
			return false;
		}
		int spellcost = pc.magicskills["foramen"].calculateCost();
		if (spellcost > pc.attr("cAE")) {
			Messagebox.show(CraftyLocalization.Loca("text_notenoughae", pc.shortname, pc.attr("cAE"), spellcost), false);
			return false;
		}

		int forcemod = pc.getCheckModifier("foramen",new List<ItemEffect>());
		if (MCP.isDebugMode) {
			forcemod += 100;
		}

		Dice.SkillRoll foramenroll = pc.checkSpell("foramen", -difficulty + forcemod);

		DDCharacters.updateCharacterView(false);
		if (foramenroll.isSuccess) {
			return true;
		} else {
			if (foramenroll.isBadFail) {
				Messagebox.show(CraftyLocalization.Loca("text_foramenbadfail", pc.shortname), false);
			} else {
				Messagebox.show(CraftyLocalization.Loca("text_foramenfail", pc.shortname), false);
			}

		}
		return false;
	}

	/// <summary>
	/// handled starts true, and each selection branch resets it to false unless the id is not one
	/// of its actions. Unmatched ids, and any id with no door or chest selected, go to the rest,
	/// party-switch and base handlers.
	/// </summary>
	public override void handleMenuClick(int id) {
		bool handled=true;
		if (dio is Chest) {
			handled = false;
			switch ((FCEventId)id) {
				case FCEventId.DIO_LOCKPICK:
					askLockpick();
					break;
				case FCEventId.DIO_FORAMEN:
					askForamen();
					break;
				default:
					handled = true;
					break;
			}
		}
		if (dio is DungeonDoor) {
			handled = false;
			switch ((FCEventId)id) {
				case FCEventId.DIO_LOCKPICK:
					askLockpick();
					break;
				case FCEventId.DIO_RUNIN:
					askRunin();
					break;
				case FCEventId.DIO_FORAMEN:
					askForamen();
					break;
				default:
					handled = true;
					break;
			}
		}

		if (handled) {
			switch ((FCEventId)id) {
				case FCEventId.REST_RESTINDANGER:
					MCP.ActivateInsideSceneNoco("rest_dungeon");
					break;
				case FCEventId.PARTY_SWITCH:
					StartCoroutine(switchTriggeredParty());
					break;
				default:
					base.handleMenuClick(id);
					break;
			}
		}
	}

	/// <summary>
	/// Trigger colliders under this view, inactive ones included, stay disabled for two frames
	/// before and two frames after the party switch.
	/// </summary>
	IEnumerator switchTriggeredParty() {
		// lock the triggers so that they can't handle party traps in the meantime
		TriggerView[] triggerViews = GetComponentsInChildren<TriggerView>(true);
		foreach (TriggerView tv in triggerViews) {
			tv.collider.enabled = false;
		}

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		mph.switchParty();

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		//... and unlock again
		foreach (TriggerView tv in triggerViews) {
			tv.collider.enabled = true;
		}

	}

	/// <summary>
	/// Callback for the character chooser: returns a message when the character has no lockpick,
	/// and an empty string otherwise.
	/// </summary>
	string checkLockpickThere(PlayerCharacter pc) {
		if (pc.hasItemEffect("enablelockpick").Count == 0) {
			return CraftyLocalization.Loca("text_nolockpicks", pc.shortname);
		} else {
			return string.Empty;
		}

	}

	private void askLockpick() {
		CharChoiceBox.showSingle("text_wholockpick", executeLockpick, true);
		SkillType st = SkillDefinition.skills["schloesser"];
		CharChoiceBox.setFlyoverInfo("schloesser", st.getCheck(), "IN", "FF");
		CharChoiceBox.setFlyoverCB(checkLockpickThere);
	}

	/// <summary>
	/// Takes lockpickmod from the current floor's chest or door data, or from a default data object
	/// when there is no entry. Doors open through setDoorState. Chests only change lockstate, which
	/// openDio then saves to ds.chest.
	/// </summary>
	private void executeLockpick(PlayerCharacter pc) {
		DungeonInteractionObjectData diod = new DungeonInteractionObjectData();
		if (dio is Chest) {
			Chest ch = dio as Chest;
			if (currentLevelData.chest.ContainsKey(ch.chestid))
				diod = currentLevelData.chest[ch.chestid];
		} else if (dio is DungeonDoor) {
			DungeonDoor door = dio as DungeonDoor;
			if (currentLevelData.door.ContainsKey(door.doorid))
				diod = currentLevelData.door[door.doorid];
		}
		if (checkLockpick(pc, diod)) {
			if (dio is Door) {
				(dio as Door).setDoorState(LockableState.open, false);
			} else {
				dio.lockstate = LockableState.open;
			}
			openDio();
			dio = null;
			setMenu();
		}
	}

	string checkForamenThere(PlayerCharacter pc) {
		if (!pc.canDoMagic) {
			return CraftyLocalization.Loca("text_nomagic", pc.shortname);
		} else if (pc.spellval("foramen") < -5) {
			return CraftyLocalization.Loca("text_noforamen", pc.shortname);
		}
		return string.Empty;
	}

	private void askForamen() {
		CharChoiceBox.showSingle("text_whoforamen", executeForamen, true);
		CraftyLocalization cl = CraftyLocalization.instance;
		MagicSkillType st = SkillDefinition.magicskills["foramen"];
		string ae = string.Format("{0}: {1}", cl.GetAttrib("AE", true), st.cost);
		CharChoiceBox.setFlyoverInfo("foramen", ae, st.getCheck(), "KL", "FF");
		CharChoiceBox.setFlyoverCB(checkForamenThere);
	}

	/// <summary>
	/// The difficulty is the object's foramenmod on the current floor, or 0 when there is no entry.
	/// The door call passes true, and openDio is told the opening was magical.
	/// </summary>
	private void executeForamen(PlayerCharacter pc) {
		int forcemod = 0;
		if (dio is Chest) {
			Chest ch = dio as Chest;
			if (currentLevelData.chest.ContainsKey(ch.chestid))
				forcemod = currentLevelData.chest[ch.chestid].foramenmod;
		} else if (dio is DungeonDoor) {
			DungeonDoor door = dio as DungeonDoor;
			if (currentLevelData.door.ContainsKey(door.doorid))
				forcemod = currentLevelData.door[door.doorid].foramenmod;
		}
		if (checkForamen(pc, forcemod)) {
			if (dio is Door) {
				(dio as Door).setDoorState(LockableState.open, true);
			} else {
				dio.lockstate = LockableState.open;
			}
			openDio(true);
			dio = null;
			setMenu();
		}
	}

	private void askRunin() {
		CharChoiceBox.showMulti("text_whorunin", executeRunin, 2, true);
		CharChoiceBox.setFlyoverInfo("LE", "RS","KK");
	}

	/// <summary>
	/// Restores the black ambient light that initialization sets, after the base end-of-battle
	/// handling.
	/// </summary>
	public override void battleEnded() {
		base.battleEnded();

		RenderSettings.ambientLight = Color.black;

	}

	/// <summary>
	/// The difficulty defaults to 2 when the door has no definition entry. On success the door is
	/// set to wedged rather than open.
	/// </summary>
	private void executeRunin(List<PlayerCharacter> pcs) {
		int rundiff = 2;
		if (dio is DungeonDoor) {
			DungeonDoor door = dio as DungeonDoor;
			if (currentLevelData.door.ContainsKey(door.doorid))
				rundiff = currentLevelData.door[door.doorid].runindiff;
		} 
		if (checkRunin(pcs, rundiff)) {
			(dio as Door).setDoorState(LockableState.wedged,false);
			openDio();
			dio = null;
			setMenu();
		}

	}
	#endregion

	/// <summary>
	/// Shows the set only when it has entries. After the loot window closes, whatever
	/// LootController.remainder holds replaces the set's entries. Both empty and unknown sets show
	/// the empty message, but only unknown sets are logged.
	/// </summary>
	public override void showItemset(string setname) {
		if (ds.itemset.ContainsKey(setname) && ds.itemset[setname].entry.Count>0) {
			LootController.show(ds.itemset[setname], false, delegate {
				ds.itemset[setname].entry.Clear();
				ds.itemset[setname].entry.AddRange(LootController.remainder.entry);
			});
		} else {
			if (!ds.itemset.ContainsKey(setname)) errorLog("Itemset unknown: " + setname);
			Messagebox.show("text_itemsetempty", false);
		}
	}


	/// <summary>
	/// Only chests are handled here. The chest's lockstate is saved under its internal name, and
	/// then the open animation plays. Its callback gives the script the first chance to handle the
	/// chest; otherwise it shows the loot and closes the chest after the loot window.
	/// </summary>
	void openDio(bool wasmagical=false) {
		if (dio is Chest) {
			Chest ch = dio as Chest;
			ds.chest[ch.internalname] = ch.lockstate;
			ch.playOpen(wasmagical,delegate
			{
				if (chestOpened(ch))
					return;

				// For example, chest 4 on floor 1 reads the set "chest_1_4".
				string setname = string.Format("chest_{0}_{1}",currentLevel,ch.chestid);
				if (ds.itemset.ContainsKey(setname) && ds.itemset[setname].entry.Count > 0) {
					LootController.show(ds.itemset[setname], false, delegate {
						ds.itemset[setname].entry.Clear();
						ds.itemset[setname].entry.AddRange(LootController.remainder.entry);
						ch.TriggerClose();
					});
				} else {
					Messagebox.show("text_chestempty", false);
				}
			});
		}
	}
	#region "Debug Functions"

	/// <summary>
	/// Reloads the definition and re-runs its script on the existing engine, calling InitDungeon
	/// with false as if the state had been loaded.
	/// </summary>
	public override void reevaluateScript() {
		dd.reload();
		try {
			engine.Execute(dd.script);
			enginecall("InitDungeon", false);
		} catch (JavaScriptException e) {
			Debug.LogError("Error Parsing Javascript:\n" + e);
		}
	}

	public override void leaveLocation() {
		// When the exit location's dungeon field is "script", the definition's exit script runs
		// instead of a location load.
		if (dd.exitloc.dungeon == "script") {
			engine.Execute(dd.exitscript);
		} else {
			MCP.mInst.LoadLocation(dd.exitloc);
		}
	}

	/// <summary>
	/// Writes the key count, then every key and value of this dungeon's special state, through
	/// errorLog.
	/// </summary>
	public override void printSpecialStates() {
		errorLog("Total " + ds.specialstate.Count + " keys");
		foreach (var key in ds.specialstate.Keys) {
			errorLog(key + " = " + ds.specialstate[key]);
		}
	}
	#endregion
}
