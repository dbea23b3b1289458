/*
 * Shows one saved game's summary in a UI panel: setGame makes the panel visible, keeps the game in
 * g and fills every label from it, while hideGame only hides the panel.
 */
using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;

public class SaveGameInfo : MonoBehaviour {
	public GameObject all;
	public UILabel sgName;
	public UILabel sgTime;
	public UILabel members;
	public UILabel location;
	public UILabel igTime;
	
	public SaveLoadControl.Game g;
	
	public void hideGame() {
		NGUITools.SetActive(all, false);
	}
	
	public void setGame(SaveLoadControl.Game newg) {
		NGUITools.SetActive(all, true);
		this.g = newg;
		this.sgName.text = g.name;
		this.sgTime.text = string.Format("{0} - {1}", g.dt.ToString(CraftyLocalization.cultureinfo.DateTimeFormat.ShortDatePattern), g.dt.ToString(CraftyLocalization.cultureinfo.DateTimeFormat.ShortTimePattern));
		this.members.text = g.membernames.JoinToString(", ");
		// The "_0" suffix means loc always has at least three characters, so the checks below
		// cannot fail; a location starting with "d" keeps that letter but loses the next two, e.g.
		// "dab7" becomes "dab7_0" and then "d7_0".
		string loc = g.location+"_0";
		if (loc.Substring(0,1) == "d") loc = "d"+loc.Substring(3);
		this.location.text = CraftyLocalization.Loca(loc);
		PRIVIVANTime dt = new PRIVIVANTime(g.igtime);
		this.igTime.text = dt.date + " "+dt.time;
	}
}
