/*
 * A map unit, a target map area name and an addFled flag; ToString defers to the unit.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;

[Serializable]
public class UnitSpawn
{
	public MapUnit mapUnit;
	public string mapArea; 
	public bool addFled;

	public override string ToString()
	{
		return mapUnit.ToString();
	}
}
