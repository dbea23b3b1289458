/*
 * Groups characters travelling together and spreads group-wide actions over them: money is split
 * and collected across members, XP and damage are handed to each, inventory operations search
 * members in list order, and movement checks combine every member's state. Members join through
 * the internal addCharacter, which Party calls after checking its size limits. Each PartyPart has
 * its own location and a guid drawn when it is constructed. doSave and doLoad pass through to
 * every character and then the location.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	// A reasonably sized part of the party that is travelling
	// Used to distribute money and others  (dividing strategies)
	[Serializable]
	public class PartyPart : ISaveLoad
	{
		
		public List<PlayerCharacter> character;
		public LocationState loc;
		
		// Whats the id of the last trigger we did?
		public string lastTrigger = "";

		/// <summary>
		/// Drawn fresh by the constructor; Party.byGUID and createPartyPart use it to identify a
		/// part.
		/// </summary>
		public string guid = "";

		public void setLocation(Vector3 coords, float rot, string dungeon = "")
		{
			loc.coords = coords;
			loc.rotation = rot;
			// An empty dungeon keeps the current one, so callers pass a dungeon only when changing
			// it.
			if (dungeon != "") {
				loc.dungeon = dungeon;
			}
		}
		
		// Whats my Wealth?
		public int totalWealth
			{
				get { 
					// Sums Geld over all members, giving zero for an empty part.
					int _ret = 0;
					for (int i= 0; i < character.Count; i++) {
						_ret += character[i].attribs["Geld"].val;
					}
					return _ret;
				}
				
			}
			
		public void changeWealth(int amount)
		{
			// Spending more than the combined Geld throws before any member is changed.
			if (amount < 0 && totalWealth < (amount*-1)) {
				throw new RPGException(CraftyLocalization.Loca("text_notenoughmoney", new object[] {CraftyLocalization.LocaPrice(amount*-1), CraftyLocalization.LocaPrice(totalWealth)}));
			}
			if (amount >= 0) {
				// Positive amounts are split evenly and the remainder goes to the first member, so
				// the part needs at least one member: 10 over three members gives 4, 3, 3.
				int _eachmoney = amount / character.Count;
				int _rest = (amount - (_eachmoney * character.Count));
				// Der erste bekommt das Rest und pumpt alle anderen
				character[0].attribs["Geld"].val += _rest;
				foreach (PlayerCharacter pc in character)
				{
					pc.attribs["Geld"].val += _eachmoney;
				}
			} else {
				// give every character the money until there is no more to be given
				int _charcnt = character.Count;
				// Falls alles ausgegeben wird
				if (amount * -1 == totalWealth) {
					// Spending exactly everything just zeroes each member.
					foreach (PlayerCharacter pc in character)
					{
						pc.attribs["Geld"].val = 0;
					}
				} else {
					// Otherwise members pay in rounds of a per-member share until the debt is met;
					// amount is negative and counts up toward zero. For 10 owed by three members
					// holding 5 each, the share is -3 and the first round leaves 2, 2, 2 with 1
					// owed; the next share truncates to 0 and becomes -1, so the first member pays
					// it, giving 1, 2, 2.
					do {
						// Wenn der teure Kommerzienrat kauft
						int _cash = (amount / _charcnt);
						if (_cash == 0)
						{
							_cash = amount;
						}
						foreach (PlayerCharacter pc in character)
						{

							// Must have money to pay that much, avoid negative numbers
							if (pc.attribs["Geld"].val > 0 && amount < 0) {
								// The share never exceeds what is still owed.
								if (_cash < amount) {
									_cash = amount;
								}
								// A member who cannot cover the share pays everything they hold
								// and drops out of the share count for later rounds.
								if (pc.attribs["Geld"].val + _cash <= 0) {
									// we had to pay all that one has
									amount += pc.attribs["Geld"].val;
									pc.attribs["Geld"].val = 0;
									_charcnt--;
								} else {
									// he had to pay, but there is still something left
									pc.attribs["Geld"].val += _cash;
									amount -= _cash;
								}
							}
						}
					} while (amount < 0);
				}
			}
		}

        public void awardXP(string reason, int amount, bool divide = false, bool needcanact = true)
        {
            int advXP = amount;
            int restXP = 0;
            // Die sind eigentlich gar nicht mehr da
            int _charcnt = character.Count;
            // With needcanact, members who cannot act are neither counted nor paid; if none can
            // act, a warning is logged and nothing is awarded.
            if (needcanact)
            {
                foreach (PlayerCharacter pc in character)
                {
                    if (!pc.canAct)
                    {
                        _charcnt--;
                    }
                }
                if (_charcnt <= 0)
                {
                    MCPIF.LogWarning("Trying to award XP to an activeParty that is completely incapacitated, charcnt = " + _charcnt.ToString() + "/" + character.Count.ToString() +"!");
                    return;
                }
            }

            // With divide, the amount is shared among counted members and the remainder goes to
            // the first paid member: 10 over three gives 4, 3, 3. Without divide, each member gets
            // the full amount.
            if (divide)
            {
                advXP = advXP / _charcnt;
                restXP = amount % _charcnt;
            }

            bool _giverest = true;
            foreach (PlayerCharacter pc in character) 
            {
                if (pc.canAct == false && needcanact) {
                    continue;
                }
                if (_giverest) {
                    pc.awardXP(reason, advXP + restXP);
                    _giverest = false;
                } else {
                    pc.awardXP(reason, advXP);
                }
		    }
        }

        public void dealDamage(string reason, Dice amount, Damagetype tp = Damagetype.physical, bool mandatory = false)
        {
        foreach (PlayerCharacter pc in character)
        {
            pc.dealDamage (reason, amount, tp, mandatory);
        }
        }

		public void dealDamage(string reason, int fixedamount, Damagetype tp = Damagetype.physical, bool mandatory = false)
        {
			foreach (PlayerCharacter pc in character)
			{
			    pc.dealDamage (reason, fixedamount, tp, mandatory);
			}
        }
		
		public void addToInventory(Item itm)
		{
			// Members are tried in list order and the first that accepts gets the item;
			// NotImplementedException means that one has no room, and other errors are logged
			// before trying the next. If nobody accepts, NotImplementedException is thrown.
			foreach (PlayerCharacter _pc in character)
			{
				try 
				{
					_pc.addToInventory(itm);
					return;
				} catch (NotImplementedException) {
					continue; // Try the next one in list, no warning needed
				} catch (Exception ex) {
					MCPIF.LogError("Error adding to inventory of character "+_pc.shortname+": "+ex.Message);
					continue;
				}
			}
			throw new NotImplementedException("No more Space in any inventory of any character in this party!");
		}
		
		public ItemSet getInventoryForSale(float valueMult)
		{
			ItemSet _toreturn = new ItemSet();
			// Entries from all members are concatenated in member order, each built with that
			// member's index in this part.
			for (int i = 0; i < character.Count; i++) {
				_toreturn.entry.AddRange(character[i].getInventoryForSale(valueMult, i).entry);
			}
			return _toreturn;
		}

		public ItemSet getInventoryForRepair(float basecost, float valueMult)
		{
			ItemSet _toreturn = new ItemSet();
			for (int i = 0; i < character.Count; i++) {
				_toreturn.entry.AddRange(character[i].getInventoryForRepair(basecost, valueMult, i).entry);
			}
			return _toreturn;
		}
		
		public ItemSet getInventorySelection(bool notequiped = true)
		{
			ItemSet _toreturn = new ItemSet();

			for (int i = 0; i < character.Count; i++) {
				_toreturn.entry.AddRange(character[i].getInventorySelection(i, notequiped).entry);
			}
			return _toreturn;
		}
		
		public int getItemCount(int itemid, bool includeWorn = false)
		{
			int _c = 0;
			foreach (PlayerCharacter pc in character) {
				_c += pc.getItemCount(itemid, includeWorn);
			}
			return _c;
		}
		
		public void removeInventoryItem(int itemid, int count, bool includeWorn = false)
		{
			int _fc;
			
			_fc = getItemCount(itemid, includeWorn);
			
			Item _tmp = new Item(itemid);
			
			// The total is checked first, so nothing is removed when the part holds too few.
			if (_fc < count) {
				throw new RPGException(CraftyLocalization.Loca("text_notenoughitems", new object[] {_tmp.name, _fc, count}));
			}
			
			// Items are taken from members in list order, each giving up to what is still needed:
			// needing 5 with members holding 3 and 4 takes 3 and then 2.
			foreach (PlayerCharacter pc in character) {
				_fc = pc.getItemCount(itemid, includeWorn);
				
				if (_fc <= 0) {
					continue;
				}
				
				if (_fc > count) {
					_fc = count;
					count = 0;
				} else {
					count = count - _fc;
				}
				
				pc.removeItemFromInventory(itemid,_fc, !includeWorn);
				if (count == 0) {
					break;
				}
			}
		}

		public PlayerCharacter getByID(int id)
		{
			foreach (PlayerCharacter _pc in character)
			{
				if (_pc.id == id)
				{
					return _pc;
				}
			}
			return null;
		}
		
		// Add a condition or effect that is valid for the entire party
		public void addDurableEffect(string intname)
		{
			foreach(PlayerCharacter _pc in character)
			{
				_pc.addDurableEffect(intname, true);
			}			
		}
		
		// Remove a condition or effect that is valid for the entire party
		public void removeDurableEffect(string intname, bool removeAll = true)
		{
			foreach(PlayerCharacter _pc in character)
			{
				_pc.removeDurableEffect(intname, removeAll);
			}			
		}

		public bool canMove
		{
			get
			{
				int _count = character.Count;
				// An empty part cannot move and logs an error.
				if (_count == 0) {
					Debug.LogError("PANIC: Partypart Character Count is zero, shouldn't happen!");
					return false;
				}
				foreach (PlayerCharacter pc in character) {
					// Any member who blocks movement stops the whole part, and at least one member
					// must not need carrying.
					if (pc.canMoveParty == false) {
						return false;
					}
					if (pc.needCarry == true) {
						_count--;
					}
				}
				// At least one character (who is not carried) must be able to move
				if (_count == 0) {
					return false;
				}
				
				return true;
			}
			
		}
		
		public string whyCantMove()
		{
			// Repeats canMove's checks in the same order and names the first that fails.
			if (canMove == false) {
				int _count = character.Count;
				foreach (PlayerCharacter pc in character) {
					if (pc.canMoveParty == false) {
						return "Member " + pc.shortname + " blocks movement";
					}
					if (pc.needCarry == true) {
						_count--;
					}
				}
				// At least one character (who is not carried) must be able to move
				if (_count == 0) {
					return "Every Partymember needs carrying, no movement possible";
				}
				return "canMove is False for no reason...";
			} else {
				return "canMove is true";
			}
		
		}
		
		// remove AU but avoid going into negative
		public bool removeAU(int amount)
		{
			// Every member loses up to amount, floored at 0; the result is false if any member had
			// no more than amount before, even an exact match: 5 minus 5 leaves 0 and returns
			// false.
			bool _ret = true;
			foreach (PlayerCharacter pc in character) {
				int _beforecalc = pc.attr("cAU");
				if (_beforecalc >= amount) {
					pc.attribs["cAU"].val -= amount;
				} else {
					pc.attribs["cAU"].val = 0;
				}
				if (_beforecalc <= amount) {
					_ret = false;
				}
			}
			return _ret;
		}

		public int lowestAU()
		{
			// Reads the first member directly, so the part must not be empty.
			int _ret = character[0].attr("cAU");
			for (int i=1; i < character.Count; i++) {
				_ret = Math.Min(_ret, character[i].attr("cAU"));
			}
			return _ret;
		}
		
		public void runEffectExpiration()
		{
			foreach(PlayerCharacter pc in character) { 
				pc.runEffectExpiration();
			}
		}

		public void modifyThirst(int mod)
		{
			foreach(PlayerCharacter pc in character) { 
				pc.modifyThirst(mod);
			}
		}

		public void removeCharacter(PlayerCharacter pc)
		{
			if (pc == null) {
				throw new RPGException("Can't remove null character");
			}
			int _pos = character.IndexOf(pc);
			if (_pos == -1) {
				throw new RPGException("Character " + pc.ToString() + " not found in PartyPart");
			}
			character.Remove(pc);
		}

		public void doSave()
		{
			// Characters are saved before the location, and doLoad loads them in the same order.
			for (int i=0; i < character.Count; i++)
			{
				character[i].doSave();
			}
			loc.doSave();
		}
		
		public void doLoad()
		{
			for (int i=0; i < character.Count; i++)
			{
				character[i].doLoad();
			}
			loc.doLoad();
		}
		
		//-------------- Konstruktor -----------------------------
		public PartyPart() 
		{
            character = new List<PlayerCharacter>();
			loc = new LocationState();
			lastTrigger = "";
			guid = System.Guid.NewGuid().ToString();
		}

		// Methods only to be accessed from Party, letting Party do the list maintenance
		// (calling these methods directly may not update all parts of the applications)
		internal void addCharacter(PlayerCharacter pc)
		{
			// Null is ignored; addCharRecalc runs after the character is in the list.
			if (pc == null) {
				return;
			}
			character.Add(pc);
			pc.addCharRecalc();
		}
		
		internal List<WhoWhat> runHungerAndThirst(float delta)
		{
			List<WhoWhat> _res = new List<WhoWhat>();
			foreach(PlayerCharacter pc in character) {
				// Each hunger or thirst message is paired with the character that produced it.
				List<string> _msg = pc.applyHungerAndThirst(delta);
				foreach(string m in _msg) {
					_res.Add(new WhoWhat(pc, m));
				}
			}
            return _res;
		}
		
		public bool PartyIsDead()
		{
			foreach(PlayerCharacter _pc in character)
			{
				if (_pc.isDead == false) {
					return false;
				}
			}
			return true;
		}
		
	}

}
