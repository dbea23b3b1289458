/*
 * Builds non-player combatants from monster data read out of an XML file. NPCDefinition.load
 * parses each monster node once into the static repo keyed by id, and must run before monsterid is
 * assigned, because the setter looks the id up in repo. After the definition is chosen,
 * initMonster copies its fixed values and fresh dice rolls into the character's attribs. In
 * combat, weapon checks roll and log against those attribs, spell checks return an empty result,
 * and battleCharResource picks the resource name from the definition.
 */
using static PRIVIVAN.Dice;
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace PRIVIVAN.Model
{
    public class NonPlayerCharacter : Character
    {
        
        /// <summary>
        /// Null until monsterid is assigned a known id; the monsterid getter, escapeat and
        /// initMonster all dereference it.
        /// </summary>
        protected NPCDefinition monster;
        public cAttackType currentWeapon;

        /// <summary>
        /// An id missing from repo is ignored and keeps the previous definition; a null repo makes
        /// TryGetValue throw.
        /// </summary>
        public int monsterid {
            get {
                return monster.monsterid;
            }
            set
            {
                NPCDefinition md;
                if (NPCDefinition.repo.TryGetValue(value, out md))
                {
                    monster = md;
                }
            }
        }
        /// <summary>
        /// Localization key comes from the id, e.g. monsterid 12 gives "monster_12_sin";
        /// assignments are discarded.
        /// </summary>
        public override string shortname
        {
            get
            {
                return CraftyLocalization.instance.Get(string.Format("monster_{0}_sin", monsterid));
            }
            set
            {

            }
        }
        public int escapeat
        {
            get
            {
                return monster.escapeat;
            }
        }
        public NPCDefinition def
        {
            get
            {
                return monster;
            }
        }

        /// <summary>
        /// Only keys already present in attribs are written, others just warn. Fixed values go
        /// first and rolled ones second, so a key in both ends with the rolled value; each call
        /// rolls again.
        /// </summary>
        public void initMonster()
        {
            foreach (var fixedAttr in monster.fixedAttribs.Keys)
            {
                if (attribs.ContainsKey(fixedAttr))
                {
                    attribs[fixedAttr].val = monster.fixedAttribs[fixedAttr];
                }
                else
                {
                    Debug.LogWarning("fixed Key " + fixedAttr + " not found in Attribs");
                }
            }
            foreach (var rolledAttr in monster.rolledAttribs.Keys)
            {
                if (attribs.ContainsKey(rolledAttr))
                {
                    attribs[rolledAttr].val = monster.rolledAttribs[rolledAttr].roll();
                }
                else
                {
                    Debug.LogWarning("rolled Key " + rolledAttr + " not found in Attribs");
                }
            }
        }
        public NonPlayerCharacter() : base(false) { }


        /// <summary>
        /// No dice are rolled; a default SkillRoll is returned.
        /// </summary>
        public override SkillRoll checkSpell(string which, int mod = 0)
        {
            return new SkillRoll();
        }

        /// <summary>
        /// The modifier is shown with its sign in the log, e.g. mod 2 gives "+2", mod -3 gives "-3"
        /// and 0 shows nothing.
        /// </summary>
        public override RollResult checkWeapon(string which, int mod = 0)
        {
            int sk = attr(which);
            Dice.SingleRoll d = Dice.rollBattle(sk, mod);
            string m = "";
            if (mod > 0) m = "+" + mod.ToString();
            else if (mod < 0) m = mod.ToString();
            string s = string.Format("NPC {0} check Weapon {1}{2} ({3}): ", shortname, which, m, sk);
            s += string.Format("{0} (Confirm: {1}) = {2}", d.roll, d.confirm, d.res.ToString());
            MCPIF.LogDiceroll(s);

            return d.res;

        }
        /// <summary>
        /// Always false for NPCs.
        /// </summary>
        public override bool canDoMagic
        {
            get
            {
                return false; // not yet
            }
        }

        /// <summary>
        /// For "orc" the int overload of Random.Range excludes the upper bound, so it yields 0 or 1
        /// and each read may return either name.
        /// </summary>
        public override string battleCharResource
        {
            get
            {
                if (monster.monsterchar == "orc")
                {
                    string[] orcres = { "orc_avg_accessory", "skeleton_accessory" };
                    int p = UnityEngine.Random.Range(0, orcres.Length);
                    return orcres[p];
                }
                return monster.monsterchar;
            }
        }

    }

    /// <summary>
    /// Data for one monster, parsed from a single monster XML node.
    /// </summary>
    public class NPCDefinition
    {
        /// <summary>
        /// Null until load runs; keyed by monsterid.
        /// </summary>
        public static Dictionary<int, NPCDefinition> repo;
        public static string datafile = "monster.xml";
        //base
        public int baseap;
        public bool immuneMundane;
        public int mclass;
        public int size;
        public int type;
        public string monsterchar;
        public int monsterid;
        //battle
        public int escapeat;
        public int numatk;
        public int numshot;
        public int numthrow;
        public Dice datk1;
        public Dice datk2;
        public Dice dshot;
        public Dice dthrow;

        /// <summary>
        /// Rolled anew on each initMonster, unlike fixedAttribs which are copied as is.
        /// </summary>
        public Dictionary<string, Dice> rolledAttribs;
        public Dictionary<string, int> fixedAttribs;

        public NPCDefinition() { }
        /// <summary>
        /// The base and battle children are dereferenced directly; battlebase is optional, and
        /// without it RS, AT, PA and BP are not added, so initMonster leaves those attribs
        /// unchanged.
        /// </summary>
        public NPCDefinition(XmlNode rd)
        {
            rolledAttribs = new Dictionary<string, Dice>();
            fixedAttribs = new Dictionary<string, int>();
            monsterid = XmlTools.tryGetAttributeInt(rd.Attributes["id"], 0);
            monsterchar = XmlTools.tryGetAttribute(rd.Attributes["char"], "orc");
            var basenode = rd.SelectSingleNode("base");
            // Level is stored as a fixed attribute so initMonster applies it like the others.
            fixedAttribs["Level"]       = XmlTools.tryGetAttributeInt(basenode.Attributes["level"], 1);
            baseap                      = XmlTools.tryGetAttributeInt(basenode.Attributes["baseap"], 3);
            // Only the exact value 1 counts as immune.
            immuneMundane               = XmlTools.tryGetAttributeInt(basenode.Attributes["immunetomundane"], 0) == 1;
            mclass                      = XmlTools.tryGetAttributeInt(basenode.Attributes["magicclassid"], -1);
            size                        = XmlTools.tryGetAttributeInt(basenode.Attributes["size"], 1);
            type                        = XmlTools.tryGetAttributeInt(basenode.Attributes["type"], 0);
            var battlebasenode = rd.SelectSingleNode("battlebase");
            if (battlebasenode != null)
            {  
                fixedAttribs["RS"]      = XmlTools.tryGetAttributeInt(battlebasenode.Attributes["RS"], 0);
                fixedAttribs["AT"]      = XmlTools.tryGetAttributeInt(battlebasenode.Attributes["AT"], 0);
                fixedAttribs["PA"]      = XmlTools.tryGetAttributeInt(battlebasenode.Attributes["PA"], 0);
                fixedAttribs["BP"]      = XmlTools.tryGetAttributeInt(battlebasenode.Attributes["BP"], 0);
            }
            else
            {
                Debug.LogWarning("failed selecting battlebase for monster " + monsterid);
            }

            // Each child element becomes a rolled attribute named by its tag; a FormatException
            // skips that element, and a repeated tag overwrites the earlier dice.
            var attribnodes = rd.SelectNodes("attributes/*");
            foreach (XmlNode xe in attribnodes)
            {
                try
                {
                    rolledAttribs[xe.Name] = new Dice(xe);
                }
                catch (FormatException)
                {
                    Debug.LogWarning("Failed reading rolled Attribute " + xe.Name + " of Monster " + monsterid);
                }
            }
            {
                // Damage dice for melee, shots and throws come from the child nodes of battle.
                var batnode = rd.SelectSingleNode("battle");
                escapeat = XmlTools.tryGetAttributeInt(batnode.Attributes["escape"], 0);
                numatk = XmlTools.tryGetAttributeInt(batnode.Attributes["numatk"], 1);
                numshot = XmlTools.tryGetAttributeInt(batnode.Attributes["numshot"], 0);
                numthrow = XmlTools.tryGetAttributeInt(batnode.Attributes["numthrow"], 0);
                datk1 = new Dice(batnode.SelectSingleNode("dmgatk1"));
                datk2 = new Dice(batnode.SelectSingleNode("dmgatk2"));
                dshot = new Dice(batnode.SelectSingleNode("dmgshot"));
                dthrow = new Dice(batnode.SelectSingleNode("dmgthrow"));
            }
        }

        /// <summary>
        /// Returns at once if repo already exists, so the file is read once. repo is assigned
        /// before parsing, so a failure partway leaves it partly filled and later calls return
        /// early; a duplicate id makes Dictionary.Add throw.
        /// </summary>
        public static void load()
        {
            if (repo != null) return;

            repo = new Dictionary<int, NPCDefinition>();
            string fh = GlobalSettings.DataFilePath(datafile);
            using (FileStream fs = new FileStream(fh, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlDocument xml = new XmlDocument();
                // Turns off resolution of external resources referenced by the XML.
                xml.XmlResolver = null;
                xml.Load(fs);
                XmlNode root = xml.DocumentElement;
                var monsters = root.SelectNodes("monster");
                foreach (XmlNode rd in monsters)
                {
                    NPCDefinition nd = new NPCDefinition(rd);
                    repo.Add(nd.monsterid, nd);
                }
                fs.Close();
                Debug.Log("Read " + repo.Count + " Monsters");
            }

        }

    }
}
