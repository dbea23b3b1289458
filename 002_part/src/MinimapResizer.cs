/*
 * Keeps the minimap a fixed pixel size and margin across screen sizes by converting the pixel
 * targets into fractions of the screen. It recomputes only when the screen size or a target
 * changes.
 */
using UnityEngine;

public class MinimapResizer : MonoBehaviour
{


 public int targetSize=170;
 public int targetBottomPixel=535;
 public int targetRightPixel=39;

 public int modifyUntil=650;
 public float modifyAmount=50f;

 public int modifyFrom=900;

 private KGFMapSystem mapsys;

 private int lastW,lastH;
 
 private int lastSize=0;
 private int lastBottomPixel=0;
 private int lastRightPixel=0;
 // Use this for initialization
 void Start()
 {
 	mapsys=GetComponent<KGFMapSystem>();
 }

 // Update is called once per frame
 void Update () {
 
  
 if( mapsys!=null )
 {
 // Caching the last size and targets limits the map update and log line to frames where something
 // changed.
 if( (Screen.width!=lastW) || (Screen.height!=lastH) || (lastSize!=targetSize) || (lastBottomPixel!=targetBottomPixel) || (lastRightPixel!=targetRightPixel))
 {
 
 lastSize=targetSize;
 lastBottomPixel=targetBottomPixel;
 lastRightPixel=targetRightPixel;
 
 lastW=Screen.width;
 lastH=Screen.height;
 
 int bottomPixel=lastBottomPixel;
 
 // Below modifyUntil the full modifyAmount is added; between the two limits it fades linearly.
 // Example: height 775 with 650 and 900 gives 50 × (1 − 125/250) = 25, so the bottom margin is
 // 560. From modifyFrom up, nothing is added.
 if( lastH<modifyUntil ) bottomPixel+=Mathf.CeilToInt(modifyAmount);
 else if( lastH <modifyFrom ) bottomPixel+=Mathf.CeilToInt(modifyAmount*(1-((lastH-modifyUntil)/(modifyFrom-modifyUntil*1f))));
 
 Debug.Log("MinimapResizer: Using for calculation: "+lastW+" / "+lastH);
 // Example: 170 pixels on a 1000-pixel screen gives 0.17.
 mapsys.SetMinimapSize((targetSize*1.0f)/(lastH));
 mapsys.itsDataModuleMinimap.itsAppearanceMiniMap.itsMarginVertical=(bottomPixel*1.0f)/(lastH);
 mapsys.itsDataModuleMinimap.itsAppearanceMiniMap.itsMarginHorizontal=(lastRightPixel*1.0f)/(lastW);
 }
 
 }
 
 }


}
