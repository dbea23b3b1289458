/*
 * Reports any collider entering or leaving this object's trigger to the current location via
 * updatePIR, true on enter and false on exit; with an empty partyid it only logs.
 */
using UnityEngine;

public class OtherPartyBehaviour : MonoBehaviour {
    
    public string partyid = string.Empty;

    public void OnTriggerEnter(Collider other)
    {
        if (partyid != string.Empty)
            MCP.mInst.currentLocation.updatePIR(partyid, true);

        Debug.Log("Entering Trigger of party with id " + partyid);
    }

    public void OnTriggerExit(Collider other) 
    {
        if (partyid != string.Empty)
            MCP.mInst.currentLocation.updatePIR(partyid, false);

        Debug.Log("Exiting Trigger of party with id " + partyid);
    }
}
