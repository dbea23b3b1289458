/*
 * Relays scroll, tooltip and click events from one list entry to its scroller and group, tagging
 * tooltip and click events with an index parsed from its object name after the first four
 * characters.
 */
using System;
using UnityEngine;

public class CraftyListingItem : MonoBehaviour {
    public CraftyListingGroup mygroup;
    public CraftyScroll scrolla;

    private int myid;

    private void Awake() {
        myid = Convert.ToInt32(name.Substring(4));
    }

    public void OnScroll(float delta) {
        scrolla.OnScroll(delta);
    }

    private void OnTooltip(bool isOver) {
        mygroup.OnTooltipForward(myid, isOver);
    }

    private void OnClick() {
        mygroup.OnClickForward(myid);
    }
}
