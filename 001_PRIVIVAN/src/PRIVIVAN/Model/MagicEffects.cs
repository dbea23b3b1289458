/*
 * Defines the spell effects a character can cast. Each subclass of BaseMagicEffect fixes its base
 * cost in the constructor. In applyEffect it reads the roll's restskill, the leftover points
 * logged as ZfP*, computes effectiveCost and, in most subclasses, subtracts that from the caster's
 * "cAE" attribute. Spells with a variable strength report needSettings and a setMin to setMax
 * range, and read the chosen value from setting, which must be filled before applyEffect runs.
 * Battle-bound effects fetch the current BattleState through MCPIF.cp.bs and attach DurableEffect
 * entries starting at its round. casterDamage, targetDamage and isPositive carry the outcome back
 * to the caller.
 */
using UnityEngine;
using System;


namespace PRIVIVAN.Model {
    /// <summary>
    /// Base for all spell effects. sk holds the skill value passed at construction, and Balsam uses
    /// it to size its setting range.
    /// </summary>
    public abstract class BaseMagicEffect{
        protected int sk;
        public abstract void applyEffect(Dice.SkillRoll res, Character chara);
        /// <summary>
        /// Every effect starts with zero damage both ways and isPositive false. cost stays 0 unless
        /// the subclass constructor sets it.
        /// </summary>
        public BaseMagicEffect(int skill, Character _caster){ sk = skill; casterDamage = 0; targetDamage = 0; caster = _caster; isPositive = false;}

        /// <summary>
        /// Defaults describe a spell with no setting that needs a target; subclasses override only
        /// what differs.
        /// </summary>
        public virtual bool needSettings { get {return false;} }
        public virtual bool needTarget { get {return true;} }
        public virtual int setMin { get {return 0;} }
        public virtual int setMax { get {return 0;} }
        public virtual string settingsText { get {return "";} }
        
        public virtual int casterDamage {get; protected set; }
        public virtual int targetDamage {get; protected set; }
        public virtual bool isPositive {get; protected set; }
        
        /// <summary>
        /// Returns 0 unless overridden, as Bannbaladin does.
        /// </summary>
        public virtual int additionalModifier(Character target){ return 0;}
        
        public virtual int setting {get; set;}
        public virtual int cost {get; protected set; }
        public virtual int effectiveCost {get; protected set; }
        
        public virtual Character caster {get;set;}
        
        /// <summary>
        /// Routes every spell's roll description to MCPIF.LogDiceroll.
        /// </summary>
        protected void logDice(string txt) { MCPIF.LogDiceroll(txt); }
    }
    
}

namespace PRIVIVAN.Model.MagicEffect{

    public class Aeolitus: BaseMagicEffect{
        public Aeolitus(int skill, Character _caster) : base(skill, _caster){ cost = 7; }
        
        /// <summary>
        /// Deducts the base cost 7; the roll's points only go to the log.
        /// </summary>
        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            logDice(String.Format("Casting Aeolitus with Duration/Strength ZfP* {0}", res.restskill));
            caster.attribs["cAE"].val -= effectiveCost;
        }
    
    }
    public class ArcanoPsychostabilis: BaseMagicEffect{
        public ArcanoPsychostabilis(int skill, Character _caster) : base(skill, _caster) {cost = 8; effectiveCost = 8;}
        /// <summary>
        /// Asks for settings only outside battle, when MCPIF.cp.bs is null.
        /// </summary>
        public override bool needSettings{ get{return (MCPIF.cp.bs == null);} } //no settings in battle
        
        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            isPositive = true;
            targetDamage = 0;
            logDice(String.Format("Casting Arcano Psychostabilis with Strength ZfP* {0}", res.restskill));
            // The MR bonus equal to ZfP* is attached to the target only during a battle, starting
            // this round with duration 999. Outside battle only the log line is written.
            if (MCPIF.cp.bs != null){
                BattleState bs = MCPIF.cp.bs;
                DurableEffect de = chara.addDurableEffect("psychostabilis", true);
                de.effectStart = bs.round;
                de.effectDuration = 999f;
                de.effects["MR"] = res.restskill;
            }
        }
    
    }
    public class Armatrutz: BaseMagicEffect{
        public Armatrutz(int skill, Character _caster) : base(skill, _caster) {cost = 7; }
        
        /// <summary>
        /// The getter has a side effect. When the range holds a single value (setMax is 1), it
        /// writes that value into setting and returns false, so setting is valid even though no
        /// choice is offered.
        /// </summary>
        public override bool needSettings{ get{
            if(setMin != setMax)
                return true;
            setting = setMin;
            return false;
        } 
        }
        public override int setMin { get {return 1;} }
        /// <summary>
        /// Square root of the caster's current AE, rounded up, at least 1. Example: cAE 10 gives
        /// sqrt of about 3.16, so 4; cAE 0 gives 1.
        /// </summary>
        public override int setMax { get {return Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(caster.attr("cAE"))));} }
        public override string settingsText { get{return "spelltxt_armatrutz";} }
        public override int effectiveCost{ get{ return base.effectiveCost;} protected set{base.effectiveCost = value;} }
        
        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            isPositive = true;
            targetDamage = 0;
            // Cost is setting squared, less half the points rounded up. For example, setting 3 and
            // ZfP* 5 gives 9-3=6.
            effectiveCost = setting*setting - Mathf.CeilToInt(res.restskill/2f);
            logDice(String.Format("Casting Armatrutz with Strength setting {0}, Cost is {1} - ZfP* {2} = {3}", setting, (setting*setting), res.restskill, effectiveCost));
            // The RS bonus equal to setting is attached to the target only during a battle.
            if (MCPIF.cp.bs != null){
                BattleState bs = MCPIF.cp.bs;
                DurableEffect de = chara.addDurableEffect("armatrutz", true);
                de.effectStart = bs.round;
                de.effectDuration = 999f;
                de.effects["RS"] = setting;
            }
        }
    }
    public class Axxeleratus: BaseMagicEffect{
        public Axxeleratus(int skill, Character _caster) : base(skill, _caster) {cost = 7; effectiveCost=cost;}

        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            isPositive = true;
            targetDamage = 0;
            logDice(String.Format("Casting Axxeleratus with Duration ZfP* x 3 = {0}", res.restskill*3));
             caster.attribs["cAE"].val -= effectiveCost;          
            // Must run only during a battle, because bs is used directly. The effect goes on the
            // caster for ZfP* times 3 rounds from bs.round; for example, ZfP* 4 gives 12 rounds.
            BattleState bs = MCPIF.cp.bs;
            DurableEffect de = caster.addDurableEffect("axxeleratus", true);
            de.effectStart = bs.round;
            de.effectDuration = res.restskill*3;
        }
    }

    public class Balsam : BaseMagicEffect{
        public Balsam(int skill, Character _caster) : base(skill, _caster) {cost = 5;}
        
        public override bool needSettings{ get{return true;} }
        public override int setMin { get {return 1;} }
        /// <summary>
        /// The top of the heal range is twice the skill value, but never below 5. Example: sk 2
        /// gives 5, sk 6 gives 12.
        /// </summary>
        public override int setMax { get {return Mathf.Max(5, sk*2);} }
        public override string settingsText { get{return "spelltxt_balsam";} }
        /// <summary>
        /// Recomputes from setting on every read, so the reported cost follows the current setting
        /// and is never below 5.
        /// </summary>
        public override int effectiveCost{ get{ base.effectiveCost = Mathf.Max(5, setting); return base.effectiveCost;} protected set{base.effectiveCost = value;} }
        
        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = Mathf.Max(5, setting);
            isPositive = true;
            int le = chara.attribs["cLE"].val;
            int lemax = chara.attr("LE");
            // Heals at most the missing LE. Example: cLE 12, LE 20 and setting 10 give delta 8,
            // while the cost stays 10.
            int delta = Mathf.Min(lemax-le, setting);
            logDice(String.Format("Casting Balsam on {1} with setting/cost {0}, cLE is {2}, LE is {4}, delta is {3}", setting, chara.shortname, le, delta, lemax));
            caster.attribs["cAE"].val -= effectiveCost;
            le += delta;
            chara.attribs["cLE"].val = le;
            // A negative targetDamage marks healing. The healattempt effect below records the
            // resulting LE.
            targetDamage = -delta;
            isPositive = true;

            DurableEffect de = chara.addDurableEffect("healattempt", true);
            de.effects["currentle"] = le;

        }    
    }

    public class BandundFessel : BaseMagicEffect{
        public BandundFessel(int skill, Character _caster) : base(skill, _caster) {cost = 7; effectiveCost = cost;}

        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            targetDamage = 0;
            logDice(String.Format("Casting BandundFessel with Duration/Strength ZfP* {0}", res.restskill));
             caster.attribs["cAE"].val -= effectiveCost;
            // Added to the target without a start round or duration being set here.
            chara.addDurableEffect("bandundfessel", true);
        }
    
    }
    public class Bannbaladin: BaseMagicEffect{
        public Bannbaladin(int skill, Character _caster) : base(skill, _caster) {cost = 7; effectiveCost = cost;}

         /// <summary>
         /// In battle an injured target (cLE below LE) adds 5 and an unhurt one adds 2. Outside
         /// battle nothing is added.
         /// </summary>
         public override int additionalModifier(Character target){
             if (MCPIF.cp.bs != null){
                 if (target.attr("cLE") < target.attr("LE")) return 5;
                 else return 2;
             }
             else return 0;
             
         }
        
        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
        logDice(String.Format("Casting Bannbaladin with Duration ZfP* {0}", res.restskill));
            // Pays the effectiveCost set in the constructor (7). The durable effect goes on the
            // caster, only in battle, and lasts ZfP* rounds.
            caster.attribs["cAE"].val -= effectiveCost;            
            if(MCPIF.cp.bs != null){
                BattleState bs = MCPIF.cp.bs;
                DurableEffect de = caster.addDurableEffect("bannbaladin", true);
                de.effectStart = bs.round;
                de.effectDuration = res.restskill;
            }
        }
    }
    
    public class BlickaufsWesen: BaseMagicEffect{
        public BlickaufsWesen(int skill, Character _caster) : base(skill, _caster) {cost = 7;}

        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            logDice(String.Format("Casting BlickaufsWesen with Duration/Strength ZfP* {0}", res.restskill));
            // Like the other fixed-cost spells here, only the base cost 7 is deducted, and ZfP*
            // affects nothing but the log.
            caster.attribs["cAE"].val -= effectiveCost;
        }
    }
    
    public class Blitzdichfind: BaseMagicEffect{
        public Blitzdichfind(int skill, Character _caster) : base(skill, _caster) {cost = 7;}

        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            logDice(String.Format("Casting Blitzdichfind with Duration/Strength ZfP* {0}", res.restskill));
            caster.attribs["cAE"].val -= effectiveCost;
        }
    }
    
    public class BoeserBlick: BaseMagicEffect{
        public BoeserBlick(int skill, Character _caster) : base(skill, _caster) {cost = 7;}

        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            logDice(String.Format("Casting BoeserBlick with Duration/Strength ZfP* {0}", res.restskill));
            caster.attribs["cAE"].val -= effectiveCost;
        }
    }
    
    public class Eisenrost: BaseMagicEffect{
        public Eisenrost(int skill, Character _caster) : base(skill, _caster) {cost = 7;}

        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            logDice(String.Format("Casting Eisenrost with Duration/Strength ZfP* {0}", res.restskill));
            caster.attribs["cAE"].val -= effectiveCost;
        }
    }
    
    public class Falkenauge: BaseMagicEffect{
        public Falkenauge(int skill, Character _caster) : base(skill, _caster) {cost = 7;}

        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            logDice(String.Format("Casting Falkenauge with Duration/Strength ZfP* {0}", res.restskill));
            caster.attribs["cAE"].val -= effectiveCost;
        }
    }
    
    public class Fulminictus: BaseMagicEffect{
        public Fulminictus(int skill, Character _caster) : base(skill, _caster) {setting = 0; cost = 0; effectiveCost = cost;}
        //variable cost based on dice roll

        public override bool needSettings { get {return false;} }
        
        /// <summary>
        /// Cost and damage are the same number: the roll logged as 2W6 plus ZfP*, capped at the
        /// caster's current AE. Example: roll 7 and ZfP* 4 give 11; with 9 AE left, the caster pays
        /// 9 and the target takes 9 magical damage.
        /// </summary>
        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            Dice dmgroll = new Dice(6, 0, 2);
            // cost is overwritten on every cast, so after a cast it holds that cast's value rather
            // than 0.
            cost = dmgroll.roll() + res.restskill;
            casterDamage = 0;
            int casteraspmax = caster.attr("cAE");
            if (cost > casteraspmax) cost = casteraspmax;
            
            logDice(String.Format("Roll {0}W6+{1} = {2}Damage/ASP, success", 2, res.restskill, cost));
            caster.attribs["cAE"].val -= cost;
            
            effectiveCost = cost;
            targetDamage = cost;
            
            chara.dealDamage("Fulminictus", targetDamage, Damagetype.magical, true);
        }
    }
    
    public class Gardianum: BaseMagicEffect{
        /// <summary>
        /// setting starts at 3, the lowest value the range allows, so the strength is valid even
        /// before a choice is made.
        /// </summary>
        public Gardianum(int skill, Character _caster) : base(skill, _caster) {setting = 3; cost = 3;}
        
        public override bool needSettings { get {return true;} }
        public override bool needTarget { get {return false;} }
        public override int setMin { get {return 3;} }
        /// <summary>
        /// The shield may use up to all of the caster's current AE.
        /// </summary>
        public override int setMax { get {return caster.attr("cAE");} }
        public override string settingsText { get {return "ASP für den Zauberschild?";} }

        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = setting;
                 logDice(String.Format("Establishing shield with Strength {0} + 2xZfP* {1}x2 = {2}", setting, res.restskill,(setting + res.restskill*2)));
            caster.attribs["cAE"].val -= effectiveCost;
            DurableEffect de = caster.addDurableEffect("gardianum", true);
            // Shield strength is the spent AE plus twice ZfP*. Example: setting 5 and ZfP* 3 give
            // 11.
            de.effects["magicshield"] = setting + res.restskill*2;
            
            
            effectiveCost = cost;
        }    
    }
    
    public class Geisterruf: BaseMagicEffect{
        public Geisterruf(int skill, Character _caster) : base(skill, _caster) {cost = 7;}

        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            logDice(String.Format("Casting Geisterruf with Duration/Strength ZfP* {0}", res.restskill));
            caster.attribs["cAE"].val -= effectiveCost;
        }
    }
    
    public class GrVerwirrung: BaseMagicEffect{
        public GrVerwirrung(int skill, Character _caster) : base(skill, _caster) {cost = 7;}

        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            logDice(String.Format("Casting GrVerwirrung with Duration/Strength ZfP* {0}", res.restskill));
            caster.attribs["cAE"].val -= effectiveCost;
        }
    }
    
    public class HarmloseGestalt: BaseMagicEffect{
        public HarmloseGestalt(int skill, Character _caster) : base(skill, _caster) {cost = 7;}

        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            logDice(String.Format("Casting HarmloseGestalt with Duration/Strength ZfP* {0}", res.restskill));
            caster.attribs["cAE"].val -= effectiveCost;
        }
    }
    
    public class HerrTierreich: BaseMagicEffect{
        public HerrTierreich(int skill, Character _caster) : base(skill, _caster) {cost = 7;}

        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            logDice(String.Format("Casting HerrTierreich with Duration/Strength ZfP* {0}", res.restskill));
            // Pays the fixed cost 7, like the similar spells above.
            caster.attribs["cAE"].val -= effectiveCost;
        }
    }
    
    public class Hexenknoten: BaseMagicEffect{
        public Hexenknoten(int skill, Character _caster) : base(skill, _caster) {cost = 7;}

        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
            effectiveCost = cost;
            logDice(String.Format("Casting Hexenknoten with Duration/Strength ZfP* {0}", res.restskill));
            caster.attribs["cAE"].val -= effectiveCost;
        }
    }
    public class Horriphobus: BaseMagicEffect{
        public Horriphobus(int skill, Character _caster) : base(skill, _caster) {cost = 7; effectiveCost = cost;}
        
        public override void applyEffect(Dice.SkillRoll res, Character chara){ 
            casterDamage = 0;
        logDice(String.Format("Casting Horriphobus with Duration/Strength ZfP* {0}", res.restskill));
             caster.attribs["cAE"].val -= effectiveCost;          
            BattleState bs = MCPIF.cp.bs;
            // Applied to the caster. mods store the strength (ZfP*) and, as origin, the caster's
            // uniqueid from bc. It lasts ZfP* rounds from the current round and, like Axxeleratus,
            // needs a running battle because bs is used directly.
            DurableEffect de = caster.addDurableEffect("horriphobus", false);
            de.mods["horriphobus"] = res.restskill;
            de.mods["horriphobus_origin"] = caster.bc.uniqueid;
            de.effectStart = bs.round;
            de.effectDuration = res.restskill;
        }
    
    }
}
