/*
 * Plain holder of public integer, PRIVIVANTime, float and string fields.
 */
using UnityEngine;
using System;
using PRIVIVAN.Model;

public class GeneralState  {
	public Int32 val;
	public PRIVIVANTime time;
	public float fval;
	public string sval;
}
