using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Swaps the MeshRenderer's material to the mats entry at the same index as the current language in
/// lang. If that throws, it retries with lang[0] and ignores a second failure.
/// </summary>
public class CraftyTextureLocalize : MonoBehaviour{

 public List<Material> mats;
 public List<string> lang;

 void OnLocalize(CraftyLocalization loc)
 {
 	try{ 
 	Debug.Log("Localizing Logo, using "+loc.currentLanguage);
 	Localize(loc.currentLanguage);
 	}
 	catch(System.Exception e)
 	{
 		Debug.Log("Language problem, using default\n"+e.ToString());
 		try {
 		Localize(lang[0]);
 		}
 		catch(System.Exception) { } 
 	}

 }
 
 void Localize(string langcode)
 {
  // An unknown code gives -1, and a null entry is skipped; both leave the material as it was.
  int p = lang.IndexOf(langcode);
  if( (p>=0) && (mats[p]!=null) ) GetComponent<MeshRenderer>().material = mats[p];
 }

 void Start(){
 }
 

 void Update(){
 }

 
}
