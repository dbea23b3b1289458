/*
 * Keeps one marker object, built from otherPartyPrefab, for each party part that is not active,
 * keyed in oppList by the part's guid. syncParties rebuilds every marker from MCP.cp. Split, unite
 * and switch keep the dictionary, the list of party parts and the activeParty index in step with
 * each other, and each ends with DDCharacters.reorganizeDDChars. Start must run first because it
 * creates oppList and caches MCP.mInst.
 */
using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN.Model;

public class MultiPartyHandling : MonoBehaviour {
	public GameObject otherPartyPrefab;
	private Dictionary<string, OtherPartyBehaviour> oppList;
	private MCP mc;

    private void Start () {
        mc = MCP.mInst;
        oppList = new Dictionary<string, OtherPartyBehaviour>();
    }

	public void syncParties ()
	{
		// Destroys every existing marker before rebuilding; a marker Unity has already destroyed
		// throws MissingReferenceException, which is ignored.
		if (oppList.Count > 0) {
			foreach (string key in oppList.Keys) {
                try
                {
				    if (oppList[key].gameObject != null) {
					    Destroy (oppList[key].gameObject);
				    }
                }
                catch(MissingReferenceException)
                {
                    //already destroyed somewhere else?
                }
			}
			oppList.Clear ();
		}
        mc.currentLocation.clearPIR();
        Party party = MCP.cp;
		if (party.partypart.Count > 1) {
			for (int idx = 0; idx < party.partypart.Count; idx++) {
				// The active part gets no marker; switchParty moves mc.currentParty's transform
				// for it instead.
				if (party.activeParty == idx) {
					continue;
				}
				GameObject instOpp = Instantiate (otherPartyPrefab) as GameObject;
				OtherPartyBehaviour currOpp = instOpp.GetComponent<OtherPartyBehaviour> ();
				currOpp.partyid = party.partypart[idx].guid;
				oppList.Add(currOpp.partyid, currOpp);
				instOpp.transform.position = party.partypart[idx].loc.coords;
				// Only the stored yaw is applied, so the marker stays upright.
				instOpp.transform.rotation = Quaternion.Euler(0f, party.partypart[idx].loc.rotation, 0f);
			}
		}
        DDCharacters.reorganizeDDChars();
	}

    public void splitPartyExecute(List<PlayerCharacter> leaving)
    {
        if (leaving.Count > 0)
        {
            Party party = MCP.cp;
            List<PlayerCharacter> oldChars = party.ap.character;
            List<PlayerCharacter> newChars = new List<PlayerCharacter>();
            // newChars collects the characters not in leaving, in their original order, and it is
            // these that go to createPartyPart for the new marker.
            for (int i = 0; i < oldChars.Count; i++)
            {
                if (!leaving.Contains(oldChars[i]))
                {
                    newChars.Add(oldChars[i]);
                }
            }
            GameObject instOpp = Instantiate(otherPartyPrefab) as GameObject;
            OtherPartyBehaviour currOpp = instOpp.GetComponent<OtherPartyBehaviour>();
            currOpp.partyid = party.createPartyPart(newChars);
            Transform partyTrans = mc.currentParty.transform;
            oppList.Add(currOpp.partyid, currOpp);
            instOpp.transform.position = partyTrans.position;
            instOpp.transform.rotation = partyTrans.rotation;
            DDCharacters.reorganizeDDChars();
            // The new marker is placed on the party's own position, so its enter handler is called
            // directly with no collider.
            currOpp.OnTriggerEnter(null);
        }
    }

    public void splitParty()
    {
        // Passes one less than the active part's character count.
        CharChoiceBox.showMulti("text_515", splitPartyExecute, MCP.cp.ap.character.Count - 1, true);
    }

	public void uniteParty ()
	{
        // Only parts listed in partiesInRange are merged; all of their characters move into the
        // active part, leaving those parts empty.
        if (mc.currentLocation.partiesInRange.Count > 0)
        {
            Party party = MCP.cp;
            string curP = party.ap.guid;
            List<string> allInRange = mc.currentLocation.partiesInRange;
            foreach (string guid in allInRange)
            {
                if (guid == curP)
                {
                    continue;
                }
                PartyPart other = party.byGUID(guid);
                foreach (PlayerCharacter pc in other.character)
                {
                    party.ap.character.Add(pc);
                }
                other.character.Clear();
            }
            // The loop runs backwards so that RemoveAt does not shift entries that have not been
            // checked yet. Each emptied part loses its marker, its oppList entry and its list
            // slot.
            for (int idx = party.partypart.Count - 1; idx >= 0; idx--)
            {
                if (party.partypart[idx].character.Count == 0)
                {
                    string key = party.partypart[idx].guid;
                    OtherPartyBehaviour rem = oppList[key];
                    rem.OnTriggerExit(null);
                    Destroy(rem.gameObject);
                    oppList.Remove(key);
                    party.partypart.RemoveAt(idx);
                }
            }
            // Removals shift indexes, so activeParty is found again by the active part's guid.
            for (int idx = 0; idx < party.partypart.Count; idx++)
            {
                if (party.partypart[idx].guid == curP)
                {
                    party.activeParty = idx;
                    break;
                }
            }
            DDCharacters.reorganizeDDChars();
            mc.currentLocation.setMenu();
        }
    }
	
	public void switchParty() {
        Party party = MCP.cp;
        if (party.partypart.Count > 1)
        {
            int oldP = party.activeParty;
            // Moves to the next part and wraps around. For example, with 3 parts and active index
            // 2, newP becomes 3 and wraps to 0.
            int newP = party.activeParty + 1;
            if (newP >= party.partypart.Count)
            {
                newP = 0;
            }
            string key = party.partypart[newP].guid;
            OtherPartyBehaviour currOpp = oppList[key];
            Transform otherPos = currOpp.transform;
            Transform playerPos = mc.currentParty.transform;
            Vector3 tmpPosOpp = otherPos.position;
            Quaternion tmpRotOpp = otherPos.rotation;
            // Swaps transforms: the player's party moves to the next part's marker, and the marker
            // takes the party's old place.
            otherPos.position = playerPos.position;
            otherPos.rotation = playerPos.rotation;
            playerPos.position = tmpPosOpp;
            playerPos.rotation = tmpRotOpp;
            // Exit must run while the marker still holds the old id, then Enter with the new one,
            // so range tracking follows the id swap; a marker out of range stays out.
            bool inRange = mc.currentLocation.partiesInRange.Contains(key);
            currOpp.OnTriggerExit(null);
            currOpp.partyid = party.partypart[oldP].guid;
            party.activeParty = newP;
            if (inRange)
                currOpp.OnTriggerEnter(null);
            // The marker now carries the old active part's guid, so its dictionary key is replaced
            // to match.
            oppList.Remove(key);
            oppList.Add(currOpp.partyid, currOpp);
            DDCharacters.reorganizeDDChars();
        }
	}	
}
