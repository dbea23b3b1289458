/*
 * Sets up an orc and a dwarf on a two-tile board and plays one scripted attack chosen by the
 * pressed button's name. The right mouse button toggles orbit control, and the wheel zooms the
 * camera while orbiting.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class DBC : BattleController
{
	
	public BattleCharBehaviour dwarf;
	public BattleCharBehaviour orc;

	public 	MouseOrbit	mo;


	Dictionary<Point,PRIVIVAN.Model.Tile> board;
	
	void Start () {

		dwarf.bc=this;
		orc.bc=this;
		
		dwarf.data=new PRIVIVAN.Model.BattleCharacter();
		orc.data=new PRIVIVAN.Model.BattleCharacter();


		// Orc at (0,0) and dwarf at (0,1), so they stand on adjacent tiles.
		board=new Dictionary<Point, PRIVIVAN.Model.Tile>();
		
		board.Add(new Point(0,0), new PRIVIVAN.Model.Tile(0,0,true));
		board.Add(new Point(0,1), new PRIVIVAN.Model.Tile(0,1,true));
			
		orc.data.setPosition(new Point(0,0),board);
		dwarf.data.setPosition(new Point(0,1),board);
		
	}
	
	void Update ()
	{
		if( Input.GetMouseButtonDown(1) ) 
		{
			mo.enabled=!mo.enabled;	
		}

		float sw=Input.GetAxis("Mouse ScrollWheel");
		
		if( (sw!=0) && mo.enabled)
		{
			// Example: distance 3 with a wheel step of 0.1 gives 2.7, always kept within 1 to 5.
			mo.distance=Mathf.Clamp(mo.distance- (sw*3), 1f, 5f);
		}
		
	}
	
	
	/// <summary>
	/// The dwarf always attacks the orc. An unrecognized button name keeps the previous
	/// attackResponse.
	/// </summary>
	void executeAttack(GameObject sender)
	{
		currentTarget=orc;
		currentAttacker=dwarf;
		
		if(sender.name=="athit")
		{
		attackResponse="hit";
		}
		else if (sender.name=="atblock")
		{
		attackResponse="block";
		}
		else if (sender.name=="atblockdie")
		{
		attackResponse="blockHitDie";
		}
		else if (sender.name=="atblockhit")
		{
		attackResponse="blockHit";
		}
		else if (sender.name=="atmiss")
		{
		attackResponse="none";
		}
		
		
		atready=false;
		currentAttacker.turnTowards(currentTarget.data.position,0);
		
		// A miss leaves the defender idle and marked ready, so only the attacker turns.
		if( attackResponse!="none" )
		{
		defready=false;
		currentTarget.turnTowards(currentAttacker.data.position,0);
		}
		else
		{
		defready=true;
		}
		
	}
	
	
	
	
	private void OnTimeSliderChange(float newval)
	{
	// Example: a value of 0.5 gives normal speed 1. Results are clamped to 0.02–2, so the game
	// never fully stops.
	Time.timeScale=Mathf.Clamp( ((newval*2)),0.02f,2f);
	}
	
}
