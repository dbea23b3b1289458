/*
 * Describes a fight. From a fight node, FightDefinition reads the name, extra AP, script, level
 * range, fightdata id, monsters, loot, up to four escape points and optional arena names. A null
 * node or the parameterless constructor builds a debug fight with three random monsters and four
 * default escapes. getArena picks one arena name at random for the fight scene.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

namespace PRIVIVAN.Model
{
	// the monster in a fight
	public class FightMonster
	{
		public int monsterid; // see below: index of the Monstergen entry
		public int startin; // fighting round the monster enters the arena

		public FightMonster(XmlNode mdata)
		{
			monsterid = XmlTools.tryGetAttributeInt(mdata.Attributes["id"],0,true);
			startin = XmlTools.tryGetAttributeInt(mdata.Attributes["startin"],0,true);
		}
		
		public FightMonster() // debug useless monster
		{
			// Random.Range with ints excludes the upper bound, so ids run from 1 to 69.
			monsterid = UnityEngine.Random.Range(1, 70);
			startin = 0;
		}
	}

	// escape points in a fight
	public class FightEscape
	{
		public Vector3 escapeto;
		public int lookdir;

		private void init()
		{
			escapeto = new Vector3(1, 0, 1);
			lookdir = 0;
		}

		public FightEscape(XmlNode edata) 
		{
			if (edata != null)
			{
				// The floor attribute becomes the vertical y component, and the y attribute
				// becomes z.
				escapeto = new Vector3(XmlTools.tryGetAttributeInt(edata.Attributes["x"],0,true),
									   XmlTools.tryGetAttributeInt(edata.Attributes["floor"],0,true),
					                   XmlTools.tryGetAttributeInt(edata.Attributes["y"],0,true));
				lookdir = XmlTools.tryGetAttributeInt(edata.Attributes["lookdir"],0,true);
			} else
			{
				init();
			}
		}

		public FightEscape()
		{
			init();
		}
	}


	// fight and its monster definition
	// currently only monsters are coded, as there are no datails given yet regarding ambushes and surprisals

	public class FightDefinition
	{
		public String name;
		public int extraAP;
		public int fdataid;
		public List<FightMonster> monster;
		public FightEscape[] escape;
		public ItemSet loot;
		protected List<string> arena;
		public string script;
		public int levelfrom, levelto;
        /// <summary>
        /// Neither constructor sets this, so it stays -1.
        /// </summary>
        public int awakechars = -1;


        private void init() // for debug fights only
		{
			this.name = "DebugFight";
			this.extraAP = 0;
			this.fdataid = 4711;
			escape = new FightEscape[4];
			monster = new List<FightMonster>();
			for (int i = 0; i < 4; i++)
			{
				escape[i] = new FightEscape();
			}
			for (int i = 0; i < 3; i++)
			{
				monster.Add(new FightMonster());
			}
		}
		
		public FightDefinition(XmlNode fdata)
		{
			// The default arena pool. It is replaced only when the node lists at least one arena
			// element.
			this.arena = new List<string>(new string[] {"arena_01","arena_02","arena_02day","arena_03","arena_04","arena_05","arena_06","camp_1","camp_2","camp_3","city_1","city_2","house_1","house_2","road_1","road_2","ruin_big_1","ruin_big_2","ruin_small","ship_big_1","ship_small","stone_bigroom_1","stone_bigroom_2","stone_bigroom_3","stone_smallroom_1","stone_smallroom_2","stone_tway_2"});
			if (fdata != null)
			{
				this.name = XmlTools.tryGetAttribute(fdata.Attributes["fightname"],"");
				this.extraAP = XmlTools.tryGetAttributeInt(fdata.Attributes["extraAP"],0,true);
				this.script = XmlTools.tryGetChild(fdata,"script","",true);
				this.levelfrom = XmlTools.tryGetChildInt(fdata,"levelfrom",0,true);
				this.levelto = XmlTools.tryGetChildInt(fdata,"levelto",0,true);
				var fN = fdata.SelectSingleNode("fightdata");
				// The fightdata child holds the id, the monsters and the loot, so a fight node
				// without it throws here.
				this.fdataid = XmlTools.tryGetAttributeInt(fN.Attributes["id"],0,true);
				escape = new FightEscape[4];
				monster = new List<FightMonster>();
				
				var esn = fdata.SelectNodes("escape");
				foreach (XmlNode node in esn)
				{
					// Escape slots are indexed by dir, so dir must be 0 to 3. A direction with no
					// escape node stays null.
					this.escape[XmlTools.tryGetAttributeInt(node.Attributes["dir"],0,true)] = new FightEscape(node);
				}
				var mn = fN.SelectNodes("enemy/monster");
				foreach (XmlNode node in mn)
				{
					this.monster.Add(new FightMonster(node));
				}
				this.loot = new ItemSet();
				loot.read(fN.SelectSingleNode("loot"),defaultcount: 1);

				var an = fdata.SelectNodes("arena");
				if (an.Count > 0)
				{
					this.arena.Clear();
					foreach (XmlNode node in an)
					{
						this.arena.Add(node.InnerText);
					}
				}
				
			} else
			{
				init();
			}
		}
		
		public FightDefinition()
		{
			init();
		}
		
		public String getArena()
		{   
			// A uniform pick. An empty pool falls back to arena_01.
			if(arena.Count>0) return arena[UnityEngine.Random.Range(0, arena.Count)];
			return "arena_01";
		}
	}
}
