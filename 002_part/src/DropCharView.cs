/*
 * Shows one player character as a loot drop target: its portrait, its upper-case name and a bar of
 * carried weight over maximum weight, plus a tooltip with weight and free slots. setPC must run
 * first, since every other member reads the stored character.
 */
using UnityEngine;
using PRIVIVAN;

public class DropCharView : MonoBehaviour {
	public UITexture charimg;
	public UILabel charname;
	// set skale when weight change
	public UISlider pbLoad;
	
	private PRIVIVAN.Model.PlayerCharacter pc;

	public bool canAdd( int howmany = 1 )
	{
		return pc.freeInvSlots >= howmany;
	}

	public void setPC( PRIVIVAN.Model.PlayerCharacter p )
	{
		pc = p;
		updatePC();
	}

	public string cname { get { return pc.shortname; } }

	void updatePC()
	{
		charimg.mainTexture = pc.charpicTex;
		charname.text = pc.shortname.ToUpper();
		updatePCLoad();
	}

	void updatePCLoad()
	{
		int cur = pc.invweight;
		int max = pc.maxCarryWeight;
		// The float cast avoids integer division, so a load of 30 out of 60 gives 0.5.
		pbLoad.sliderValue = ((float)cur)/max;
	}

	public void addItemToPC( PRIVIVAN.Model.Item itm )
	{
		// Does not call canAdd itself, and only the load bar is refreshed afterwards.
		pc.addToInventory( itm );
		updatePCLoad();
	}

	public void OnTooltip( bool show ) {
		if (show) {
			CraftyLocalization loca = CraftyLocalization.instance;
			UICraftyTooltip.ShowText( pc.longname.ToUpper(), 
			                         string.Format(loca.Get("text_lootcharhelp"), loca.GetWeight(pc.invweight), loca.GetWeight(pc.maxCarryWeight), pc.freeInvSlots )  );
		} else {
			UICraftyTooltip.ShowText( null, string.Empty );
		}
	}
}
