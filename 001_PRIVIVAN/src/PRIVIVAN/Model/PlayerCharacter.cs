/*
 * Models one player character on top of the shared Character base: attributes, three skill
 * dictionaries, an inventory keyed by slot name, and combat values derived from these. sanitycheck
 * is the central recompute step. It rebuilds the item effects from equipped and carried items,
 * recalculates AU and AT/PA, and clears the cached party flags. The inventory mutators call it,
 * often together with updateInventoryWeight, which also sets the movement points BP. Attribute,
 * skill, spell and weapon checks roll through Dice and log through MCPIF.LogDiceroll. Levelup runs
 * in order: startLevelup stores an LUInfo, the try and enhance methods use up its counters,
 * levelupDone tests them and finalizeLevelup clears the state. Saving copies durable effects into
 * their store before XML serialization, and doLoad restores them and re-derives the cached values.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;

using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// Written and read with XmlSerializer in saveCharacter; members marked XmlIgnore are rebuilt
	/// after loading rather than stored.
	/// </summary>
	[Serializable]
	public class PlayerCharacter : Character
	{
		/// <summary>
		/// Keyed by skill name; init fills it through SkillDefinition.initWeaponSkills, and
		/// updateATPA looks up the current weapon skill here, including "waffenlos" when no weapon
		/// is held.
		/// </summary>
		public SerializableStringDictionary<WeaponSkill> weaponskills;
		/// <summary>
		/// Standard skills keyed by name; skillval, checkSkill and checkMetaSkill throw
		/// NotSupportedException for a key missing here.
		/// </summary>
		public SerializableStringDictionary<StandardSkill> skills;
		/// <summary>
		/// Spells keyed by name; on load, compatMagicSkills drops every entry that
		/// SkillDefinition.magicskills no longer knows.
		/// </summary>
		public SerializableStringDictionary<MagicSkill> magicskills;

		/// <summary>
		/// Backing fields for longname, shortname and charpic, whose setters also raise
		/// _datachange.
		/// </summary>
		protected string _sname, _name, _charpic;

		//cached...
		protected int _id;
		/// <summary>
		/// Shared by charpicid and battletexture; unlike the name fields, setting it does not raise
		/// _datachange.
		/// </summary>
		protected int _charpicid;
		/// <summary>
		/// Written only by updateATPA, so it reflects the weapon slot as of the last sanitycheck.
		/// </summary>
		protected string _cweaponskill;
		/// <summary>
		/// Total weight of every non-empty slot, equip slots included; recomputed as a whole by
		/// updateInventoryWeight, never adjusted incrementally.
		/// </summary>
		protected int _invweight;

		//meta...
		public Gender geschlecht;
		public CharacterClass klasse;
		public bool isCompanion = false;
		/// <summary>
		/// Raised by the name and picture setters and by dealDamage when damage is dealt; the
		/// changed property reads and clears it.
		/// </summary>
		protected bool _datachange = false;
		/// <summary>
		/// Tri-state caches for canMoveParty and needCarry: -1 means not yet computed, 0 false, 1
		/// true; every change to durable effects through this class resets both to -1.
		/// </summary>
		protected int _partyCanmoveCached = -1, _partyNeedcarryCached = -1;
		public string campDuty;
		public int magicUses;
		public int birthday = 0;
		/// <summary>
		/// One "reason: amount" line per awardXP call, in call order.
		/// </summary>
		public List<string> xplog = new List<string>( );
		
		//inventory
		public SerializableStringDictionary<Item> inventory;
		public List<string> avatarSetup;
		/// <summary>
		/// The picture texture is loaded in doLoad from the data folder or from Resources, so it is
		/// not serialized.
		/// </summary>
		[XmlIgnore]
		public Texture2D charpicTex;
		/// <summary>
		/// Maps an effect group name to the index of that group's single entry in the effect list;
		/// valid only until effect is next changed, and rebuilt from scratch on each sanitycheck.
		/// </summary>
		[XmlIgnore]
		public Dictionary<string, int> groupedEffect;

		/// <summary>
		/// Number of backpack slots, named inventory01 to inventory21; sanitycheck adds the last
		/// three for characters saved with fewer.
		/// </summary>
		private int invSlotCount = 21;

		/// <summary>
		/// Setter marks the character as changed so the next read of changed reports it.
		/// </summary>
		public string longname
		{
			get { return _name; }
			set
			{
				_name = value;
				_datachange = true;
			}
		}

		public override string shortname
		{
			get { return _sname; }
			set
			{
				_sname = value;
				_datachange = true;
			}
		}

		public string charpic
		{
			get { return _charpic; }
			set
			{
				_charpic = value;
				_datachange = true;
			}
		}

		public int charpicid
		{
			get { return _charpicid; }
			set { _charpicid = value; }
		}

		public BCAData charsetup;
		/// <summary>
		/// Plain data holder; the constructor gives zero ids and empty lists, so a fresh character
		/// never has null lists here.
		/// </summary>
		public class BCAData
		{
			public int maintexid;
			public int weaptexid;
			public List<int> id;
			public List<string> acc;

			public BCAData( )
			{
				maintexid = 0;
				weaptexid = 0;
				id = new List<int>( );
				acc = new List<string>( );
			}
		}

		/// <summary>
		/// Reads the same field as charpicid.
		/// </summary>
		public int battletexture
		{
			get { return _charpicid; }
		}

		/// <summary>
		/// Stored as an offset from GodChoice.Praios in attribute "Gottheit": an offset of 0 is
		/// Praios, and init stores 1, which maps to the enum value one above Praios. XmlIgnore
		/// keeps it out of the XML because the attribute already holds it.
		/// </summary>
		[XmlIgnore]
		public GodChoice god
		{
			get
			{
				return (GodChoice)( attribs["Gottheit"].val + (int)GodChoice.Praios );
			}

			set
			{
				attribs["Gottheit"].val = (int)value - (int)GodChoice.Praios;
			}
		}

		/// <summary>
		/// Reading has a side effect: the first read after a change returns true and clears the
		/// flag, so a second caller sees false.
		/// </summary>
		public bool changed { get { if( _datachange ) { _datachange = false; return true; } return false; } }

		public int id
		{
			get { return _id; }			//only need to change on load & save
			set { _id = value; }
		}

		/// <summary>
		/// Bases floor the sum of three attributes divided by 5; for example MU 12, GE 13, KK 11
		/// gives 36 / 5 = 7.2, floored to 7.
		/// </summary>
		public int atbase { get { return Mathf.FloorToInt( ( attr( "MU" ) + attr( "GE" ) + attr( "KK" ) ) / 5f ); } }
		public int pabase { get { return Mathf.FloorToInt( ( attr( "IN" ) + attr( "GE" ) + attr( "KK" ) ) / 5f ); } }
		public int fkbase { get { return Mathf.FloorToInt( ( attr( "IN" ) + attr( "FF" ) + attr( "KK" ) ) / 5f ); } }

		/// <summary>
		/// Current AT and PA are the attributes written by updateATPA, not recomputed on read.
		/// </summary>
		public int currat { get { return attr( "AT" ); } }
		public int currpa { get { return attr( "PA" ); } }

		public string class_langkey
		{
			get { return klasse.langkey( geschlecht ); }
		}

		public override bool isDead
		{
			get { return hasDurableEffect( "dead" ) || hasDurableEffect( "dying" ); }
		}

		public override bool canDoMagic { get { return klasse.candomagic; } }

		/// <summary>
		/// True when the level computed from XP is higher than the current level; startLevelup uses
		/// the same comparison and throws when it fails.
		/// </summary>
		public bool levelupAvailable { get { return level < BaseSettings.getLevel( attr( "XP" ) ); } }

		/// <summary>
		/// Builds a new Dice from the weapon definition so the increments below never touch the
		/// definition's own damage. Without a weapon it returns 1 die of type 6 with modifier 0.
		/// </summary>
		public Dice currentWeaponDamage
		{
			get
			{
				Item w = inventory["weapon"];
				if( w != null && w.baseitem is WeaponDefinition )
				{
					WeaponDefinition wp = w.baseitem as WeaponDefinition;
					Dice ret = new Dice(wp.damage.dietype, wp.damage.modifier, wp.damage.count);
					// KK bonus: +1 once KK exceeds kkfrom, then +1 for each further full kkevery
					// step past that. For example, kkfrom 14, kkevery 3 and KK 20 gives bonusval
					// 6, a first +1, then one loop pass (6 > 3, leaving 3), so +2 in all.
					if( wp.kkfrom > 0 && wp.kkevery > 0 && attr( "KK" ) > wp.kkfrom )
					{
						int bonusval = attr( "KK" );
						bonusval -= wp.kkfrom;
						ret.modifier++;
						for( ; bonusval > wp.kkevery; bonusval -= wp.kkevery )
							ret.modifier++;
					}
					return ret;
				}

				return new Dice( 6, 0, 1 );
			}
		}

		public string currentWeaponSkill { get { return _cweaponskill; } }

		/// <summary>
		/// These two skill names are the ones updateATPA rates by fkbase with no parade.
		/// </summary>
		public bool isRangedWeapon
		{
			get
			{
				return _cweaponskill == "schusswaffen" || _cweaponskill == "wurfwaffen";
			}
		}

		public int invweight
		{
			get { return _invweight; }
		}

		/// <summary>
		/// Maintained by updateBP; the value depends on carried weight against KK.
		/// </summary>
		public int bp
		{
			get { return attr( "BP" ); }
		}

		/// <summary>
		/// Counts only the numbered backpack slots; equip slots are never free space.
		/// </summary>
		public int freeInvSlots
		{
			get
			{
				int cnt = 0;
				for( int i = 1; i <= invSlotCount; i++ )
					if( inventory[ "inventory" + i.ToString( "D2" ) ] == null )
						cnt++;
				return cnt;
			}
		}

		/*
		 * initialize
		 */
		public PlayerCharacter( ) : base( true )
		{
			// Builds the empty slot layout but does not call init, so the skill dictionaries and
			// the extra attributes are not created here.
			_partyCanmoveCached = -1;
			_partyNeedcarryCached = -1;
			initInventory( );
			avatarSetup = new List<string>( );
			charsetup = new BCAData( );
			_charpicid = 0;
		}

		/// <summary>
		/// Creates keys "inventory01" to "inventory21" (the D2 format pads to two digits) plus one
		/// key per equip slot, all empty; later code indexes slots such as "weapon" directly and
		/// relies on these keys existing.
		/// </summary>
		private void initInventory( )
		{
			inventory = new SerializableStringDictionary<Item>( );
			for( int i = 1; i <= invSlotCount; i++ )
				inventory.Add( string.Format( "inventory{0:D2}", i ), null );
			foreach( string st in PlayerCharacter.equipslots )
				inventory.Add( st, null );
		}

		/// <summary>
		/// Full setup for a newly created character: slots, default attributes, all skills and
		/// spells from their definitions, a male dwarf class and zero carried weight.
		/// </summary>
		private void init( string sn, string n )
		{
			initInventory( );
			attribs.Add( "XP", new Attribute( 0 ) );
			attribs.Add( "Geld", new Attribute( 0 ) );
			attribs.Add( "Gottheit", new Attribute( 1 ) );
			attribs.Add( "size", new Attribute( 180 ) );
			attribs.Add( "weight", new Attribute( 3000 ) );
			attribs.Add( "hunger", new Attribute( 20 ) );
			attribs.Add( "thirst", new Attribute( 100 ) );
			attribs.Add( "AG", new Attribute( 7 ) );
			attribs.Add( "HA", new Attribute( 7 ) );
			attribs.Add( "RA", new Attribute( 7 ) );
			attribs.Add( "GG", new Attribute( 7 ) );
			attribs.Add( "TA", new Attribute( 7 ) );
			attribs.Add( "NG", new Attribute( 7 ) );
			attribs.Add( "JZ", new Attribute( 7 ) );
			// AU here is only a starting value; calculateAU overwrites it with 2 * GE + KK.
			attribs.Add( "AU", new Attribute( 20 ) );//deteriminded at creation
			birthday = 1;
			skills = new SerializableStringDictionary<StandardSkill>( );
			SkillDefinition.initStandardSkills( skills );
			magicskills = new SerializableStringDictionary<MagicSkill>( );
			SkillDefinition.initSpells( magicskills );
			weaponskills = new SerializableStringDictionary<WeaponSkill>( );
			SkillDefinition.initWeaponSkills( weaponskills );
			geschlecht = Gender.m;
			klasse = new CharacterClass( CharClass.zwerg.ToString( ), 0 );
			_sname = sn;
			_name = n;
			_invweight = 0;
			avatarSetup = new List<string>( );
			charsetup = new BCAData( );
		}

		/// <summary>
		/// Named constructor passes false to the base and runs the full init.
		/// </summary>
		public PlayerCharacter( string sn, string n ) : base( false )
		{
			init( sn, n );
		}

		/// <summary>
		/// saveCharacter calls this just before serializing, so the live durable effects end up in
		/// the stored field.
		/// </summary>
		public override void doSave( )
		{
			durableEffectStore = durableEffect;
		}

		/// <summary>
		/// Restores durable effects first, then re-derives item effects and AT/PA, weight and BP,
		/// and prunes unknown spells before the picture is loaded.
		/// </summary>
		public override void doLoad( )
		{
			durableEffect = durableEffectStore;
			sanitycheck( );

			updateInventoryWeight( );

			compatMagicSkills( );

			// An absent picture name becomes "" so the Contains call and the path concatenation
			// below get a string.
			if( _charpic == null )
				_charpic = "";
			string picPath = GlobalSettings.DataFilePath( "charimg/" + _charpic );
			// A name with a dot that exists as a file under charimg is loaded from disk; otherwise
			// the name is tried as a Resources path, and if that yields nothing a male or female
			// dummy is used by gender.
			if( _charpic.Contains( "." ) && File.Exists( picPath ) )
			{
				MCPIF.loadCharpicTexture( picPath, this );
			}
			else
			{
				charpicTex = (Texture2D)Resources.Load( charpic, typeof( Texture2D ) );
				if( charpicTex == null )
					charpicTex = (Texture2D)Resources.Load( "images/dummy_" + ( geschlecht == Gender.w ? "fe" : "" ) + "male", typeof( Texture2D ) );
			}
		}

		/// <summary>
		/// Collects the keys first and removes afterwards, so the dictionary is not changed while
		/// its keys are being enumerated.
		/// </summary>
		private void compatMagicSkills( )
		{
			List<string> removelist = new List<string>( );
			foreach( string s in magicskills.Keys )
				if( !SkillDefinition.magicskills.ContainsKey( s ) )
					removelist.Add( s );
			foreach( string s in removelist )
				magicskills.Remove( s );
		}

		/// <summary>
		/// Only adds XP and logs it; whether a levelup follows is reported by levelupAvailable.
		/// </summary>
		public void awardXP( string reason, int amount )
		{
			attribs["XP"].val += amount;
			xplog.Add( string.Format( "{0}: {1}", reason, amount ) );
		}

		/*
		 * inventory functions
		 */
		public bool moveInventoryItem( string oldpos, string newpos )
		{
			// Swaps the contents of two slots; the target may be empty, in which case the source
			// becomes empty. Unknown slot names or an empty source throw NotSupportedException,
			// and sanitycheck then re-derives effects because equip slots may have changed.
			Item o, n;
			if( !inventory.TryGetValue( oldpos, out o ) )
				throw new NotSupportedException( "Trying to move item from " + oldpos + " to " + newpos + ", but " + oldpos + " is unknown" );
			if( !inventory.TryGetValue( newpos, out n ) )
				throw new NotSupportedException( "Trying to move item from " + oldpos + " to " + newpos + ", but " + newpos + " is unknown" );
			if( o == null )
				throw new NotSupportedException( "Trying to move item from " + oldpos + " to " + newpos + ", but there is no item at " + oldpos );

			inventory[ newpos ] = o;
			inventory[ oldpos ] = n;
			//effects...
			sanitycheck( );

			return n != null;   //if not null, returns (if inventorypos) if n can be consumed
		}

		/*
		 * checks
		 */

		//get a skill with modifiers...
		public int skillval( string key )
		{
			// Adds every active effect entry for this key to the base value, skipping hidden
			// durable effects; those are counted by getCheckModifier instead. For example, base 5
			// with an item +2 and a hidden -3 gives 7 here, and checkSkill adds the -3 through
			// getCheckModifier.
			StandardSkill std;
			if( !skills.TryGetValue( key, out std ) )
				throw new NotSupportedException( shortname + ": Unknown Character Skill " + key );

			int itemboni = 0;
			int tmp;
			for( int i = 0; i < effect.Count; i++ )
			{
				if( effect[ i ].effects.TryGetValue( key, out tmp ) )
				{
					if( effect[ i ] is DurableEffect && ( effect[ i ] as DurableEffect ).hidden )
						continue;

					itemboni += tmp;
				}
			}

			return std.val + itemboni;
		}

		/// <summary>
		/// Same summation as skillval, but hidden durable effects are not skipped here.
		/// </summary>
		public int spellval( string key )
		{
			MagicSkill mgk;
			if( !magicskills.TryGetValue( key, out mgk ) )
				throw new NotSupportedException( shortname + ": Unknown Character Spell " + key );

			int itemboni = 0;
			int tmp;
			for( int i = 0; i < effect.Count; i++ )
			{
				if( effect[ i ].effects.TryGetValue( key, out tmp ) )
				{
					itemboni += tmp;
				}
			}

			return mgk.val + itemboni;
		}

		public override string ToString( )
		{
			return "[PlayerChar '" + shortname + "']";
		}

		//unholy slow brute force...
		public string findFreeInventorySlot( )
		{
			// Returns the lowest-numbered empty backpack slot, or "" when all are taken; callers
			// test for "".
			for( int i = 1; i <= invSlotCount; i++ )
				if( inventory[ "inventory" + i.ToString( "D2" ) ] == null )
					return "inventory" + i.ToString( "D2" );
			return "";
		}

		/// <summary>
		/// Searches only backpack slots, in number order, for a stack of the same item id that
		/// still has room below itemsPerStack.
		/// </summary>
		public string findNonfullItemStack( int itemid )
		{
			for( int i = 1; i <= invSlotCount; i++ )
			{
				Item itm = inventory[ "inventory" + i.ToString( "D2" ) ];
				if( itm != null && itm.itemid == itemid && itm.count < itm.baseitem.itemsPerStack )
					return "inventory" + i.ToString( "D2" );
			}
			return "";
		}

		/// <summary>
		/// Requires both slots to exist and hold items of the same id, with the first one stackable
		/// and not yet full; only the first stack's capacity is tested.
		/// </summary>
		public bool checkStack( string pos1, string pos2 )
		{
			if( !inventory.ContainsKey( pos1 ) || !inventory.ContainsKey( pos2 ) )
				return false;

			Item itm1 = inventory[ pos1 ];
			Item itm2 = inventory[ pos2 ];

			if( itm1 == null || itm2 == null || itm1.itemid != itm2.itemid || !itm1.isStackable || itm1.baseitem.itemsPerStack <= itm1.count )
				return false;

			return true;
		}

		//return leftover items in position pos2
		public int stackItems( string pos1, string pos2 )
		{
			// Moves as much of pos2 into pos1 as fits and returns what stays in pos2, or 999 for
			// an unknown slot. For example, with itemsPerStack 20, pos1 holding 15 and pos2
			// holding 8, space is 5, pos1 becomes 20 and 3 is returned. It calls neither
			// updateInventoryWeight nor sanitycheck.
			if( !inventory.ContainsKey( pos1 ) || !inventory.ContainsKey( pos2 ) )
				return 999;

			Item itm1 = inventory[ pos1 ];
			Item itm2 = inventory[ pos2 ];

			if( checkStack( pos1, pos2 ) )
			{
				int space = itm1.baseitem.itemsPerStack - itm1.count;
				if( space >= itm2.count )
				{
					itm1.count += itm2.count;
					inventory[ pos2 ] = null;
					return 0;
				}
				else
				{
					itm1.count += space;
					itm2.count -= space;
					return itm2.count;
				}
			}
			return itm2.count;
		}

		//adds items to the inventory, stacking if possible
		public void addToInventory( Item itm )
		{
			// Stackable items first top up existing partial stacks, then any remainder goes into a
			// free slot as one entry. For example, with 10 per stack, stacks of 7 and 9, and 5
			// added: the first stack takes 3, the second takes 1, and the last 1 is placed in a
			// free slot.
			if( itm.isStackable )
			{
				while( itm.count > 0 )
				{
					string stack = findNonfullItemStack( itm.itemid );
					if( stack == "" )
						break;
					int space = itm.baseitem.itemsPerStack - inventory[ stack ].count;
					if( space >= itm.count )
					{
						inventory[ stack ].count += itm.count;
						itm.count = 0;
						sanitycheck( );
						updateInventoryWeight( );
						return;
					}
					inventory[ stack ].count += space;
					itm.count -= space;
				}
				//no stack found, just put it in as 1 items
			}
			// When no slot is free this throws, but counts already moved into stacks by the loop
			// above stay there.
			string pos = findFreeInventorySlot( );
			if( pos != "" )
			{
				inventory[ pos ] = itm;
			}
			else
				throw new NotImplementedException( "No more Space in the inventory of the character" );
			sanitycheck( );
			updateInventoryWeight( );
		}

		/// <summary>
		/// Sums the weight of every occupied slot, equipped items included, and then recomputes BP
		/// from the new total.
		/// </summary>
		public void updateInventoryWeight( )
		{
			_invweight = 0;
			foreach( string key in inventory.Keys )
			{
				Item it = inventory[ key ];
				if( it == null )
					continue;
				_invweight += it.weight;
			}

			updateBP( );
		}

		/// <summary>
		/// Picks the skill from the weapon slot, or "waffenlos". Ranged skills get AT from fkbase
		/// plus the skill value and PA 0; melee skills get atbase and pabase plus the skill's
		/// atbonus and pabonus. weaponskills must hold an entry for every skill a weapon can name.
		/// </summary>
		public void updateATPA( )
		{
			Item it = inventory["weapon"];
			_cweaponskill = "waffenlos";
			if( it != null && it.baseitem is WeaponDefinition )
				_cweaponskill = ( it.baseitem as WeaponDefinition ).skill;

			if( _cweaponskill == "schusswaffen" || _cweaponskill == "wurfwaffen" )
			{
				attribs["AT"].val = fkbase + weaponskills[_cweaponskill].val;
				attribs["PA"].val = 0;
				return;
			}

			attribs["AT"].val = atbase + weaponskills[_cweaponskill].atbonus;
			attribs["PA"].val = pabase + weaponskills[_cweaponskill].pabonus;
		}

		/// <summary>
		/// Maps carried weight to BP in tiers of KK multiples. With KK 12 the limits are 600, 900,
		/// 1200 and 1320, so a weight of 950 falls below 1200 and gives BP 5. BP is created with 8
		/// if missing.
		/// </summary>
		private void updateBP( )
		{
			int kk = attr( "KK" );

			if( !attribs.ContainsKey( "BP" ) )
				attribs.Add( "BP", new Attribute( 8 ) );

			if( _invweight < kk * 50 )
			{
				attribs[ "BP" ].val = 8;
				return;
			}

			if( _invweight < kk * 75 )
			{
				attribs[ "BP" ].val = 7;
				return;
			}

			if( _invweight < kk * 100 )
			{
				attribs[ "BP" ].val = 5;
				return;
			}

			if( _invweight < kk * 110 )
			{
				attribs[ "BP" ].val = 3;
				return;
			}

			attribs[ "BP" ].val = 1;
		}

		/// <summary>
		/// Carry limit is 120 times KK; updateBP's lowest tier already starts at 110 times KK.
		/// </summary>
		public int maxCarryWeight
		{
			get { return attr( "KK" ) * 120; }
		}

		/*
		 * RollStuffs
		 */
		public Dice.SingleRoll checkAttribute( string which, int mod = 0 )
		{
			// Throws for an unknown attribute name; the log line shows the modifier with its sign,
			// the attribute value, the die roll and the result.
			Attribute a;
			if( !attribs.TryGetValue( which, out a ) )
				throw new NotSupportedException( "Unknown Attribute " + which + " when trying to check against " + mod );

			Dice.SingleRoll sr = Dice.rollAttribute( attr( which ), mod );

			string chkm = shortname + " check " + which;
			if( mod > 0 )
				chkm += "+" + mod;
			else if( mod < 0 )
				chkm += mod;
			chkm += " (" + attr( which ) + ") roll " + sr.roll + " = " + sr.res;

			MCPIF.LogDiceroll( chkm );

			return sr;
		}

		public Dice.SkillRoll checkSkill( string which, int mod = 0, params Item[] useditems )
		{
			// The total modifier is the caller's mod plus getCheckModifier, which counts "use"
			// effects of the passed items, carried checkbonus effects and hidden durable effects.
			// The skill value comes from skillval, and the log shows it next to the raw skill
			// value.
			StandardSkill skl;
			if( !skills.TryGetValue( which, out skl ) )
				throw new NotSupportedException( "Unknown Skill " + which + " when trying to check against " + mod );

			List<ItemEffect> infl = new List<ItemEffect>( );
			foreach( Item itm in useditems )
				infl.AddRange( itm.baseitem.getByCondition( "use" ) );
			int itmod = getCheckModifier( which, infl );
			
			int attr1 = attr( skl.type.attrib1 );
			int attr2 = attr( skl.type.attrib2 );
			int attr3 = attr( skl.type.attrib3 );
			int sklBase = skillval( which );
			Dice.SkillRoll sr = Dice.rollSkill( attr1, attr2, attr3, sklBase, mod + itmod );
			
			string smod = "";
			if( mod > 0 )
				smod = "+" + mod;
			else if( mod < 0 )
				smod = mod.ToString( );
			string chkm = string.Format( "{0} check Skill {1}{8}(Value {9} ({10})) ({2}/{3}/{4}, {5}/{6}/{7}): ",
				shortname, which, skl.type.attrib1, skl.type.attrib2, skl.type.attrib3, attr1, attr2, attr3, smod, sklBase, skills[ which ].val );

			chkm += string.Format( "{0}/{1}/{2} = {3}", sr.r1, sr.r2, sr.r3, sr.res );
			MCPIF.LogDiceroll( chkm );
			return sr;
		}


		/// <summary>
		/// Rolls one check for a group of skills against three given attributes; metaAttribs needs
		/// at least three entries. Each skill adds its value plus its own item modifiers to a sum,
		/// and an unknown skill throws.
		/// </summary>
		public Dice.SkillRoll checkMetaSkill( string metaName, string[] metaSkills, string[] metaAttribs, int mod = 0, params Item[] useditems )
		{
			int sklb = 0; // ist leichter als 10 Skills raussuchen
			int minSkl = 999;
			string modm = "";
			string metam = "";
			for( int i = 0; i < metaSkills.Length; i++ )
			{
				string which = metaSkills[ i ];
				//add modifiers...
				StandardSkill skl;
				if( !skills.TryGetValue( which, out skl ) )
					throw new NotSupportedException( "Unknown Skill " + which + " when trying to check Metaskills against " + mod );

				// The minimum is taken over raw skill values, without item modifiers.
				if( skl.val < minSkl )
					minSkl = skl.val;

				// A fresh list for each skill matters because getCheckModifier appends to the list
				// it is given.
				List<ItemEffect> infl = new List<ItemEffect>( );
				foreach( Item itm in useditems )
					infl.AddRange( itm.baseitem.getByCondition( "use" ) );
				int itmod = getCheckModifier( which, infl );
				metam += string.Format( "Preparation skill {0}, Value: {1} ({2})\n", which, skl.val + itmod, skl.val );

				sklb += skl.val + itmod;
			}
			// The rolled value is the average rounded up, capped at twice the weakest skill. For
			// example, skills 3, 9 and 12 give a sum of 24 and an average of 8, capped at 6. For a
			// negative minimum, Max picks the minimum itself instead of its double.
			int avg = Mathf.Min( Mathf.Max( minSkl * 2, minSkl ), Mathf.CeilToInt( sklb / (float)metaSkills.Length ) );

			int attr1 = attr( metaAttribs[ 0 ] );
			int attr2 = attr( metaAttribs[ 1 ] );
			int attr3 = attr( metaAttribs[ 2 ] );
			// Item modifiers are already inside avg, so only the caller's mod is passed to the
			// roll.
			Dice.SkillRoll sr = Dice.rollSkill( attr1, attr2, attr3, avg, mod );
			string smod = "";
			if( mod > 0 )
				smod = "+" + mod;
			else if( mod < 0 )
				smod = mod.ToString( );
			modm = string.Format( "{0} check MetaSkill {1}{8}(Value {9}) ({2}/{3}/{4}, {5}/{6}/{7}): ",
				shortname, metaName, metaAttribs[ 0 ], metaAttribs[ 1 ], metaAttribs[ 2 ], attr1, attr2, attr3, smod, avg );

			modm += string.Format( "{0}/{1}/{2} = {3}\n{4}", sr.r1, sr.r2, sr.r3, sr.res, metam );
			MCPIF.LogDiceroll( modm );
			return sr;
		}

		/// <summary>
		/// Throws before rolling when current AE (cAE) is below the spell's cost, so a failed
		/// precondition costs nothing.
		/// </summary>
		public override Dice.SkillRoll checkSpell( string which, int mod = 0 )
		{
			MagicSkill mgk;
			if( !magicskills.TryGetValue( which, out mgk ) )
				throw new NotSupportedException( string.Format( "Unknown Spell {0} when trying to check against {1}", which, mod ) );

			int cost = mgk.calculateCost( );
			if( attr( "cAE" ) < cost )
				throw new NotSupportedException( string.Format( "Not enough AE ({0}) to cast Spell {1}, cost {2}", attr( "cAE" ), which, cost ) );

			int attr1 = attr( mgk.type.attrib1 );
			int attr2 = attr( mgk.type.attrib2 );
			int attr3 = attr( mgk.type.attrib3 );
			// spellval includes every active effect for this spell as a bonus.
			int sklBase = spellval( which );

			Dice.SkillRoll sr = Dice.rollSkill( attr1, attr2, attr3, sklBase, mod );

			string smod = "";
			if( mod > 0 )
				smod = "+" + mod;
			else if( mod < 0 )
				smod = mod.ToString( );
			string chkm = string.Format( "{0} check Spell {1}{8}(Value {9}({10})) ({2}/{3}/{4}, {5}/{6}/{7}): ",
				shortname, which, mgk.type.attrib1, mgk.type.attrib2, mgk.type.attrib3, attr1, attr2, attr3, smod, sklBase, magicskills[ which ].val );

			chkm += string.Format( "{0}/{1}/{2} = {3}", sr.r1, sr.r2, sr.r3, sr.res );

			//sub AE-cost; half on a plain failure.
			if( sr.isSuccess || sr.isBadFail )
				attribs[ "cAE" ].val -= cost;
			else
				attribs[ "cAE" ].val -= cost / 2;

			if( sr.isSuccess )
				chkm += string.Format( ", full cost {0} AE", cost );
			else if( sr.isBadFail )
				chkm += string.Format( ", bad fail full cost {0} AE", cost );
			else
				chkm += string.Format( ", fail half cost {0} AE", cost / 2 );

			MCPIF.LogDiceroll( chkm );
			return sr;
		}

		//either AT/PA only...
		public override Dice.RollResult checkWeapon( string which, int mod = 0 )
		{
			// Any argument other than "AT" rolls against the parade value.
			int attack;
			if( which == "AT" )
				attack = currat;
			else
				attack = currpa;

			Dice.SingleRoll sr = Dice.rollBattle( attack, mod );

			string smod = "";
			if( mod > 0 )
				smod = "+" + mod;
			else if( mod < 0 )
				smod = mod.ToString( );
			string chkm = string.Format( "{0} check Weapon {1}{2} ({3}): ",
				shortname, which, smod, attack );

			chkm += string.Format( "{0} (Confirm: {1}) = {2}", sr.roll, sr.confirm, sr.res );

			MCPIF.LogDiceroll( chkm );

			// Only the result category is returned; the roll and the confirm die are only logged.
			return sr.res;
		}

		/// <summary>
		/// Filters the active effect list, which sanitycheck rebuilds, by effect type; the list is
		/// empty when nothing matches.
		/// </summary>
		public List<ItemEffect> hasItemEffect( string which )
		{
			List<ItemEffect> ret = new List<ItemEffect>( );
			ItemEffect iec;
			//add from inventory...
			foreach( Effect e in effect )
				if( e is ItemEffect )
				{
					iec = e as ItemEffect;
					if( iec.type == which )
						ret.Add( iec );
				}
			return ret;
		}

		/// <summary>
		/// Matches by intname against durable effects only; isDead relies on it for "dead" and
		/// "dying".
		/// </summary>
		public bool hasDurableEffect( string which )
		{
			foreach( DurableEffect e in durableEffect )
				if( e.intname == which )
					return true;

			return false;
		}

		/// <summary>
		/// Appends the character's active checkbonus effects to the caller's list, so that list
		/// grows on every call. It then sums matching checkbonus entries and the hidden durable
		/// effects for this key, and logs each contribution.
		/// </summary>
		public int getCheckModifier( string checkOn, List<ItemEffect> inlist )
		{
			int ret = 0;
			//add from item-Effects...
			inlist.AddRange( hasItemEffect( "checkbonus" ) );
			foreach( ItemEffect ie in inlist )
			{
				if( ie.type == "checkbonus" && ie.which == checkOn )
				{
					ret += ie.mod;
					MCPIF.LogDiceroll( "check " + checkOn + " modified by " + ie.mod + " from item " + ie.ofitem.name );
				}
			}
			//add from durableEffects
			int m;
			foreach( DurableEffect de in durableEffect )
				if( de.hidden )
					if( de.effects.TryGetValue( checkOn, out m ) )
					{
						ret += m;
						MCPIF.LogDiceroll( "check " + checkOn + " modified by " + m + " from hidden durableEffect " + de.intname );
					}

			return ret;
		}

		//returns the items of itemid in the inventory
		public int getItemCount( int itemid, bool includeWorn = false )
		{
			// Sums stack counts; without includeWorn, only keys containing "inventory" count, so
			// equip slots are left out.
			int cnt = 0;
			foreach( string key in inventory.Keys )
			{
				if( !includeWorn && !key.Contains( "inventory" ) )
					continue;
				Item itm = inventory[ key ];
				if( itm != null && itm.itemid == itemid )
					cnt += itm.count;
			}
			return cnt;
		}

		/// <summary>
		/// Evaluated on every read, unlike canMoveParty and needCarry, which are cached.
		/// </summary>
		public bool canAct { get { foreach( DurableEffect de in durableEffect ) if( de.cantact ) return false; return true; } }	//someone is cant act
		/// <summary>
		/// The first read after a cache reset scans durable effects and stores 0 or 1. The add and
		/// remove overrides and resetCached, which sanitycheck calls, set the cache back to -1.
		/// </summary>
		public bool canMoveParty
		{
			get
			{
				if( _partyCanmoveCached == -1 )
				{
					foreach( DurableEffect de in durableEffect )
						if( de.cantmove )
						{
							_partyCanmoveCached = 0;
							return false;
						}
					_partyCanmoveCached = 1;
					return true;
				}
				return _partyCanmoveCached == 1;
			}
		}	//someone is cant move group

		public bool canRegenerate { get { foreach( DurableEffect de in durableEffect ) if( de.cantregen ) return false; return true; } }
		/// <summary>
		/// Returns the intname of the first durable effect that blocks regeneration, or "" when
		/// regeneration is possible.
		/// </summary>
		public string getRegenerateBlock( )
		{
			if( canRegenerate )
				return "";
			foreach( DurableEffect de in durableEffect )
				if( de.cantregen )
					return de.intname;
			return "";
		}

		/// <summary>
		/// Same caching as canMoveParty, but here 1 means carrying is needed.
		/// </summary>
		public bool needCarry
		{
			get
			{
				if( _partyNeedcarryCached == -1 )
				{
					foreach( DurableEffect de in durableEffect )
						if( de.needcarry )
						{
							_partyNeedcarryCached = 1;
							return true;
						}
					_partyNeedcarryCached = 0;
					return false;
				}
				return _partyNeedcarryCached == 1;
			}
		}

		/// <summary>
		/// Picks the item with the highest base value that has the effect, skipping broken ones
		/// first; if none qualifies it runs once more with broken items allowed. hlpslot is written
		/// on each candidate taken, so the returned item carries its own slot name.
		/// </summary>
		public Item getBestWithEffect( string which, bool unbroken = true )
		{
			Item ret = null;
			foreach( string slot in inventory.Keys )
			{
				if( inventory[ slot ] != null && inventory[ slot ].baseitem.hasEffect( which ) )
				{
					if( inventory[ slot ].isBroken && unbroken )
						continue;
					if( ret == null || ( ret != null && ret.baseitem.val < inventory[ slot ].baseitem.val ) )
					{
						ret = inventory[ slot ];
						ret.hlpslot = slot;
					}
				}
			}

			if( ret == null )
			{
				if( unbroken )
					return getBestWithEffect( which, false );
			}
			return ret;
		}

		/// <summary>
		/// Key enumeration order decides which slot is "first" when several qualify.
		/// </summary>
		public string getWithItemeffect( string on, string type, string which )
		{
			//returns the inventory position of the first item found that has the defined effect.
			foreach( string slot in inventory.Keys )
				if( inventory[ slot ] != null && inventory[ slot ].baseitem.hasSpecificEffect( on, type, which ) )
					return slot;
			return "";
		}

		/*
		 * get inventory selection or sell/repair valuable items. returns a list with them
		 */
		public ItemSet getInventoryForSale( float valueMult, int originpc )
		{
			// Offers only backpack slots; the price is the base value times valueMult, at least 1
			// and rounded. For example, value 3 at 0.25 gives 0.75, raised to 1. entry.item is the
			// slot's own Item object.
			ItemSet ret = new ItemSet( );
			for( int i = 1; i <= invSlotCount; i++ )
			{
				string key = "inventory" + i.ToString( "D2" );
				Item tmpitem = inventory[ key ];
				if( tmpitem != null )
				{
					ItemSet.ItemEntry entry = new ItemSet.ItemEntry( );
					entry.originpc = originpc;
					entry.originslot = key;
					entry.item = tmpitem;
					entry.item.count = tmpitem.count;
					entry.price = Mathf.RoundToInt( Mathf.Max( 1f, tmpitem.baseitem.val * valueMult ) );

					ret.entry.Add( entry );
				}
			}
			return ret;
		}

		/// <summary>
		/// Scans every slot, equipped ones included; it lists items whose baseBF is not -1 and
		/// whose BF is above baseBF, priced like sale items.
		/// </summary>
		public ItemSet getInventoryForRepair( float baseCost, float valueMult, int originpc )
		{
			ItemSet ret = new ItemSet( );
			foreach( string key in inventory.Keys )
			{
				Item tmpitem = inventory[ key ];
				//only add items in inventory
				if( tmpitem != null && tmpitem.baseBF != -1 && tmpitem.BF > tmpitem.baseBF )
				{
					ItemSet.ItemEntry entry = new ItemSet.ItemEntry( );
					entry.originpc = originpc;
					entry.originslot = key;
					entry.item = tmpitem;
					entry.item.count = tmpitem.count;
					entry.price = Mathf.RoundToInt( Mathf.Max( 1f, tmpitem.baseitem.val * valueMult ) );

					ret.entry.Add( entry );
				}
			}
			return ret;
		}

		/// <summary>
		/// With notequipped set, only keys starting with "inv" are included; no price is filled in.
		/// </summary>
		public ItemSet getInventorySelection( int originpc, bool notequipped = true )
		{
			ItemSet ret = new ItemSet( );
			foreach( string key in inventory.Keys )
			{
				Item tmpitem = inventory[ key ];
				//only add items in inventory
				if( tmpitem != null && ( !notequipped || key.Substring( 0, 3 ) == "inv" ) )
				{
					ItemSet.ItemEntry entry = new ItemSet.ItemEntry( );
					entry.originpc = originpc;
					entry.originslot = key;
					entry.item = tmpitem;
					entry.item.count = tmpitem.count;

					ret.entry.Add( entry );
				}
			}
			return ret;
		}

		//Method to sell/repair item(s)
		public void removeItemFromInventory( ItemSet.ItemEntry e )
		{
			// Subtracts the entry's count from the slot and empties the slot at zero or below,
			// then recomputes weight and BP.
			inventory[e.originslot].count -= e.item.count;
			if( inventory[e.originslot].count <= 0 )
				inventory[e.originslot] = null;
			updateInventoryWeight( );
		}

		public void removeItemFromInventory( int itemid, int count, bool notequipped = true )
		{
			// Checks the total first so nothing is removed when too few exist. Slots are then
			// emptied in key order until the count is met; for example, 7 needed from stacks of 4
			// and 5 empties the first and leaves 2 in the second.
			int invcount = getItemCount( itemid, !notequipped );

			Item tmpitem = new Item( itemid );
			if( invcount < count )
				throw new RPGException( CraftyLocalization.Loca( "text_notenoughitems", tmpitem.name, invcount, count ) );

			// Walks a copy of the keys, since emptied slots are set while walking.
			foreach( string key in new List<string>( inventory.Keys ) )
			{
				if( notequipped && !key.Contains( "inventory" ) )
					continue;

				Item itm = inventory[ key ];
				if( itm != null && itm.itemid == itemid )	
				{
					if( itm.count > count )
					{
						itm.count -= count;
						break;
					}
					else
					{
						inventory[ key ] = null;
						count -= itm.count;
						if( count == 0 )
							break;
					}
				}
			}
			updateInventoryWeight( );
		}

		/// <summary>
		/// A single item is only marked broken. From a stack, one broken copy is split into a free
		/// slot, or just removed from the stack when no slot is free. sanitycheck follows because
		/// broken items contribute no effects.
		/// </summary>
		public void breakItem( string itemSlot )
		{
			Item itm = inventory[ itemSlot ];

			//and only patch broken if its not broken
			if( itm != null )
			{
				if( itm.count == 1 )
				{
					itm.isBroken = true;
				}
				else     // there have been others so reduce count and get a broken one into a new slot 
				{
					string slot = findFreeInventorySlot( );
					if( slot != "" )
					{
						Item broken = new Item( itm );
						broken.count = 1;
						broken.isBroken = true;
						inventory[ slot ] = broken; //now there is a copy of the broken item in a different slot

						itm.count -= 1; // no issues with broken items in stacks
					}
					else // leave it there if there is no free slot
					{
						Debug.Log( "no more free space in inventory to split broken " + itm.name + ", simply removing from stack" );
						itm.count -= 1;
					}
				}
				sanitycheck( );
			}
		}

		/// <summary>
		/// Unless mandatory, the character first rolls "koerperb" with a penalty of damage / 5 plus
		/// twice BE. For example, 12 damage with BE 2 gives -6.
		/// </summary>
		public override int dealDamage( string reason, int finalamount, Damagetype tp = Damagetype.physical, bool mandatory = false )
		{
			if( !mandatory )
			{
				Dice.SkillRoll sr = checkSkill( "koerperb", -finalamount/5 - attr("BE")*2 );
				// A plain success avoids all damage, any other successful result halves it, and a
				// critical failure adds 10; other failures leave it unchanged.
				if( sr.res == Dice.RollResult.success )
				{
					MCPIF.Log( string.Format( "{0} avoids damage {1} because of {2}", shortname, finalamount, reason ) );
					finalamount = 0;
				}
				else if( sr.isSuccess )
				{
					MCPIF.Log( string.Format( "{0} halfs damage because of {1}", shortname, reason ) );
					finalamount /= 2;
				}
				else if( sr.res == Dice.RollResult.criticalfailure )
				{
					MCPIF.Log( string.Format( "{0} critical avoidance failure, increased damage by 10", shortname, finalamount, reason ) );
					finalamount += 10;
				}
			}

			// Only positive damage marks the character changed, reaches the base class and
			// triggers the party death check when that callback is set; otherwise 0 is returned.
			if( finalamount > 0 )
			{
				_datachange = true;
				int r = base.dealDamage( reason, finalamount, tp, mandatory );
				if( MCPIF.checkPartyDeath != null )
					MCPIF.checkPartyDeath( );
				return r;
			}
			return 0;
		}

		/// <summary>
		/// Shared by initInventory, which creates these slots, and sanitycheck, which applies their
		/// "equip" effects.
		/// </summary>
		public static string[] equipslots = { "belly", "chest", "coat", "head", "leftarm", "leftring", "leg", "neck", "rightarm", "rightring", "shield", "shoe", "underleg", "upperarm", "weapon" };
		/// <summary>
		/// Restores default attributes and slots for older data, then rebuilds item effects from
		/// scratch and recomputes AU and AT/PA. Every change to equipment or stacks should end here
		/// so the effect list matches the inventory.
		/// </summary>
		public void sanitycheck( )
		{
			//defaults...
			if( !attribs.ContainsKey( "size" ) )
				attribs.Add( "size", new Attribute( 180 ) );
			if( !attribs.ContainsKey( "weight" ) )
				attribs.Add( "weight", new Attribute( 3000 ) );
			if( !attribs.ContainsKey( "hunger" ) )
				attribs.Add( "hunger", new Attribute( 20 ) );
			if( !attribs.ContainsKey( "thirst" ) )
				attribs.Add( "thirst", new Attribute( 100 ) );

			//compatibility cleanup
			if( !inventory.ContainsKey( "inventory19" ) )
				inventory.Add( "inventory19", null );
			if( !inventory.ContainsKey( "inventory20" ) )
				inventory.Add( "inventory20", null );
			if( !inventory.ContainsKey( "inventory21" ) )
				inventory.Add( "inventory21", null );

			//cut out all itemEffects from the effect list
			for( int i = 0; i < effect.Count; )
			{
				// The index advances only when nothing was removed, so the element shifted into
				// position i is not skipped.
				if( effect[ i ] is ItemEffect )
					effect.RemoveAt( i );
				else
					i++;
			}

			// Rebuilt together with the effect list, because its values are indices into that
			// list.
			groupedEffect = new Dictionary<string, int>( );

			//and add again now...
			//check for equipped items...
			foreach( string key in PlayerCharacter.equipslots )
			{
				// First pass: "equip" effects, from equip slots only; broken items add nothing.
				if( inventory[ key ] != null )
				{
					Item itm = inventory[ key ];
					if( itm.isBroken ) continue;
					foreach( ItemEffect e in itm.baseitem.getByCondition( "equip" ) )
					{
						e.ofitem = itm;
						// Within an effect group only the highest mod survives: two rings with +1
						// and +3 in one group leave one entry with +3, kept at the group's first
						// index.
						if( e.effGroup != "" )
						{
							if( groupedEffect.ContainsKey( e.effGroup ) )
							{
								ItemEffect o = effect[groupedEffect[e.effGroup]] as ItemEffect;
								if( o.mod < e.mod )
									effect[groupedEffect[e.effGroup]] = e;
							}
							else
							{
								effect.Add(e);
								groupedEffect.Add(e.effGroup, effect.Count-1);
							}
						}
						else
							effect.Add(e);
					}
				}
			}
			//check for every item...
			foreach( string key in inventory.Keys )
			{
				// Second pass: "carry" effects from every slot, equipped ones included, sharing
				// groupedEffect with the first pass so groups compete across both.
				if( inventory[ key ] != null )
				{
					Item itm = inventory[ key ];
					if( itm.isBroken ) continue;
					foreach( ItemEffect e in itm.baseitem.getByCondition( "carry" ) )
					{
						e.ofitem = itm;
						if( e.effGroup != "" )
						{
							if( groupedEffect.ContainsKey( e.effGroup ) )
							{
								ItemEffect o = effect[groupedEffect[e.effGroup]] as ItemEffect;
								if( o.mod < e.mod )
									effect[groupedEffect[e.effGroup]] = e;
							}
							else
							{
								effect.Add(e);
								groupedEffect.Add(e.effGroup, effect.Count-1);
							}
						}
						else
							effect.Add(e);
					}
				}
			}

			//call calculations
			calculateAU( );
			// resetCached comes last so the party flags are recomputed on their next read.
			updateATPA( );
			//reset the cache
			resetCached( );
		}

		/// <summary>
		/// AU is 2 * GE + KK; for example, GE 13 and KK 12 give 38. cAU is created full when
		/// missing and otherwise only lowered to AU, never raised.
		/// </summary>
		public void calculateAU( )
		{
			attribs["AU"].val = attr( "GE" ) * 2 + attr( "KK" );
			if( !attribs.ContainsKey( "cAU" ) )
				attribs.Add( "cAU", new Attribute( attribs["AU"].val ) );
			else
				if( attr( "cAU" ) > attr( "AU" ) )
					attribs["cAU"].val = attr( "AU" );
		}

		/// <summary>
		/// Returns ceil((MU + KL + IN) / 5) - AG + the class modifier without storing it. For
		/// example, 36 gives 8; with AG 7 and modifier 2 the result is 3.
		/// </summary>
		public int calculateMR( )
		{
			int val = attr( "MU" ) + attr( "KL" ) + attr( "IN" );
			int bas = Mathf.CeilToInt( val / 5f );
			int mod = attr( "AG" );//depends on species?
			int mrmod = klasse.mrmod;
			int r = bas - mod + mrmod;
			MCPIF.LogDiceroll( string.Format( "CalcMR: baseval {0} / 5 = {1} - AG {2} + mrmod {3} = {4}", val, bas, mod, mrmod, r ) );
			return r;
		}

		/// <summary>
		/// An empty weapon slot counts as ready. A broken weapon, or a needammo effect with no
		/// provideammo effect of the same kind, throws RPGException when dothrow is set and
		/// otherwise returns false; the message names the first needed ammo.
		/// </summary>
		public bool checkWeaponReady( bool dothrow = true )
		{
			if( inventory[ "weapon" ] != null )
			{
				Item w = inventory[ "weapon" ];
				if( w.isBroken )
				{
					if( dothrow )
						throw new RPGException( "battletext_weapbroken" );
					else
						return false;
				}

				List<ItemEffect> needammos = hasItemEffect( "needammo" );
				if( needammos.Count > 0 )
				{
					List<ItemEffect> provide = hasItemEffect( "provideammo" );
					int matches = 0;
					foreach( ItemEffect needammo in needammos )
						foreach( ItemEffect serve in provide )
							if( needammo.which == serve.which )
							{
								matches++;
								break;
							}
					if( matches < needammos.Count )
					{
						if( dothrow )
							throw new RPGException( String.Format( CraftyLocalization.Loca( "battletext_needammo" ), CraftyLocalization.Loca( "battletext_ammo" + needammos[ 0 ].which ), shortname ) );
						return false;
					}
				}
			}
			return true;
		}

		//overwrite for caching
		public override DurableEffect addDurableEffect( string intname, bool isunique = true )
		{
			// The base method changes durable effects, so both cached party flags are cleared.
			DurableEffect added = base.addDurableEffect( intname, isunique );
			_partyCanmoveCached = -1;
			_partyNeedcarryCached = -1;
			return added;
		}

		//overwrite for caching
		public override void removeDurableEffect( string intname, bool removeall = true )
		{
			base.removeDurableEffect( intname, removeall );
			_partyCanmoveCached = -1;
			_partyNeedcarryCached = -1;
		}

		public void resetCached( )
		{
			_partyCanmoveCached = -1;
			_partyNeedcarryCached = -1;
		}


		/// <summary>
		/// Counters that the levelup methods use up. tries and incs share one key space for
		/// attributes, skills and spells, so a name used by two kinds shares its counts.
		/// </summary>
		public class LUInfo
		{
			//results...
			public int ledelta;
			public int aedelta;
			public int skillUps;
			public int spellUps;

			public int posUps;
			public int negUps;

			public Dictionary<string, int> tries;
			public Dictionary<string, int> incs;

			public LUInfo( )
			{
				tries = new Dictionary<string, int>( );
				incs = new Dictionary<string, int>( );
			}
		}

		/// <summary>
		/// Null outside a levelup; the try and enhance methods throw while it is null.
		/// </summary>
		LUInfo levelupinfo;

		//overriden methods
		public override string battleCharResource { get { return klasse.battlechar( geschlecht ); } }

		/// <summary>
		/// Any effect change re-runs sanitycheck so the item effects and derived values follow.
		/// </summary>
		public override void modifyEffect( string key, int delta )
		{
			base.modifyEffect( key, delta );
			sanitycheck( );
		}

		/// <summary>
		/// Clamps thirst to the range 0 to maxThirst, then runs applyHungerAndThirst with delta 0,
		/// so auto-drink and the sickness check react at once to the new value.
		/// </summary>
		public void modifyThirst( int mod )
		{
			int cur = attribs[ "thirst" ].val;
			cur += mod;
			attribs[ "thirst" ].val = Mathf.Clamp( cur, 0, GlobalSettings.charset.maxThirst );
			applyHungerAndThirst( 0.0f );
		}

		public void modifyHunger( int mod )
		{
			int cur = attribs[ "hunger" ].val;
			cur += mod;
			attribs[ "hunger" ].val = Mathf.Clamp( cur, 0, GlobalSettings.charset.maxHunger );
			applyHungerAndThirst( 0.0f );
		}


		/// <summary>
		/// Never overwrites a file: the lowercased short name without invalid file name characters
		/// is tried first, then suffixes 001, 002 and so on. Once the counter reaches 1000 it
		/// throws instead.
		/// </summary>
		public void saveCharacter( )
		{
			//strip characters that are invalid in file names
			string f = this.shortname.ToLower( );
			string invalid = new string( Path.GetInvalidFileNameChars( ) );
			Regex rgx = new Regex( "[" + Regex.Escape( invalid ) + "]" );
			f = rgx.Replace( f, "" );

			string chname = GlobalSettings.CharacterPath + f + ".privivan1char";

			int cnt = 0;
			while( File.Exists( chname ) )
			{
				if( cnt >= 1000 )
					throw new RPGException( "Speichern fehlgeschlagen: 1000 Charakter mit gleichem Namen erreicht!" );
				cnt++;
				chname = GlobalSettings.CharacterPath + string.Format( "{0}{1:D3}.privivan1char", f, cnt );
			}

			try
			{
				using( StreamWriter writer = new StreamWriter( chname ) )
				{
					// Copies the durable effects into their serialized store just before writing.
					doSave( );
					XmlSerializer ser = new XmlSerializer( typeof( PlayerCharacter ) );
					ser.Serialize( writer, this );
				}
			}
			catch( Exception e )
			{
				// the file was new, so a partly written one is removed
				if( File.Exists( chname ) )
					File.Delete( chname );
				throw new RPGException( "Speichern fehlgeschlagen: " + e.Message );
			}
		}

		/// <summary>
		/// Lowers hunger and thirst by 100 each, clamped at 0, before the base death handling.
		/// </summary>
		public override void die( )
		{
			modifyHunger( -100 );
			modifyThirst( -100 );
			base.die( );
		}

		/// <summary>
		/// Handles effect types the base class rejects and always returns true. "spawnitem" uses
		/// mod as the item id and only logs failures such as a full inventory. "modifyuses" adds
		/// mod to the item's uses. "zechencheck" rolls the drinking check.
		/// </summary>
		protected override bool applyItemEffect( ItemEffect itme )
		{
			if( !base.applyItemEffect( itme ) )
			{
				switch( itme.type )
				{
					case "spawnitem":
						try
						{
							Item newItem = new Item( itme.mod );
							addToInventory( newItem );
						}
						catch( Exception e )
						{
							Debug.LogWarning( "Error Applying spawnitem effect: " + e.Message );
						}
						break;
					case "modifyuses":
#pragma warning disable 618
						itme.ofitem.uses += itme.mod;
#pragma warning restore 618
						break;
					case "zechencheck":
						handleZechenCheck( );
						break;
					default:
						break;
				}
			}
			return true;
		}

		private void handleZechenCheck( )
		{
			// A failed "zechen" check adds the unique "betrunken" effect, starting at the current
			// time.
			if( !checkSkill( "zechen", 0 ).isSuccess )
			{
				DurableEffect de = addDurableEffect( "betrunken", true );
				de.effectStart = MCPIF.currentTime;
			}
		}

		//method to handle item consumption

		public void consumeItem( string inventorypos, bool skiphs = false )
		{
			// Throws for an unknown slot or an empty one, then applies the item's "eat" and
			// "drink" effects to this character.
			if( !inventory.ContainsKey( inventorypos ) )
				throw new KeyNotFoundException( "useItem: Inventorypos " + inventorypos + " unknown" );
			Item itm = inventory[ inventorypos ];
			if( itm == null )
				throw new RPGException( "useItem: Inventorypos " + inventorypos + " does not contain an item" );

			List<ItemEffect> les = itm.baseitem.getByCondition( "eat", "drink" );
			foreach( ItemEffect e in les )
			{
				e.ofitem = itm;
				applyItemEffect( e );
			}

			// Remove only if NOT drink or food at all...
			if( !itm.baseitem.hasSpecificEffect( "data", "usestype", "water" ) && !itm.baseitem.hasSpecificEffect( "data", "usestype", "food" ) )
			{
				if( itm.count > 1 )
					itm.count -= 1;
				else
					inventory[ inventorypos ] = null;
			}

			// handleHS passes skiphs as true, which stops consumeItem from calling
			// applyHungerAndThirst again and recursing.
			if( !skiphs )
			{
				List<string> msgs = applyHungerAndThirst( 0.0f );
				if( msgs.Count > 0 )
					Debug.LogWarning( "consumeItem " + shortname + ": Received messages from applyHungerAndThirst( 0f ): " + msgs.JoinToString( "," ) );
			}
		}

		/// <summary>
		/// Runs when delta is 0 or the character is alive. delta is scaled by 24 and the configured
		/// rate; for example, delta 0.5 with a hunger rate of 2 adds 24. Hunger messages are
		/// localized with the pronoun, while thirst messages are returned as raw keys.
		/// </summary>
		internal List<string> applyHungerAndThirst( float delta )
		{
			GlobalSettings.CharacterSettings cset = GlobalSettings.charset;
			List<string> msgs = new List<string>( );
			if( delta == 0f || !isDead )
			{
				// Update hunger.
				string key = handleHS( "hunger", delta*24*cset.hunger, cset.maxHunger );
				if(key != "")
					msgs.Add( CraftyLocalization.Loca( "chartext_hunger_"+key, shortname,
						CraftyLocalization.Loca( "text_pp_" + ( geschlecht == Gender.w ? "female" : "male" ) ) ) );

				// Update thirst.
				key = handleHS( "thirst", delta*24f*cset.thirst, cset.maxThirst );
				if( key != "" )
					msgs.Add( "chartext_thirst_" + key );
			}
			return msgs;
		}

		/// <summary>
		/// Adds delta to the attribute's fraction and caps the value at 100. From half of max
		/// upward it eats or drinks one matching item and reports "lastration" when none is left
		/// afterwards. At max it deals 1W6 sickness damage once and adds eff_ plus the name,
		/// reporting "suffer"; below max that effect is removed.
		/// </summary>
		private string handleHS( string which, float delta, float max )
		{
			string ret = "";
			string log = "Handling "+which+" for "+shortname+" with delta "+delta+":\n";

			// Update attribute and handle overflow to fraction.
			log += "Adding "+delta+" to "+attribs[which].val+", fraction currently "
				+attribs[which].fraction+"\n";
			attribs[ which ].fraction += delta;
			attribs[ which ].val = Mathf.Min( attr( which ), 100 );
			log += "Effective value now " + attr( which ) + "\n";

			// If too high, trigger auto-consume.
			if( attr( which ) >= max/2f )
			{
				log += "Trying to consume something\n";
				string on = which == "thirst" ? "drink" : "eat";
				string pos = getWithItemeffect( on, "modifyattr", which );
				if( pos != "" )
				{
					log += "Found something consumable at " + pos + "\n";
					Item itm = inventory[ pos ];
					MCPIF.Log( "Auto-Consume " + which + " 1x " + itm.name + " of " + shortname );
					consumeItem( pos, true );
					pos = getWithItemeffect( on, "modifyattr", which );
					if( pos == "" )
						ret = "lastration";
				}
				else
					log += "Found nothing consumable looking for eat, modifyattr, "+which+"\n";
			}

			// If max pass max, check for "disease" state.
			if( attr( which ) >= max )
			{
				if( !hasDurableEffect( "eff_" + which ) )
				{
					log += "Durable effect eff_"+which+" not found, making new\n";
					dealDamage( which, new Dice( "1W6" ), Damagetype.sickness, mandatory: true );
					addDurableEffect( "eff_" + which );
					ret = "suffer";
				}
			}
			else
			{
				log += which + " is smaller than 100, removing hunger effect\n";
				removeDurableEffect( "eff_" + which );
			}
			return ret;
		}



		//Levelup handling
		public LUInfo startLevelup( )
		{
			// Throws unless the XP level is above the current level. It then rolls and adds the LE
			// gain, raises Level by one and, for magic classes, rolls AE and spell ups. Calling it
			// again before finalizeLevelup replaces the stored info.
			if( BaseSettings.getLevel( attr( "XP" ) ) <= level )
				throw new RPGException( "No Levelup available" );

			LUInfo ret = new LUInfo( );
			ret.ledelta = klasse.leveluple.roll( );

			ret.skillUps = klasse.skillUps;

			attribs[ "LE" ].val += ret.ledelta;
			attribs[ "Level" ].val += 1;
			//if magic...
			if( canDoMagic )
			{
				ret.aedelta = klasse.levelupae.roll( );
				ret.spellUps = klasse.spellUps;
				attribs[ "AE" ].val += ret.aedelta;
			}
			else
				ret.aedelta = 0;

			ret.posUps = klasse.posUps;
			ret.negUps = klasse.negUps;

			levelupinfo = ret;

			return ret;
		}

		/// <summary>
		/// Only the seven listed attributes qualify. The roll must exceed the current value: at 13,
		/// a roll of 15 raises it to 14. One posUps is used up whatever the outcome.
		/// </summary>
		public bool tryIncreaseAttribute( string which )
		{
			List<string> increasable = new List<string>( );
			increasable.AddRange( new string[ ] { "MU", "KL", "CH", "FF", "GE", "IN", "KK" } );
			if( !attribs.ContainsKey( which ) )
				throw new RPGException( "Attribute " + which + " unknown" );
			if( !increasable.Contains( which ) )
				throw new RPGException( "Attribute " + which + " not increasable" );
			if( levelupinfo == null )
				throw new RPGException( "Not in Levelup mode" );
			if( levelupinfo.posUps == 0 )
				throw new RPGException( "no more increase tries" );

			int cur = attribs[ which ].val;
			if( cur >= GlobalSettings.charset.maxAttr )
				throw new RPGException( "already max " + cur + " >= " + GlobalSettings.charset.maxAttr );

			Dice d = GlobalSettings.charset.levelup.posattrib.getRoll( cur );
			int re = d.roll( );
			bool success = re > cur;
			MCPIF.LogDiceroll( string.Format( "Trying to increase {0}, current {1}, Roll {2}, Result {3}", which, cur, re, success ? "success" : "failed" ) );
			if( success )
			{
				attribs[ which ].val += 1;
				if( levelupinfo.incs.ContainsKey( which ) )
					levelupinfo.incs[ which ]++;
				else
					levelupinfo.incs.Add( which, 1 );
			}
			levelupinfo.posUps--;
			return success;
		}

		/// <summary>
		/// Works on the seven listed attributes. Success lowers the value by one and records -1 in
		/// incs; every attempt also counts in tries and uses up one negUps.
		/// </summary>
		public bool tryDecreaseAttribute( string which )
		{
			List<string> decreasable = new List<string>( );
			decreasable.AddRange( new string[ ] { "AG", "HA", "RA", "GG", "TA", "NG", "JZ" } );
			if( !attribs.ContainsKey( which ) )
				throw new RPGException( "Attribute " + which + " unknown" );
			if( !decreasable.Contains( which ) )
				throw new RPGException( "Attribute " + which + " not increasable" );
			if( levelupinfo == null )
				throw new RPGException( "Not in Levelup mode" );
			if( levelupinfo.negUps == 0 )
				throw new RPGException( "no more decrease tries" );

			int cur = attribs[ which ].val;
			if( cur <= GlobalSettings.charset.minAttr )
				throw new RPGException( "already min " + cur + " <= " + GlobalSettings.charset.minAttr );

			Dice d = GlobalSettings.charset.levelup.negattrib.getRoll( cur );
			int re = d.roll( );
			bool success = re > cur;
			MCPIF.LogDiceroll( string.Format( "Trying to decrease {0}, current {1}, Roll {2}, Result {3}", which, cur, re, success ? "success" : "failed" ) );
			if( levelupinfo.tries.ContainsKey( which ) )
				levelupinfo.tries[ which ]++;
			else
				levelupinfo.tries.Add( which, 1 );
			if( success )
			{
				attribs[ which ].val -= 1;
				if( levelupinfo.incs.ContainsKey( which ) )
					levelupinfo.incs[ which ]--;
				else
					levelupinfo.incs.Add( which, -1 );
			}
			levelupinfo.negUps--;
			return success;
		}

		/// <summary>
		/// One skillUps pool serves weapon and standard skills. Each skill is limited by the
		/// ruleset's tries and incs, and the try counter rises before the outcome is known.
		/// </summary>
		public bool enhanceSkill( string which, bool weapon )
		{
			GlobalSettings.CharacterSettings.LevelupRuleset rul = GlobalSettings.charset.levelup.skill;
			if( weapon && !weaponskills.ContainsKey( which ) || !weapon && !skills.ContainsKey( which ) )
				throw new RPGException( "Skill " + which + " is unknown" );
			if( levelupinfo == null )
				throw new RPGException( "Not in Levelup mode" );
			if( levelupinfo.skillUps <= 0 )
				throw new RPGException( "no more increase tries for skills at all" );
			if( levelupinfo.tries.ContainsKey( which ) && levelupinfo.tries[ which ] >= rul.tries )
				throw new RPGException( "no more tries for this skill" );
			if( levelupinfo.incs.ContainsKey( which ) && levelupinfo.incs[ which ] >= rul.incs )
				throw new RPGException( "no more increases for this skill" );

			int cur;
			if( weapon )
				cur = weaponskills[ which ].val;
			else
				cur = skills[ which ].val;
			if( cur >= GlobalSettings.charset.maxSkill )
				throw new RPGException( "already max" );

			Dice d = rul.getRoll( cur );
			int re = d.roll( );
			if( levelupinfo.tries.ContainsKey( which ) )
				levelupinfo.tries[ which ]++;
			else
				levelupinfo.tries.Add( which, 1 );
			bool success = re > cur;
			MCPIF.LogDiceroll( string.Format( "Trying to increase skill {0}, current {1}, Roll {2}, Result {3}", which, cur, re, success ? "success" : "failed" ) );
			if( success )
			{
				if( levelupinfo.incs.ContainsKey( which ) )
					levelupinfo.incs[ which ]++;
				else
					levelupinfo.incs.Add( which, 1 );
				if( weapon )
					weaponskills[ which ].val += 1;
				else
					skills[ which ].val += 1;
			}
			levelupinfo.skillUps--;

			return success;
		}

		//for spells also use tries/incs.
		public bool enhanceSpell( string which )
		{
			if( !magicskills.ContainsKey( which ) )
				throw new RPGException( "Skill " + which + " is unknown" );
			if( levelupinfo == null )
				throw new RPGException( "Not in Levelup mode" );
			if( levelupinfo.spellUps <= 0 )
				throw new RPGException( "no more increase tries for skills at all" );
			if( !klasse.candomagic )
				throw new RPGException( "Not a magic characterclass" );

			MagicSkill mgs = magicskills[ which ];
			GlobalSettings.CharacterSettings.LevelupRuleset rul;
			// Spells of the class's own school use the spellschool ruleset; all others use the
			// general spell ruleset.
			if( klasse.hasschool && klasse.school == mgs.group )
				rul = GlobalSettings.charset.levelup.spellschool;
			else
				rul = GlobalSettings.charset.levelup.spell;

			if( levelupinfo.tries.ContainsKey( which ) && levelupinfo.tries[ which ] >= rul.tries )
				throw new RPGException( "no more tries for this spell" );
			if( levelupinfo.incs.ContainsKey( which ) && levelupinfo.incs[ which ] >= rul.incs )
				throw new RPGException( "no more increases for this spell" );
			if( mgs.val >= GlobalSettings.charset.maxSpell )
				throw new RPGException( "already max" );

			Dice d = rul.getRoll( mgs.val );
			int re = d.roll( );
			if( levelupinfo.tries.ContainsKey( which ) )
				levelupinfo.tries[ which ]++;
			else
				levelupinfo.tries.Add( which, 1 );
			bool success = re > mgs.val;
			MCPIF.LogDiceroll( string.Format( "Trying to increase spell {0}, current {1}, Roll {2}, Result {3}", which, mgs.val, re, success ? "success" : "failed" ) );
			if( success )
			{
				if( levelupinfo.incs.ContainsKey( which ) )
					levelupinfo.incs[ which ]++;
				else
					levelupinfo.incs.Add( which, 1 );
				mgs.val += 1;
			}
			levelupinfo.spellUps--;

			return success;
		}

		public bool levelupDone( )
		{
			// True only when all four counters are exactly zero; it needs an active levelup,
			// because levelupinfo is read without a null test.
			return levelupinfo.posUps == 0 && levelupinfo.negUps == 0 && levelupinfo.skillUps == 0 && levelupinfo.spellUps == 0;
		}

		public void finalizeLevelup( )
		{
			// After this the try and enhance methods throw "Not in Levelup mode" until the next
			// startLevelup.
			levelupinfo = null;
		}

		public void addCharRecalc( )
		{
			//reset hunger & thirst to 0 & apply modifications from character state to reflect charsetting changes
			attribs[ "hunger" ].val = 0;
			attribs[ "thirst" ].val = 0;
			applyHungerAndThirst( 0.0f );

			//Shortversion from Sanitycheck
			calculateAU( );
			// cAU is filled to the new AU here, whereas calculateAU only lowers it.
			attribs[ "cAU" ].val = attribs[ "AU" ].val;
			// The computed MR is not stored here.
			calculateMR( );
		}
	}
}
