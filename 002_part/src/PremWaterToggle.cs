/*
 * Shows the ocean object at start and whenever a collider leaves this trigger, and swaps to the
 * lake object while one is inside.
 */
using UnityEngine;

public class PremWaterToggle : MonoBehaviour {
	public GameObject lakeObject;
	public GameObject oceanObject;
	
	void Start() {
		OnTriggerExit();
	}

	void OnTriggerEnter() {
		oceanObject.SetActive(false); 
		lakeObject.SetActive(true);
	}
	
	void OnTriggerExit() {
		lakeObject.SetActive(false);
		oceanObject.SetActive(true);
	}
}
