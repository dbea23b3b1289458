/*
 * Shows the battle's initiative order in a fixed row of character views. initIni fills the row
 * from the start of the queue. updateIni advances it by one turn, shifting the views forward and
 * reusing the former first view for the newly visible last entry. updateDisplay refreshes every
 * view.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class InitiativeView : MonoBehaviour {
    public IniBattleCharView[] iniview;

    public InitiativeView() {
    }

    public void updateIni(BattleState bs, BattleController bc) {
        // The former head is kept for reuse and needs a non-empty queue. If it no longer matches
        // queue entry 0, it gets position 4, which with four views is the last slot's position in
        // initIni.
        IniBattleCharView last = iniview[0];
        if (iniview[0].bcid != bs.initiativequeue[0]) {
            iniview[0].setPosition(4, 0);
        }

        for (int i = 1; i < iniview.Length; i++) {
            if (bs.initiativequeue.Count > i - 1) {
                // After a turn, queue entry i-1 belongs in view i. When it is there, it moves to
                // position i, and slots past the end of the queue are cleared.
                if (iniview[i].bcid == bs.initiativequeue[i - 1]) {
                    iniview[i].setPosition(i, 1);
                }
            } else {
                iniview[i].setBaseChar(null, 0, null);
            }
            iniview[i - 1] = iniview[i];
        }

        // The reused view shows the queue entry at the last index, or is cleared when the queue is
        // too short.
        if (bs.initiativequeue.Count >= iniview.Length) {
            int newindex = iniview.Length - 1;
            BattleCharacter newchar = bs.chars[bs.initiativequeue[newindex]];
            last.setBaseChar(newchar, bs.initiativequeue[newindex], bc.forvisual[newchar.uniqueid]);
        } else {
            last.setBaseChar(null, 0, null);
        }
        iniview[iniview.Length-1] = last;
    }

    public void initIni(BattleState bs, BattleController bc) {
        for (int i = 0; i < iniview.Length; i++) {
            if (bs.initiativequeue.Count > i) {
                BattleCharacter newchar = bs.chars[bs.initiativequeue[i]];
                iniview[i].setBaseChar(newchar, bs.initiativequeue[i], bc.forvisual[newchar.uniqueid]);
                iniview[i].setPosition(i + 1, 0);
            } else {
                iniview[i].setBaseChar(null, 0, null);
            }
        }
    }

    public void updateDisplay() {
        for (int i = 0; i < iniview.Length; i++) {
            iniview[i].UpdateDisplay();
        }
    }
}
