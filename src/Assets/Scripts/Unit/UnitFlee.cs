/*
 * Plain data: a side, a unit type, a colony and an amount per area, with no behaviour.
 */
using UnityEngine;
using System.Xml.Serialization;

public class UnitFlee
{
	public Defines.Side side;
	public Defines.UnitType unitType;
	public int amountToLeavePerArea;
	public Defines.Colony colony;
}
