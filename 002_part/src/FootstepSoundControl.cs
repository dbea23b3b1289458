/*
 * Plays looping footstep audio driven by the static moving value; the setter restarts playback
 * only when the value changes and does nothing until Start registers the instance.
 */
using UnityEngine;
 
public class FootstepSoundControl : MonoBehaviour
{
	public AudioSource playa;
	public AudioClip runsteps;
	public AudioClip walksteps;
	private int _moving;
	
	private static FootstepSoundControl mInst;
	// Use this for initialization
	void Start () {
		mInst=this;
		_moving=0;
	}
	
	public static int moving{
		get{
			if (mInst!=null){
				return mInst._moving;
			}
			return 0;
		}
		
		set{
		if (mInst!=null){
			if (mInst._moving!=value){
				mInst._moving=value;
				mInst.updateMoving();
			}
			}
	    }
	}

	
	// Update is called once per frame
	void Update () {
	}
	private void updateMoving(){
		if (playa.isPlaying){
			playa.Stop();
		}
		
		if (_moving>0){
			// A value of 1 picks the walk clip and 2 or more picks the run clip; zero or below
			// leaves the source stopped.
			playa.clip =  ((_moving==1)?walksteps:runsteps);
			playa.loop=true;
			playa.Play();
		}
	}
}
