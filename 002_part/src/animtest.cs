using UnityEngine;

public class animtest : MonoBehaviour 
{


	public Animation anim;
	
	public AnimationClip clipopen;
	public AnimationClip clipclose;
	

	
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	
	if( Input.GetKeyDown(KeyCode.A))
	{
	// Rewinding and forcing forward speed makes every key press replay the clip from its start,
	// even mid-play.
	anim[clipopen.name].time=0;
	anim[clipopen.name].speed=1;
	anim.Play(clipopen.name);
	}
	
	if( Input.GetKeyDown(KeyCode.B))
	{
	anim[clipclose.name].time=0;
	anim[clipclose.name].speed=1;
	anim.Play(clipclose.name);
	}
	
	}
}
