using UnityEngine;

namespace PRIVIVAN.Model {
	/// <summary>
	/// Level thresholds are cumulative. levelxp[n] is the total XP at which level n+1 begins, and
	/// the gap grows by 100 per level.
	/// </summary>
	public static class BaseSettings {
		//This is used to determine the level of a character. You need exactly this much xp to get to the level!
		public static int[] levelxp = {
            0,      //Lvl 0->1: Start at Level 1 with 0 xp.
			100,	//Lvl 1->2: 100 XP for Level 2
	       	300,	//Lvl 2->3: 200 XP for Level 3
	        600,	//Lvl 3->4: 300 XP for Level 4
			1000,	//Lvl 4->5: 400 XP for Level 5
			1500,	//Lvl 5->6: 500 XP for Level 6 ... 
	        2100,	//Lvl 6->7: 600 XP for Level 7
            2800,	//7->8
            3600,	//8->9
            4500,	//9->10
            5500,	//10->11
            6600,	//11->12
            7800,	//12->13
            9100,	//13->14
            10500,	//14->15
            12000,	//15->16
            13600,	//16->17
            15300,	//17->18
            17100,	//18->19
            19000,	//19->20
            21000,	//20->21
            23100,	//21->22
            25300,	//22->23
            27600,	//23->24
            30000,	//24->25
            32500,	//25->26
            35100,	//26->27
            37800,	//27->28
            40600,	//28->29
            43500,	//29->30
            46500,	//30->31
        };

        //Given an XP value, returns what level the character has acquired with that much xp.
        public static int getLevel(int xp) {
            // Finds the first threshold the XP has not reached. With xp 250, index 1 (100) is
            // passed and index 2 (300) is not, so the result is level 2. Zero or negative XP gives
            // level 1.
            for (int i = 1; i < BaseSettings.levelxp.Length; i++) {
                if (xp < levelxp[i]) {
                    return i;
                }
            }
            // XP at or above the last entry (46500) gives levelxp.Length, which is 31 with the
            // table as it stands.
            return levelxp.Length;
        }

        //Given a level value (current level), return what XP is necessary to get to the next level.
        //If there is no next level, return a huge number
        public static int getNextLevelXP(int level) {
            // The table index equals the current level. Level 2 returns levelxp[2] = 300. A
            // negative level throws IndexOutOfRangeException.
            if (level < levelxp.Length) {
                return levelxp[level];
            }
            else {
                return 999999999;
            }
        }
    }
}
