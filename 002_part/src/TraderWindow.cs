/*
 * Forwards trade window UI events to the Trader in ctgt, which must be assigned before any of
 * these methods runs.
 */
using UnityEngine;

public class TraderWindow : MonoBehaviour {
	public Trader ctgt;
	
	public void CloseTrade() {
		ctgt.CloseTrade();
	}
	
	public void changeBarterer(GameObject sender) {
		ctgt.changeBarterer(sender);
	}
	public void flipPage(GameObject sender) {
		ctgt.flipPage(sender);
	}
	public void changeItemCount(GameObject sender) {
		ctgt.changeItemCount(sender);
	}
	public void itemSetcount (int c) {
		ctgt.itemSetCount(c);
	}
	public void initiateBarter() {
		ctgt.initiateBarter();
	}
	
}
