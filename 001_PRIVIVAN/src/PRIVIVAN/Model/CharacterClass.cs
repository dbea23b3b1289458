/*
 * Builds a shared table of character classes from an XML data file and applies a chosen class to a
 * player character. load() fills the static repo with one entry per "class" element, using the
 * XmlNode constructor. That constructor reads identity, school choices, magic data, starting
 * skills, spells and equipment, prerequisites, name sets, size and images. Other instances pick
 * their class by name through the cclass setter, which copies scalar fields from the matching repo
 * entry, so load() must have run for that lookup to take place. initSkillsAndSpells and
 * initInventory then write the class's starting values onto a PlayerCharacter.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;


namespace PRIVIVAN.Model{
    //refactored version of class definition.
    //classes are read from file via the xml node set by the save-load system
  
  [Serializable()]  
  public class CharacterClass: ICloneable {
      //globally accessible
      public static Dictionary<string, CharacterClass> repo;
      
    /// <summary>
    /// Replaces repo with a new dictionary on each call, so earlier entries are dropped. Class ids
    /// must be unique in the file, because Dictionary.Add throws ArgumentException on a repeated
    /// key and that ends the load.
    /// </summary>
    public static void load(){
      repo = new Dictionary<string, CharacterClass>(11);
      XmlDocument classdef = new XmlDocument();
      classdef.Load(GlobalSettings.DataFilePath(CharacterClass.datafile));
      
      XmlNode root = classdef.DocumentElement;
      // Only direct "class" children of the document element match this relative XPath.
      XmlNodeList classes = root.SelectNodes("class");
      
      foreach (XmlNode x in classes){
        CharacterClass temp = new CharacterClass(x);
        repo.Add(temp.id,temp);
      }
    }
      
      
      //advanced version of repository- can have schools etc
      protected string langid_m;
      protected string langid_f;
      
      protected string battlechar_m;
      protected string battlechar_f;


      [XmlIgnore] public string id {get; private set;}
      [XmlIgnore] public string  oldname {get; private set;}
      
      [XmlIgnore] public bool candomagic {get; private set;}
      [XmlIgnore] public bool hasschool {get; private set;}
      [XmlIgnore] public bool hasanalues {get; private set;}
      
      [XmlIgnore] public string magicritual {get; private set;}
      [XmlIgnore] public string shortkey {get; private set;}

      [XmlIgnore] public string schooltext {get; private set;}

      [XmlIgnore] public List<string> nameset;
      
      [XmlIgnore] public Dictionary<string, int> startskill;
      [XmlIgnore] public Dictionary<string, int> startspell;
      [XmlIgnore] public Dictionary<string, int> startspellschool;
      

      [XmlIgnore] public int minSize {get; private set;}
      [XmlIgnore] public int maxSize {get; private set;}
      [XmlIgnore] public int weightDelta {get; private set;}
      [XmlIgnore] public int mrmod {get; private set;}
      [XmlIgnore] public Dictionary<string, PreReq> prerequisites;

      [XmlIgnore] public Dictionary<Gender, List<string>> charimgs;
      
      [XmlIgnore] public Dictionary<int, string> schools;
      [XmlIgnore] public Dictionary<string, Item> startequip;
      

      [XmlIgnore] public int skillUps { get; private set;}
      [XmlIgnore] public int spellUps { get; private set;}
      [XmlIgnore] public int posUps { get; private set;}
      [XmlIgnore] public int negUps { get; private set;}

      [XmlIgnore] public Dice leveluple { get; private set;}      
      [XmlIgnore] public Dice levelupae { get; private set;}
      [XmlIgnore] public Dice startle;      
      [XmlIgnore] public Dice startae;
     
      /// <summary>
      /// Reading returns id. Assigning runs setClass, which copies the named class's scalar fields
      /// from repo rather than only storing the name.
      /// </summary>
      public string cclass {
          get{ return id; }
          set{ setClass(value);}
      }
      
      protected int _school;
      /// <summary>
      /// Reads as 0 and ignores writes while hasschool is false, so hasschool must be set before
      /// school is assigned.
      /// </summary>
      public int school {
        get{
           if (hasschool) return _school;
           return 0;
         } 
        set{ 
            if(hasschool) _school = value;
        }
       }
       
       
       
       
       
      private static string datafile = "classdefinition.xml";
      
      /// <summary>
      /// Copy constructor used by Clone. It goes through docopy, so only the fields docopy assigns
      /// carry over.
      /// </summary>
      public CharacterClass(CharacterClass o) { docopy(o); }
      
      protected void docopy(CharacterClass o, bool withschool = true){
           id = o.id;
           langid_m = o.langid_m;
           langid_f = o.langid_f;
           
           battlechar_m = o.battlechar_m;
           battlechar_f = o.battlechar_f;
           
           oldname = o.oldname;
           candomagic = o.candomagic;
           hasschool = o.hasschool;
           
           // Must come after the hasschool assignment above. The school setter drops the value
           // while hasschool is false, so moving this line up could leave the copy at school 0.
           school = o.school;
           
           hasanalues = o.hasanalues;
           magicritual = o.magicritual;
           shortkey = o.shortkey;
           
           mrmod = o.mrmod;
           skillUps = o.skillUps;
           spellUps = o.spellUps;
           posUps = o.posUps;
           negUps = o.negUps;
           
           leveluple = o.leveluple;
           levelupae = o.levelupae;
      }
      
      /// <summary>
      /// Reads one "class" element. Missing children take the fallback values passed to XmlTools,
      /// for example skillups 20, size 165 to 200 and weight -100.
      /// </summary>
      public CharacterClass(XmlNode x){
          id = XmlTools.tryGetChild(x, "id", "", true);
          
          XmlNode langnode = x.SelectSingleNode("langid");
          langid_m = XmlTools.tryGetChild(langnode, "m", "", true);
          langid_f = XmlTools.tryGetChild(langnode, "f", "", true);
          
          oldname =     XmlTools.tryGetChild(x, "oldname", "", true);
          // Keeps only the first character, with "X" as the fallback. The value needs at least one
          // character, since Substring(0,1) throws on an empty string.
          shortkey =    XmlTools.tryGetChild(x, "shortkey", "X", true).Substring(0,1);
          // Only the exact text "true" enables schools; "True" or "1" compare as false.
          hasschool =   XmlTools.tryGetChild(x, "hasschool", "false", true)=="true";
          if (hasschool){
              XmlNode schoolnode = x.SelectSingleNode("schools");
              if (schoolnode != null){
                  schooltext = XmlTools.tryGetChild(schoolnode, "choicetext", "", true);
                  schools = new Dictionary<int, string>();
                  
                  XmlNodeList scln = schoolnode.SelectNodes("school");
                  foreach (XmlNode scol in scln){
                      // School ids come from the id attribute, with 0 when it cannot be read. The
                      // first entry per id is kept and later duplicates are dropped.
                      int scid = XmlTools.tryGetAttributeInt(scol.Attributes["id"], 0, true);
                      if(!schools.ContainsKey(scid)) schools.Add(scid, scol.InnerText);
                  }
              
              }
          }
          XmlNode magicnode = x.SelectSingleNode("magic");
          // A class can cast spells exactly when it has a "magic" element. Otherwise startspell,
          // startae and levelupae stay null and spellUps stays 0. startspellschool is also null
          // when hasschool is false.
          candomagic =  (magicnode != null);
          if (candomagic){
             // Set only for the class with id "magician", and only when it has a magic element.
             hasanalues =  id == "magician";
             magicritual = XmlTools.tryGetChild(magicnode, "ritual", "", true);
          }
          
            //Load starting skill sets and equipment
          startskill = new Dictionary<string, int>(51);
          
          XmlNodeList nodes = x.SelectNodes("startskill/skill");
          foreach (XmlNode skill in nodes){
            string skillname = XmlTools.tryGetAttribute(skill.Attributes["id"], "");
            // -99 marks an unreadable value. Entries with it or with an empty id are skipped, and
            // the first value per skill name is kept.
            int skillval = XmlTools.tryGetInnertextInt(skill, -99, true);
            
            if (skillname != "" && skillval != -99 && !startskill.ContainsKey(skillname)) startskill.Add(skillname, skillval);
          }

          skillUps =    XmlTools.tryGetChildInt(x, "skillups", 20, true);
          posUps   =    XmlTools.tryGetChildInt(x, "posups", 1, true);
          negUps   =    XmlTools.tryGetChildInt(x, "negups", 1, true);
          spellUps = 0;

          leveluple = new Dice(XmlTools.tryGetChild(x, "leveluple", "1W6", true));
          levelupae = null;
          
          
          startequip = new Dictionary<string, Item>();
          
          XmlNodeList equip = x.SelectNodes("startequip/item");
          // Numbers the slots for items that have no key. Any key containing "inventory", given or
          // generated, advances the counter. Example: items with no key, key "hand", then no key
          // give inventory01, hand, inventory02.
          int inv = 1;
          foreach (XmlNode e in equip){
            string invkey = XmlTools.tryGetAttribute(e.Attributes["key"], String.Format("inventory{0:D2}",inv));
            if(invkey.Contains("inventory")) inv += 1;
            
            XmlNode item = e.SelectSingleNode("Item");
            int itemid = XmlTools.tryGetChildInt(item, "itemid", -1, true);
            // Entries without an itemid are skipped after the counter has already moved, so the
            // next unkeyed item does not reuse their slot number.
            if (itemid != -1){
                Item itobj = new Item(itemid);
                itobj.count = XmlTools.tryGetChildInt(item, "count", 1, true);
                
                if (!startequip.ContainsKey(invkey)) startequip.Add(invkey, itobj);
            }
          }

          if (candomagic){
              startspell = new Dictionary<string, int>(35);
              if (hasschool) startspellschool = new Dictionary<string, int>(35);
              
              nodes = magicnode.SelectNodes("startspell/spell");
              foreach (XmlNode skill in nodes){
                string skillname = XmlTools.tryGetAttribute(skill.Attributes["id"], "");
                int skillval = XmlTools.tryGetInnertextInt(skill, -99, true);
                
                if (skillname != "" && skillval != -99 && !startspell.ContainsKey(skillname)) startspell.Add(skillname, skillval);
                
                if(hasschool){
                  // With schools, the withschool attribute gives a second start value, used when
                  // the spell belongs to the character's chosen school. Spells without that
                  // attribute get no entry in startspellschool.
                  skillval = XmlTools.tryGetAttributeInt(skill.Attributes["withschool"], -99, true);
                  
                  if (skillname != "" && skillval != -99 && !startspellschool.ContainsKey(skillname)) startspellschool.Add(skillname, skillval);
                }
             }
            
            // startae comes from the "ae" element under magic, while startle below comes from the
            // class's own "le" element.
            startae = new Dice(magicnode.SelectSingleNode("ae")); 
            spellUps = XmlTools.tryGetChildInt(magicnode, "spellups", 20, true);
            levelupae = new Dice(XmlTools.tryGetChild(magicnode, "levelupae", "1W6", true));
          
        
            //Load starting requirements. Only certain attributes allowed
          }//end if candomagic
          prerequisites = new Dictionary<string, PreReq>();
          
          nodes = x.SelectNodes("prereq/*");
          foreach (XmlNode prereqnode in nodes){
            if (prereqnode.Name == "min" || prereqnode.Name == "max") {
                PreReq preq = new PreReq(prereqnode);
                // One bound is kept per attrib: for a second min or max of the same attrib, the
                // first wins. Other child element names are ignored.
                if (!prerequisites.ContainsKey(preq.attrib)) prerequisites.Add(preq.attrib, preq);
            }
          }
          
          //Load namesets. If no available nameset is specified, use the generic "thorwal" set.
          nameset = new List<string>();
          nodes = x.SelectNodes("nameset/set");
          foreach (XmlNode setnode in nodes){
              if(!nameset.Contains(setnode.InnerText)) nameset.Add(setnode.InnerText);
          }
          if (nameset.Count == 0) nameset.Add("thorwal");
          startle = new Dice(x.SelectSingleNode("le"));
            
            //load starting size and weight modifications, as well as other things
          XmlNode size = x.SelectSingleNode("size");
          minSize = XmlTools.tryGetChildInt(size, "min", 165, true);
          maxSize = XmlTools.tryGetChildInt(size, "max", 200, true);
          weightDelta =XmlTools.tryGetChildInt(x, "weight", -100, true);
          mrmod = XmlTools.tryGetChildInt(x, "mr", 0, true);

          charimgs = new Dictionary<Gender, List<string>>(2);
          charimgs[Gender.m] = new List<string>();
          charimgs[Gender.w] = new List<string>();
          nodes = x.SelectNodes("charimg/*");
          foreach (XmlNode imgnode in nodes){
            // Any child not named "m" goes to the Gender.w list. Empty texts are skipped.
            Gender g = (imgnode.Name=="m") ? Gender.m : Gender.w;
            if(imgnode.InnerText != "") charimgs[g].Add(imgnode.InnerText);
          }

          XmlNode battle = x.SelectSingleNode("battle/char");
          battlechar_m = XmlTools.tryGetChild(battle, "m", "", true);
          battlechar_f = XmlTools.tryGetChild(battle, "f", "", true);
      }
      
      /// <summary>
      /// Order matters here. cclass copies the class, including its stored school, so school must
      /// be assigned afterwards to keep s. s is ignored when the class has no schools.
      /// </summary>
      public CharacterClass(string k, int s){
          cclass = k;
          school = s;
       }
      
      //ctor is only used by old load functions that can't detect classes; they're fine with reverting to default
      public CharacterClass(){
            // Without a loaded repo the instance keeps a null id. With a loaded repo, setClass
            // copies "viking", which must exist there.
            if (repo != null)  cclass = "viking";           
          school = 0;
      }
      
      /// <summary>
      /// Lookup order is the exact id, then the first entry in dictionary order whose oldname
      /// equals value, then "viking". While repo is null, only id is stored and no other field is
      /// filled.
      /// </summary>
      protected void setClass(string value){
          //robustness, just in case class will be loaded after character
          if(repo == null){
              id = value;
              return;
          }
          
          if (repo.ContainsKey(value)) {docopy(repo[value], false); return;}
   
          bool found = false;
          foreach (string key in repo.Keys){
              if (repo[key].oldname == value) {
                  found = true;
                  docopy(repo[key], false);
                  break;
              }
          }
          
          if (!found) docopy(repo["viking"], false);        
      }
      /// <summary>
      /// One min or max bound read from a prereq child element. ismin comes from the element name
      /// and attrib from its attrib attribute, empty when absent. The bound comes from the inner
      /// text, 0 when unreadable.
      /// </summary>
      public class PreReq {
        public string attrib;
        public int val;
        public bool ismin;
        
        public PreReq(XmlNode x){
          ismin = (x.Name == "min");
          attrib = XmlTools.tryGetAttribute(x.Attributes["attrib"], "");
          val = XmlTools.tryGetInnertextInt(x, 0, true);
          
        }
      }

      public object Clone() { return new CharacterClass(this); }
      
      /// <summary>
      /// Any gender other than Gender.m gets the female key; battlechar below follows the same
      /// rule.
      /// </summary>
      public string langkey(Gender g){
        if (g == Gender.m) return langid_m;
        return langid_f;
      }

      public string battlechar(Gender g){
        if (g == Gender.m) return battlechar_m;
        return battlechar_f;
      }
      
    #region Initialisation
    
        /// <summary>
        /// Sets starting values on every skill the character already holds. startskill must contain
        /// each key of pc.weaponskills and pc.skills, since a missing key throws
        /// KeyNotFoundException. Magic skills the class does not grant are set to -19. God gifts
        /// are added last, so they build on these values.
        /// </summary>
        public void initSkillsAndSpells(PlayerCharacter pc){

          foreach (string k in pc.weaponskills.Keys ){
            pc.weaponskills[k].val = startskill[k];
          }

          foreach (string k in pc.skills.Keys ){
            pc.skills[k].val = startskill[k];
          }

          if(candomagic){
            foreach (string k in pc.magicskills.Keys){
              if (!hasschool){
                  if (startspell.ContainsKey(k)) pc.magicskills[k].val = startspell[k];
                  else pc.magicskills[k].val = -19;
              }
              else{
                  if(startspell.ContainsKey(k)){
                      
                      // Compares against pc.klasse.school, not this instance's school. Example:
                      // group 2, chosen school 2, startspell 3 and startspellschool 5 give 5; with
                      // school 1 the value is 3.
                      if (pc.magicskills[k].group == pc.klasse.school && startspellschool.ContainsKey(k)){
                         pc.magicskills[k].val = startspellschool[k];
                      }
                      else
                        pc.magicskills[k].val = startspell[k];
                  }
                  else
                    pc.magicskills[k].val = -19;
              }
            }
          }
          else{
              foreach (string k in pc.magicskills.Keys){
                pc.magicskills[k].val = -19;
              }
          
          }
               
            //ability gifts; custom determinaion
          List<GlobalSettings.GodGift.Gift> gifts = GlobalSettings.godgift.gifts[pc.god];
          foreach (GlobalSettings.GodGift.Gift gift in gifts){
              // Each gift has its own try, so a missing skill id or an unhandled type is logged as
              // a warning and the remaining gifts are still applied.
              try{
                  switch(gift.type){
                      case ModifierType.skill:
                          pc.skills[gift.id].val += gift.val;
                          break;
                       case ModifierType.weaponskill:
                          pc.weaponskills[gift.id].val += gift.val;
                          break;
                       case ModifierType.spell:
                          pc.magicskills[gift.id].val += gift.val;
                        break;
                        default:
                        UnityEngine.Debug.LogWarning("Did not provide gift of type "+gift.type+" ("+gift.id+": "+gift.val+"), don't know how");
                        break;  
                      }//end type switch
              } catch (Exception ex){
                  UnityEngine.Debug.LogWarning("Did not provide gift of type "+gift.type+" ("+gift.id+": "+gift.val+"), Exception "+ex);
              }
          }//endforeach
        }
        
    /// <summary>
    /// Assigns each slot named in startequip a new Item built from the stored template, replacing
    /// what that slot held. Slots not named are left alone.
    /// </summary>
    public void initInventory(PlayerCharacter pc){
        foreach(string k in startequip.Keys){
            pc.inventory[k] = new Item(startequip[k]);
        }
    }

    #endregion Initialisation
      
  }

}
