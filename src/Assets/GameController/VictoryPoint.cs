/*
 * Serializable record pairing a map area name with an integer value.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public class VictoryPoint {
	public string mapArea;
	public int value;
}
