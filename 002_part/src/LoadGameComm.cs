/*
 * Component that only holds a game path string for other code to read.
 */
using UnityEngine;

public class LoadGameComm : MonoBehaviour
{
	public string gamepath;
}
