/*
 * Makes a wall act as a door whose open state removes its tiles: forceDoorState shows or hides
 * every tile at once, while setDoorState fades the tiles out through transparent materials and
 * color tweens, then deactivates them when the tweens finish. Both methods record the new state in
 * lockstate.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class IllusionWall : Door {
	public GameObject[] wallTiles;
	public GameObject effect;
	public Material TransparentMaterial;
	public Material TransparentMaterial2;

	// Use this for initialization
	void Start () {
		// The effect stays hidden until an animated opening starts.
		effect.SetActive (false);
	}

	public override void forceDoorState(LockableState which) {
		if (which == LockableState.open) {
			foreach (GameObject tile in wallTiles) {
				tile.SetActive (false);
			}
		} else {
			foreach (GameObject tile in wallTiles) {
				tile.SetActive (true);
			}
		}
		
		lockstate = which;
	}

	public override void setDoorState(LockableState which, bool wasmagical = false) {
		if (which != lockstate){

			if (which == LockableState.open){
				effect.SetActive(true);

				float tweenDuration = 2f;
				TweenColor tween = null;
				
				foreach(GameObject tile in wallTiles){
					MeshRenderer mr = tile.GetComponent<MeshRenderer>();

					//show all materials using transparent materials, even if the others are invisible
					if(mr.materials.Length > 1){
						Material[] mats = new Material[mr.materials.Length];
						for(int i = 0; i < mr.materials.Length; ++ i){
							// Slot 0 gets TransparentMaterial and every later slot gets
							// TransparentMaterial2, so three slots become T, T2, T2.
							mats[i] = (i == 0)? TransparentMaterial : TransparentMaterial2;
						}
						mr.materials = mats;
					}
					else {
						mr.material = TransparentMaterial;
					}

					if(mr.materials.Length == 1){
						Color toColor = mr.material.color;
						toColor.a = 0;
						// The target keeps the material's RGB with alpha 0, so the tile fades out
						// over two seconds.
						tween = TweenColor.Begin(tile, tweenDuration, toColor);
					}
					else{
						for(int i = 0; i < mr.materials.Length; ++ i){
							Color toColor = mr.materials[i].color;
							toColor.a = 0;
							if(i == 0){
								tween = TweenColor.Begin(tile, tweenDuration, toColor);
							}
							else {
								// Extra slots fade through colorTo, so tween only tracks slot 0's
								// tween.
								mr.materials[i].colorTo(tweenDuration, toColor);
							}
						}
					}
				}
				
				//once the last started tween is done we make all the tiles invisible
				if(tween != null){
					// The hide callback hangs on the last tile's tween only; with no tiles, tween
					// stays null and nothing is hidden.
					tween.onFinished = delegate (UITweener tweener){
						foreach (GameObject tile in wallTiles) {
							tile.SetActive (false);
						}
					};
				}
			}
			
			lockstate = which;
			// This also runs when closing, which changes no tiles.
			dds[internalname] = which;
		}
	}
}
