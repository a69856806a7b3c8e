/*
 * Pairs a map area name with the list of map units placed in it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class UnitPlacement
{
	public string mapArea;

	[XmlArray("mapUnits"), XmlArrayItem("mapUnit")]
	public List<MapUnit> mapUnits;
}
