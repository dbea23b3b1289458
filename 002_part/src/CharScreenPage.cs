/*
 * Base class for character-screen pages. Both setters store their value and then call the page's
 * updatePC to redraw.
 */
using UnityEngine;
using PRIVIVAN.Model;

public abstract class CharScreenPage : MonoBehaviour {
    protected PlayerCharacter pc;
    protected bool levelupMode = false;


    public abstract void updatePC();

    public virtual void setChara(PlayerCharacter playerchara) {
        pc = playerchara;
        updatePC();
    }
    
    public virtual void setLevelupMode(bool on) {
        levelupMode = on;
        updatePC();
    }
}
