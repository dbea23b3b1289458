/*
 * Loads a dungeon description from an XML file. load reads the root's intname, builds one
 * Dungeonlevel per floor node keyed by its id, collects named item sets, and reads the exit and
 * the dungeon script. Each Dungeonlevel parses its fights, triggers and chest or door tiles into
 * lookup tables. Doors and chests share lock modifiers and a LockableState through their common
 * base. reload repeats the last load from the stored path, so load must have run once first.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.IO;
using System;

namespace PRIVIVAN.Model
{
	#region definition enum
	/// <summary>
	/// Parsed case-insensitively from a tile's state attribute. 0 (open) is the value an unset
	/// field holds.
	/// </summary>
	public enum LockableState
	{
		open = 0,
		wedged = 1,
		opened = 2,
		locked = 3,
		broken = 4
	}	
	#endregion definition enum
	
	#region definition classes

	public class Dungeondefinition
	{
		public string intname;
		public Dictionary<int,Dungeonlevel> level;
		public SerializableStringDictionary<ItemSet> itemset;
		public string script;
		public LocationState exitloc;
		public string exitscript="";
		
		/// <summary>
		/// Resolved path of the last loaded file. It stays empty until load runs, and while it is
		/// empty reload does nothing.
		/// </summary>
		private string filename;


		public Dungeondefinition()
		{
			level = new Dictionary<int, Dungeonlevel>();
			filename = "";
		}
		
		
		public void reload()
		{
			
			if (filename != "")
			{
				load(filename, true);
			}
			
		}
		
		public void load(string datafile, bool isfullpath = false)
		{
			if (isfullpath)
			{
				filename = datafile;
			}
			else
			{
				// The resolved path is stored before the file is opened, so it is kept even if
				// opening or parsing then fails.
				filename = GlobalSettings.DataFilePath(datafile);
			}
			using (FileStream reader = new FileStream(filename,FileMode.Open,FileAccess.Read,FileShare.Read))
			{
				XmlDocument xdo = new XmlDocument();
				xdo.Load(reader);
				var root = xdo.DocumentElement;
				// intname is required: without the attribute, Value is read from null and load
				// throws.
				intname = root.Attributes["intname"].Value;
				var levelnodes = root.SelectNodes("floor");
				// Clearing first lets reload replace the levels. For a repeated floor id the first
				// one read wins, and later ones are logged and dropped.
				level.Clear();
				foreach (XmlNode node in levelnodes)
				{
					Dungeonlevel dl = new Dungeonlevel(node);
					if (!level.ContainsKey(dl.level ))
					{
						level.Add(dl.level,dl);
					}
					else
					{
						Debug.LogWarning("Duplicate Dungeon Levelid "+dl.level+", ignoring");
					}
				}

				// A fresh map on each load. An item set with no id or a repeated id is logged as
				// an error and skipped, and the first set with an id stays.
				itemset = new SerializableStringDictionary<ItemSet> ();
				var isnodes = root.SelectNodes("itemsets/itemset");
				foreach (XmlNode node in isnodes)
				{
					var iset = new ItemSet();
					iset.read(node,defaultcount:1);
					String key = XmlTools.tryGetAttribute(node.Attributes["id"],"--none--");
					if (key == "--none--")
					{
						Debug.LogError("Error Reading Itemsets, id missing on iset "+node);
					} else if (itemset.ContainsKey (key))
					{
						Debug.LogError("Error Reading Itemsets, id "+key+" is already in the list");
					} else
					{
						itemset.Add(key,iset);
					}
				}

				// exit and script
				exitloc = new LocationState();
				var inode = root.SelectSingleNode("exit");
				// The exit target defaults to "map". The value "script" means leaving runs
				// exitscript instead of moving to coordinates and rotation.
				this.exitloc.dungeon = XmlTools.tryGetChild(inode,"dungeon","map",true);
				if (exitloc.dungeon == "script")
				{
					this.exitscript = XmlTools.tryGetChild(inode,"script","",true);
				}
				else if (inode != null)
				{
					// Coordinates come from the x, y and z children of coords, each defaulting to
					// 0. rot sits directly under exit.
					XmlNode cn = inode.SelectSingleNode("coords");
					this.exitloc.coords = new Vector3 (
						XmlTools.tryGetChildFloat(cn,"x",0,true),
						XmlTools.tryGetChildFloat(cn,"y",0,true),
						XmlTools.tryGetChildFloat(cn,"z",0,true));
					this.exitloc.rotation = XmlTools.tryGetChildInt(inode,"rot",0,true);
				}
				// The script element is required: SelectSingleNode returns null when it is absent,
				// and reading InnerText then throws.
				script = root.SelectSingleNode("script").InnerText;
			  
			}
		}
		
	}

	// Helper Classes for lvlData in Dungeon Level

	#region Dungeon Classes
	
	public class Dungeontrigger // Common class for portal and dungeon triggers
	{
		public Vector2 start;
		public Vector2 size;
		public string name;
		public string linkto;
		public string type;
		public bool oneshot;
		
		/// <summary>
		/// The area starts at x and y (default 0), with width and height defaulting to 3. type
		/// defaults to "trigger", and a missing name attribute throws.
		/// </summary>
		public Dungeontrigger(XmlNode n) // a trigger node is given
		{
			start = new Vector2
				(XmlTools.tryGetAttributeFloat(n.Attributes["x"],0,true),
				 XmlTools.tryGetAttributeFloat(n.Attributes["y"],0,true)); 
			size = new Vector2
				(XmlTools.tryGetAttributeFloat(n.Attributes["width"],3,true),
				 XmlTools.tryGetAttributeFloat(n.Attributes["height"],3,true));
			type = XmlTools.tryGetAttribute(n.Attributes["type"],"trigger");
			linkto = XmlTools.tryGetAttribute(n.Attributes["linkto"],"");
			name = n.Attributes["name"].Value;
			// Stairs are never one-shot. Any other trigger fires once unless multi is exactly
			// "true".
			if (type=="stair")
			{
				oneshot = false;
			}
			else
			{
				oneshot = XmlTools.tryGetAttribute(n.Attributes["multi"],"") != "true";
			}
		}
	}



	public class DungeonInteractionObjectData // common base class for doors and chests
	{
		public int foramenmod;
		public int lockpickmod;
		public LockableState state;

		/// <summary>
		/// When the attributes are missing, both modifiers default to 0 and the state to locked.
		/// </summary>
		public DungeonInteractionObjectData(XmlNode xn)
		{
			foramenmod = XmlTools.tryGetAttributeInt(xn.Attributes["foramenmod"], 0, true);
			lockpickmod = XmlTools.tryGetAttributeInt(xn.Attributes["lockpickmod"], 0, true);
			state = (LockableState)(Enum.Parse(typeof(LockableState),XmlTools.tryGetAttribute(xn.Attributes["state"],"locked"),true));
		}

		/// <summary>
		/// Without XML, both modifiers start at 2 and state stays open, the enum's zero value.
		/// </summary>
		public DungeonInteractionObjectData()
		{
			foramenmod = 2;
			lockpickmod = 2;
		}
	}

	public class DungeonDoorData : DungeonInteractionObjectData
	{

		public int runindiff;

		public DungeonDoorData(XmlNode xn) : base(xn)
		{
			runindiff = XmlTools.tryGetAttributeInt(xn.Attributes["runinmod"], 2, true);
		}
	}

	public class DungeonChestData : DungeonInteractionObjectData
	{
		public string trapType;
		public Dice trapDamage;

		public DungeonChestData(XmlNode xn) : base(xn)
		{
			trapType = XmlTools.tryGetAttribute(xn.Attributes["trap"], "none");
			// Trap dice are built only for trapped chests. With trap "none", trapDamage stays
			// null.
			if (trapType != "none")
			{
				trapDamage = new Dice(xn);
			}
		}
	}

	
	public class Dungeonlevel
	{
		public int level;
		public List<Dungeontrigger> trigger;
		public Dictionary<string,FightDefinition> fight;
		
		public Dictionary<int, DungeonDoorData> door;
		public Dictionary<int, DungeonChestData> chest;

		/// <summary>
		/// Returns the first trigger whose name compares equal, or null when none does.
		/// String.CompareTo uses the current culture's comparison.
		/// </summary>
		public Dungeontrigger findTrigger(string name)
		{
			foreach (Dungeontrigger en in trigger)
			{
				if (en.name.CompareTo(name) == 0)
				{
					return en;
				}
			}
			return null;
		}

		/// <summary>
		/// Leaves every collection null. Only the XmlNode constructor allocates them.
		/// </summary>
		public Dungeonlevel() { }
		
		public Dungeonlevel(XmlNode dungeon)
		{
			trigger = new List<Dungeontrigger>();
			fight = new Dictionary<string, FightDefinition>();
			door = new Dictionary<int, DungeonDoorData>();
			chest = new Dictionary<int, DungeonChestData>();
			level = XmlTools.tryGetAttributeInt(dungeon.Attributes["id"],0,true);
			var fn = dungeon.SelectNodes("fights/fight");
			foreach (XmlNode node in fn)
			{
				var f = new FightDefinition(node);
				// Fights are keyed by name, and a repeated name keeps the first definition.
				if (!fight.ContainsKey(f.name))
				{
					fight.Add(f.name,f);
				}
				else
				{
					Debug.LogWarning("Duplicate Fight ID "+f.name+" in Dungeonlevel "+level);
				}
			}

			var tn = dungeon.SelectNodes("triggers/trigger");
			foreach (XmlNode tnn in tn)
			{
				this.trigger.Add(new Dungeontrigger(tnn));
			}
			var td = dungeon.SelectNodes("tiles/tile");
			// Tiles of type chest are keyed by chestid. Every other tile, including one with no
			// type, is treated as a door keyed by cdoorid. A tile missing its id, or repeating one
			// already taken, is logged and skipped.
			foreach (XmlNode tnn in td) {
				var tt = XmlTools.tryGetAttribute(tnn.Attributes["type"], "none");
				if (tt == "chest") {
					int cid = XmlTools.tryGetAttributeInt(tnn.Attributes["chestid"], -1);
					if (cid != -1) {
						if (!chest.ContainsKey(cid)) {
							chest.Add(cid, new DungeonChestData(tnn));
						} else
						{
							Debug.LogWarning("Duplicate ChestID "+cid+" in Dungeonlevel "+level);
						}
					} else
					{
						Debug.LogWarning("ChestID missing on tile " + tnn + " in Dungeonlevel " + level);
					}
				} else {
					int did = XmlTools.tryGetAttributeInt(tnn.Attributes["cdoorid"], -1);
					if (did != -1) {
						if (!door.ContainsKey(did)) {
							door.Add(did, new DungeonDoorData(tnn));
						} else
						{
							Debug.LogWarning("Duplicate DoorID "+did+" in Dungeonlevel "+level);
						}
					} else
					{
						Debug.LogWarning("DoorID missing on tile " + tnn + " in Dungeonlevel " + level);
					}
				}
			}
			
		}

	}

	#endregion Dungeon Classes
	
	#endregion definition classes
	
}
