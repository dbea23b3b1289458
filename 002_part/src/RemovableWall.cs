/*
 * A door whose closed state is a set of wall tiles. forceDoorState shows or hides the tiles at
 * once, while setDoorState fades them to transparent over two seconds and then disables them.
 */
using UnityEngine;
public class RemovableWall : Door {
     public GameObject[] wallTiles;
     public Material TransparentMaterial;
	
	
	void Start () {
	
	}
	//USE for initial states (applied immediatly without tweenin)
	public override void forceDoorState(PRIVIVAN.Model.LockableState which){
		if (which==PRIVIVAN.Model.LockableState.opened){
			foreach (var wall in wallTiles)
             {
				wall.SetActive(false);
             }
		}else{
			foreach (var wall in wallTiles)
             {
				wall.SetActive(true);
             }
		}
		lockstate=which;
	}
	
	public override void setDoorState(PRIVIVAN.Model.LockableState which, bool wasmagical=false)
  	{
		if (which!=lockstate){
			if (which==PRIVIVAN.Model.LockableState.opened){
				TweenColor tc=null;
				 // unlocked - 
	             foreach (var wall in wallTiles)
	             {
					MeshRenderer mr=wall.GetComponent<MeshRenderer>();
					mr.material=TransparentMaterial;
					Color col=mr.material.color;
					col.a=0;
	             	tc=TweenColor.Begin(wall, 2f, col);	
	             }
				// Only the last tile's tween hides the tiles, and every tween has the same
				// two-second duration.
				tc.onFinished=delegate(UITweener tween) {             
					foreach (var wall in wallTiles)
					{
						wall.SetActive(false);
					}
				};
			}
			// A non-open target state is only recorded here, and the tiles are not shown again.
			lockstate=which;
			
			dds[internalname] = which;
		}
	}
}
