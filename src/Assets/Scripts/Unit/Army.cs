/*
 * Holds map units moving from a source map area toward a target, with a weight and a success
 * chance. It formats them as multi-line text.
 */
using System.Collections.Generic;

[System.Serializable]
public class Army
{
	public List<MapUnit> units = new List<MapUnit>();
	public MapArea sourceMapArea;
	public MapArea targetMapArea;

	public int weight;
	public double successChance;

	public Army()
	{
	}

	public override string ToString()
	{
		string asString = string.Empty;
		asString += "Army Composition" + System.Environment.NewLine;
		for (var i = 0; i < units.Count; i ++) 
		{
			// One line per unit: type, side in parentheses, then count.
			asString += units[i].type + " ( " + units[i].side + " )" + ": " + units[i].count +
					System.Environment.NewLine;
    	}
    	asString += "Source MapArea: " + sourceMapArea + System.Environment.NewLine;
    	asString += "Target MapArea: " + targetMapArea + System.Environment.NewLine;
		return asString;
	}
}
