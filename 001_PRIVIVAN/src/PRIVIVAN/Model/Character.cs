/*
 * Abstract base for characters: a dictionary of named attributes plus a list of effects whose
 * modifiers stack on top of them. attr combines both, and damage, death and status handling build
 * on it, adding durable effects such as unconscious or dead as life points fall. Durable effects
 * live inside the general effect list. doSave copies them into a serializable list and doLoad puts
 * them back, so doSave must run before saving and doLoad after loading. Subclasses supply the roll
 * checks, the short name and the battle resource.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PRIVIVAN.Model;
using UnityEngine;

namespace PRIVIVAN.Model{
public abstract class Character : ISaveLoad
{
    public SerializableStringDictionary<Attribute> attribs;

    [XmlIgnore]
    public List<Effect> effect;

    [XmlArray("durableEffect")]
    public List<DurableEffect> durableEffectStore;

    [XmlIgnore]
    public BattleCharacter bc;

    public abstract string shortname{ get; set; }

    public abstract Dice.SkillRoll checkSpell ( string which, int mod );

    public abstract Dice.RollResult checkWeapon ( string which, int mod );

    public abstract bool canDoMagic { get; }

    public abstract string battleCharResource { get; }

	public virtual void doSave(){
        // Captures a snapshot list, so effects added after this call are not saved until it runs
        // again.
        durableEffectStore = durableEffect;
	}

    public virtual void doLoad()
    {
        durableEffect = durableEffectStore;
    }

    /// <summary>
    /// Durable view of the effect list. The getter builds a fresh list each time, so adding to that
    /// list does not change the character. The setter removes every durable effect, then appends
    /// the given ones, and leaves non-durable effects in place.
    /// </summary>
    [XmlIgnore]
    public List<DurableEffect> durableEffect
    {
        get
        {
            var res = new List<DurableEffect>();
            foreach ( Effect eff in effect )
            {
                if ( eff is DurableEffect )
                    res.Add( eff as DurableEffect );
            }
            return res;
        }

        set
        {
            // this will overwrite
            int index = 0;
            while ( index < effect.Count )
            {
                if ( effect[ index ] is DurableEffect )
                {
                    effect.RemoveAt( index );
                    // Skip the increment, because the removal shifted the next element into this
                    // index.
                    continue;
                }
                index++;
            }
            foreach ( DurableEffect de in value )
            {
                effect.Add( de );
            }
        }
    }

    /// <summary>
    /// The character is dead once current life points, including effect modifiers, reach zero or
    /// below.
    /// </summary>
    public virtual bool isDead
    {
        get
        {
            return this.attr("cLE") <= 0;
        }
    }
    
    public int level
    {
        get
        {
            if (attribs.ContainsKey("Level"))
            {
                return attribs["Level"].val;
            }
            // Characters without a Level attribute count as level 1.
            return 1;
        }
    }

    /// <summary>
    /// Fills in the base attributes. The plain "LE" and "AE" are maxima and the "c" variants are
    /// current values. Add throws if a key already exists, so this only works on a fresh
    /// dictionary.
    /// </summary>
    protected void initbase()
    {
        attribs.Add("Level",new Attribute(1));
        attribs["LE"] = new Attribute(20);
        attribs["cLE"] = new Attribute(20);
        attribs["AE"] = new Attribute(0);
        attribs["cAE"] = new Attribute(0);
        attribs["MR"] = new Attribute();
        attribs["RS"] = new Attribute();
        attribs["BP"] = new Attribute(8);
        attribs["BE"] = new Attribute(0);
        attribs["AT"] = new Attribute(10);
        attribs["PA"] = new Attribute(10);
        attribs.Add("MU",new Attribute(8));
        attribs.Add("KL",new Attribute(8));
        attribs.Add("CH",new Attribute(8));
        attribs.Add("FF",new Attribute(8));
        attribs.Add("GE",new Attribute(8));
        attribs.Add("IN",new Attribute(8));
        attribs.Add("KK",new Attribute(8));
    }

    /// <summary>
    /// Returns the base value plus the sum of all effect modifiers for the key, and throws for
    /// unknown keys instead of returning zero. For example, a base of 10 with modifiers +2 and -1
    /// gives 11.
    /// </summary>
    public int attr(string key)
    {
        Attribute aval;
        if (!attribs.TryGetValue(key, out aval))
        {
            throw new NotSupportedException("Unknown Character Attribute "+key);
        }
        return aval.val+getEffect(key);
    }

    /// <summary>
    /// With isunique, returns an existing durable effect of the same name instead of adding a
    /// second one. Otherwise it always appends a new effect.
    /// </summary>
    public virtual DurableEffect addDurableEffect( string intname,
                                                    bool isunique )
    {
        if (isunique)
        {
            foreach ( DurableEffect eff in durableEffect )
            {
                if ( eff.intname == intname )
                {
                    return eff;
                }
            }
        }
        DurableEffect newEffect = new DurableEffect( intname );
        effect.Add( newEffect );
        return newEffect;
    }

    /// <summary>
    /// Removes every durable effect with that name, or only the first one found when removeall is
    /// false.
    /// </summary>
    public virtual void removeDurableEffect ( string intname, bool removeall = true )
    {
        int index = 0;
        while ( index < effect.Count )
        {
            if ( effect[ index ] is DurableEffect )
            {
                DurableEffect de = effect[ index ] as DurableEffect;
                if ( de.intname == intname )
                {
                    effect.RemoveAt( index );
                    if ( removeall == false )
                        break;
                    continue;
                }
            }
            index++;
        }
    }

	/// <summary>
	/// skipinit leaves the attribute dictionary empty, for callers that fill it themselves.
	/// </summary>
	public Character(bool skipinit = false){
        effect = new List<Effect>();
        attribs = new SerializableStringDictionary<Attribute>();
        bc = null;
        if ( ! skipinit )
        {
            initbase();
        }
	}

	/// <summary>
	/// Weighted mean of MU counted twice, IN and GE, rounded, minus BE. With all three at 8 and BE
	/// at 0, (16+8+8)/5 = 6.4, which rounds to 6.
	/// </summary>
	public virtual int initiativeBase {
		get{
            return Mathf.RoundToInt(
                                (attr("MU") * 2 + attr("IN") + attr("GE")) / 5.0f)
                    - attr("BE");
        }
    }

    /// <summary>
    /// Rolls the dice once and passes the result to the integer overload.
    /// </summary>
    public int dealDamage( string reason,
                            Dice amount, 
                            Damagetype tp = Damagetype.physical, 
                            bool mandatory = false )
    {
        int finalamount = amount.roll( );
        return dealDamage( reason, finalamount, tp, mandatory );
    }

    public virtual int getEffect(string key)
    {
        int res = 0;
        int val = 0;
        for ( int i = effect.Count - 1; i >= 0; i-- )
        {
            if ( effect[ i ].effects.TryGetValue( key, out val ) )
                res += val;
        }
        return res;
    }

    /// <summary>
    /// Applies delta to the stacked modifiers of one key, walking the effects in list order. A
    /// delta with the same sign as the first matching modifier is simply added to it. An opposite
    /// delta consumes modifiers until it is used up: with modifiers 2 and 4 and a delta of -5, the
    /// 2 is removed leaving -3, then the 4 becomes 1. Modifiers that reach zero are deleted, and
    /// effects left with no modifiers are dropped from the list.
    /// </summary>
    public virtual void modifyEffect(string key, int delta)
    {
        var remList = new List<Effect>( );
        for ( int i = 0; i < effect.Count; i++ )
        {
            if ( effect[ i ].effects.ContainsKey( key ) )
            {
                int eff = effect[ i ].effects[ key ];
                if ( delta * eff > 0 )
                {
                    effect[ i ].effects[ key ] += delta;
                    break;
                }
                if (Mathf.Abs(delta) <= Mathf.Abs(eff) )
                {
                    effect[ i ].effects[ key ] += delta;
                    if (effect[ i ].effects[ key ] != 0)
                    {
                        break;
                    }
                    else
                    {
                        effect[ i ].effects.Remove( key );
                        if ( effect[ i ].effects.Count == 0 )
                        {
                            remList.Add( effect[ i ] );
                        }
                        break;
                    }
                }
                if (Mathf.Abs(delta) > Mathf.Abs(eff) )
                {
                    delta += eff;
                    effect[ i ].effects.Remove( key );
                    if ( effect[ i ].effects.Count == 0 )
                    {
                        remList.Add( effect[ i ] );
                    }
                }
            }
        }
        // Emptied effects are removed after the loop so that indices stay valid while it runs.
        foreach (Effect rem in remList)
        {
            effect.Remove( rem );
        }
    }

    /// <summary>
    /// Reduces current life points by damage of the given type, then sets the dying, unconscious or
    /// dead state from what remains. RS cuts physical damage, any magicshield modifier absorbs
    /// magical damage, and other types apply in full. The return value is the amount before armour,
    /// or 0 when a shield took all of it.
    /// </summary>
    public virtual int dealDamage( string reason,
                                int finalamount,
                                Damagetype tp = Damagetype.physical,
                                bool mandatory = false )
    {
        // Zero or negative amounts change nothing, but the state checks below still run.
        if ( finalamount > 0 )
        {
            if ( tp == Damagetype.physical )
            {
                int rs = this.attr("RS");
                int actual = Mathf.Max( 0, finalamount - rs );
                attribs[ "cLE" ].val -= actual;
                MCPIF.Log( string.Format("Player {0} receives {1} - {2}RS = {3} physical Damage because of {4}",
                    this.shortname, finalamount, rs, actual, reason) );
            }
            else if ( tp == Damagetype.magical )
            {
                int ms = getEffect("magicshield");
                if ( ms == 0 )
                {
                    attribs[ "cLE" ].val -= finalamount;
                }
                else if ( ms < finalamount )
                {
                    // The shield is used up entirely. For example, a shield of 3 against 7 damage
                    // lets 4 reach life points.
                    modifyEffect( "magicshield", -ms );
                    int actual = Mathf.Max( 0, finalamount - ms );
                    attribs[ "cLE" ].val -= actual;
                    MCPIF.Log( string.Format("Player {0} receives {1} - {2}Magic Shield = {3} magical Damage because of {4}",
                        this.shortname, finalamount, ms, actual, reason) );
                }
                else
                {
                    // A shield at least as strong as the damage absorbs all of it and keeps the
                    // rest of its strength.
                    modifyEffect( "magicshield", -finalamount );
                    ms -= finalamount;
                    MCPIF.Log( string.Format("Player {0} negates {1} Damage with his Magic Shield (Strength {2} remaining) because of {3}",
                        this.shortname, finalamount, ms, reason) );
                    finalamount = 0;
                }
            }
            else
            {
                attribs[ "cLE" ].val -= finalamount;
                MCPIF.Log( string.Format("{0} receives {1} {2} Damage because of {3}, remaining {4}LE",
                    this.shortname, finalamount, tp.ToString(), reason, this.attr("cLE")) );
            }
        }

        bool dazed = false;

        // KK sets the margin below zero. With KK at 8, a cLE of -9 kills, -1 to -8 means dying,
        // and 0 to 4 means unconscious.
        int cle = this.attr("cLE");
        if (cle < -this.attr("KK"))
        {
            die();
            dazed = true;
        }
        else if (cle < 0 )
        {
            this.addDurableEffect("dying",true);
            dazed = true;
        }
        else if (cle < 5)
        {
            this.addDurableEffect("unconscious",true);
            dazed = true;
        }

        if (bc != null)
        {
            // Grounded is only ever set here, never cleared.
            bc.grounded = bc.grounded ? true : dazed;
        }

        return finalamount;
    }

    public virtual void die()
    {
        // Clears every durable effect before adding dead, so dying, unconscious and all others are
        // gone.
        durableEffect = new List<DurableEffect>();
        addDurableEffect("dead",true);
    }
    
    /// <summary>
    /// Removes durable effects whose duration has run out, unless dontRemove vetoes it. A duration
    /// of -1 never expires. Battle effects count in battle rounds and are dropped outright when no
    /// battle is running. Other effects count against the current game time: an effect that starts
    /// at 10 with duration 5 expires once the clock passes 15.
    /// </summary>
    public virtual void runEffectExpiration()
    {
        var killlist = new List<DurableEffect>();
        foreach ( DurableEffect eff in durableEffect )
        {
            if ( eff.effectDuration != -1 )
            {
                if ( eff.isBattleEffect )
                {
                    if ( MCPIF.cp.bs == null )
                    {
                        // this combat character isn't part of a battle, so this is invalid.
                        killlist.Add(eff);
                    }
                    else if ( eff.effectStart + eff.effectDuration  < MCPIF.cp.bs.round)
                    {
                        if ( eff.dontRemove( ) == false )
                        {
                            killlist.Add(eff);
                        }
                    }
                }
                else
                {
                    if ( eff.effectStart + eff.effectDuration < MCPIF.cp.currentTime )
                    {
                        if ( eff.dontRemove( ) == false )
                        {
                            killlist.Add( eff );
                        }
                    }
                }
            }
        }
        // durableEffect returned a copy, so the effects are removed from the real list here.
        foreach ( DurableEffect eff in killlist )
        {
            effect.Remove( eff );
        }
    }

    /// <summary>
    /// Handles the item effect types this class knows and returns false for any other type, so
    /// overrides can handle those.
    /// </summary>
    protected virtual bool applyItemEffect( ItemEffect itme )
    {
        switch ( itme.type )
        {
        case "modifyattr":
            {
                if ( attribs.ContainsKey(itme.which) )
                {
                    attribs[itme.which].val += itme.mod;
                    // Keys starting with "c" are current values and are capped at their maximum.
                    // For example, raising cLE is limited to attr("LE"), including modifiers.
                    if (itme.which.Substring(0,1) == "c")
                    {
                        if (attribs.ContainsKey(itme.which.Substring(1,itme.which.Length - 1)))
                        {
                            attribs[itme.which].val = Mathf.Min(attribs[itme.which].val,attr(itme.which.Substring(1,itme.which.Length - 1)));
                        }
                        else
                        {
                            Debug.LogWarning("Failed to Max Item effect "+itme.type+" ("+itme.which+") of item "+itme.ofitem.name+", Attribute "+itme.which.Substring(1,itme.which.Length - 1)+" not found"); 
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("Failed to apply Item effect "+itme.type+" of item "+itme.ofitem.name+", Attribute "+itme.which+" not found");
                }
            }
            return true;
            
        case "addeffect":
            {
                if ( DurableEffect.repo.ContainsKey( itme.which ) )
                {
                    // A mod of 1 requests a unique effect.
                    addDurableEffect( itme.which, itme.mod == 1 );
                }
                else
                {
                    Debug.LogWarning("Failed to apply Item effect "+itme.type+" of item "+itme.ofitem.name+", DurableEffect "+itme.which+" not found");
                }
            }
            return true;

        }
        return false;
    }
}
}
