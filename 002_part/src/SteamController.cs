/*
 * Keeps its game object alive across scene loads.
 */
using UnityEngine;

public class SteamController : MonoBehaviour {
	void Start () 
	{
	    DontDestroyOnLoad (gameObject);
	}
		
				
	void InitializeSteam()
	{
		
	}
				
	
	void Update () 
	{
	}
	
}
