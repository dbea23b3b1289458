/*
 * Runs a hostel, in a town or on the map, where the party can talk to the host, buy a meal, rent
 * rooms and enter a rented room. initController restores any rental saved in the building state
 * under this scope and hostel name. It also derives a place quality that feeds meal and room
 * prices. RentRoom writes a new rental back to that state, and updateRented keeps a menu button
 * disabled until a room is rented. A purchase through the dialog's bonus action applies a mood
 * multiplier to later prices.
 */
using UnityEngine;
using System;
using PRIVIVAN;
using PRIVIVAN.Model;

public class HostelController : InsideSceneController {
    private PRIVIVANTime rentedUntil;
    private int placeQuality;
    private GlobalSettings.HostelSettings hs;
    private GameObject houseobj;
    /// <summary>
    /// -1 means no room is rented; any other value is the chosen room index into hs.rooms.
    /// </summary>
    private int rentedQuality = -1;
    /// <summary>
    /// Set to hs.moodmult by a bonusbuy in the dialog. initController does not reset it, so it
    /// keeps applying to later meals and rooms of this controller.
    /// </summary>
    private float moodmultiplier = 1;

    public override GameObject house {
        set {
            houseobj = value;
            bd = houseobj.GetComponent<BuildingData>();
            // Outside a TownView bd may stay null. Seeds and quality are then taken from the map's
            // hostel name and a fixed house id.
            if (bd == null && MCP.mInst.currentLocation is TownView)
                throw new MissingComponentException("HostelController needs Component BuildingData attached");
        }
    }

    public override string getLocationCap() {
        CraftyLocalization loc = CraftyLocalization.instance;
        if (MCP.mInst.currentLocation is TownView) {
            string hostelname = myname;
            string insidetext = loc.Get("text_insidelocation");
            string worldname = loc.Get(MCP.mInst.currentLocation.displayname);
            return string.Format(insidetext, hostelname, worldname);
        } else {
            return loc.Get(MCP.mInst.map.getHostelname());
        }
    }

    public override bool handles(string which) {
        if (which == "hostel")
            return true;
        return false;
    }

    public override void setMenu() {
        MCP.setMenu(
            new int[] { (int)CmdBasic.talk, 22, 23, 34, (int)CmdBasic.leave },
            new string[] { "text_talkhostel", "text_eat", "text_rentroom", "text_gotoroom", "text_leavehostel" }
        );
    }

    public override void initController() {
        base.initController();

        hs = GlobalSettings.hostel;
        defaultname = CraftyLocalization.Loca("text_bldtype_hostel");
        rentedQuality = -1;
        rentedUntil = new PRIVIVANTime();
        string scope = MCP.mInst.currentLocation.intname;
        string hostelname;
        // The key is hostel_ plus bd.ut1 in a town and the map's hostel name on the map. RentRoom
        // builds the same key, so a saved rental is found again.
        if (scope != "map") {
            hostelname = "hostel_" + bd.ut1;
        } else {
            hostelname = MCP.mInst.map.getHostelname();
        }
        // Only an existing state is read; without one the defaults of no rental and a fresh time
        // remain.
        if (MCP.cp.hasBuildingState(scope, hostelname)) {
            BuildingState bs = MCP.cp.getBuildingState(scope, hostelname);
            rentedQuality = bs.val1;
            rentedUntil = bs.time;
        }

        int houseId = 0;
        if (bd != null) {
            Int32.TryParse(bd.ut1, out houseId);
        } else {
            houseId = 1;
        }
        // Quality runs from 1 to qualityCount. For example, houseId 7 with qualityCount 3 gives 7
        // % 3 + 1 = 2, an unparsable ut1 gives 1, and no bd gives 1 % 3 + 1 = 2.
        placeQuality = (houseId % hs.qualityCount) + 1;
        updateRented();
    }

    public override void handleMenuClick(int clickid) {
        switch (clickid) {
            case 34: EnterRooms(); break;
            case 22: EatSomething(); break;
            case 23: RentRoom(); break;
            // Leave runs only while ins is set.
            case (int)CmdBasic.leave: if (ins != null) Leave(); break;
            case (int)CmdBasic.talk: StartDialog(); break;
        }
    }

    private void StartDialog() {
        // bonusbuy sets the multiplier before RentRoom runs, so that rental is already priced with
        // it.
        RandomDialog rd = new RandomDialog("herberge", MCP.cp,(act) => {
            if (act == "bonusbuy")
                moodmultiplier = hs.moodmult;
            if (act == "buy" || act == "bonusbuy")
                RentRoom();
        });
        string hostName = String.Empty;
        int seed = 0;
        if (bd != null) {
            Int32.TryParse(bd.ut1, out seed);
        } else {
            string name = MCP.mInst.map.getHostelname();
            // On the map the seed is the character code of the last character of the hostel name,
            // so a name ending in '2' gives 50.
            seed = name.Substring(name.Length - 1, 1).ToCharArray()[0];
        }
        
        hostName = RandomName.generateName(true, seed);
        if (MCP.mInst.currentLocation is TownView) {
            rd.start(hostName, MCP.mInst.currentLocation as TownView);
        } else {
            rd.start(hostName, String.Empty);
        }
    }

    private void updateRented() {
        // Button 3 is disabled while rentedQuality is -1.
        MCP.disableMenuButton(3, rentedQuality == -1);
    }

    private void EatSomething() {
        // The meal is priced for the whole character list: a quality cost of 3, four characters
        // and multiplier 1.5 give 18.
        int cost = Mathf.RoundToInt(hs.getMealCost(placeQuality) * MCP.cp.ap.character.Count * moodmultiplier);
        CraftyLocalization loc = CraftyLocalization.instance;
        Confirmbox.askNormal(loc.Get("text_eatconfirm", "[FFFF00]" + loc.GetPrice(cost) + "[-]"), (bool ok) => {
            if (ok) {
                try {
                    MCP.cp.ap.changeWealth(-cost);
                } catch (RPGException ex) {
                    Messagebox.showWarn(ex.Message);
                    return;
                }
                Messagebox.show(String.Format("text_mealquality_{0}", placeQuality));
                foreach (PlayerCharacter pc in MCP.cp.ap.character) {
                    // Each character's thirst and hunger are lowered by the configured maximum.
                    pc.modifyThirst(-GlobalSettings.charset.maxThirst);
                    pc.modifyHunger(-GlobalSettings.charset.maxHunger);
                }
            } else {
                UnityEngine.Debug.Log("returned false");
            }
        });
    }

    private void RentRoom() {
        // Rooms are rented only when partypart holds at most one entry.
        if (MCP.cp.partypart.Count > 1) {
            Messagebox.showWarn("text_onlyasawhole");
            return;
        }

        MultiChoiceBox.show("text_rentroom", "text_whatroom", hs.roomChoices(), hs.roomCosts(placeQuality, moodmultiplier), (id) => {
            // The room cost is per character, so a cost of 5 with four characters deducts 20.
            int cost = hs.getRoomCost(id, placeQuality, moodmultiplier);
            try {
                MCP.cp.ap.changeWealth(-cost * MCP.cp.ap.character.Count);
            } catch (RPGException ex) {
                Messagebox.showWarn(ex.Message);
                return;
            }
            Messagebox.show("text_roomsrented");
            rentedQuality = id;
            // The rental ends one day plus eleven oneHour steps after the current time.
            rentedUntil = new PRIVIVANTime(MCP.cTime.dateFraction + 1f + PRIVIVANTime.oneHour * 11f);
            string scope = MCP.mInst.currentLocation.intname;
            string hostelname;
            if (scope == "map") {
                hostelname = MCP.mInst.map.getHostelname();
            } else {
	            hostelname = "hostel_" + bd.ut1;
			}
            // This fetches the state without the existence check that initController uses. It then
            // stores room, end time and expiry, so initController can read the rental back.
            BuildingState bs = MCP.cp.getBuildingState(scope, hostelname);
            bs.val1 = id;
            bs.time = rentedUntil;
            bs.expires = rentedUntil;
            updateRented();
        });
    }

    private void EnterRooms() {
        if (rentedQuality != -1) {
            ins.StopAnimation();
            todo = String.Empty;
            timetowait = 0;
            string scenename = hs.rooms[rentedQuality].campscene;
            MCP.ActivateInsideSceneNoco(scenename, houseobj, delegate {
                NGUITools.SetActive(ins.gameObject,false);
            });
        }
    }
}
