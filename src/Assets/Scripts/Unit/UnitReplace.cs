/*
 * Pairs an existing map unit with the map unit that replaces it.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;

[Serializable]
public class UnitReplace
{
	public MapUnit oldUnit;
	public MapUnit newUnit;
}
