/*
 * Drop container that caches the CharacterView on its own object at start.
 */
using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;

public class CraftyDDCharacter : CraftyDDContainer {

	public CharacterView cv;

	// Use this for initialization
	void Start () {
		cv=GetComponent<CharacterView>();
	}
}
