/*
 * Base for recorded game events: it keeps the faction that caused the event and offers helpers
 * that wrap text in Unity rich-text colour tags. Colours come from three arrays on
 * GameState.currentGameState.gc, one each for side, faction and unit type. Each array is indexed
 * by the enum's integer value. Subclasses override ToString to build a sentence from these
 * coloured names plus plain map-area text.
 */
using UnityEngine;

public abstract class BaseEvent
{
    public Defines.Faction sourceFaction;

    public BaseEvent() { }

    public BaseEvent(Defines.Faction sourceFaction)
    {
        this.sourceFaction = sourceFaction;
    }

    /// <summary>
    /// Falls through to object.ToString, so a subclass that does not override it renders as its
    /// type name.
    /// </summary>
    public override string ToString()
    {
        return base.ToString();
    }

    /// <summary>
    /// Casts the enum to int to index the array, so the array order must match the enum's declared
    /// order.
    /// </summary>
    public Color GetColorBySide(Defines.Side side)
    {
        return GameState.currentGameState.gc.sideHistoryColors[(int)side];
    }
    public Color GetColorByFaction(Defines.Faction faction)
    {
        return GameState.currentGameState.gc.factionHistoryColors[(int)faction];
    }
    public Color GetColorByUnitType(Defines.UnitType unitType)
    {
        return GameState.currentGameState.gc.unitTypeHistoryColors[(int)unitType];
    }

    public string GetColoredSideName(Defines.Side side)
    {
        return GetColoredSideString(side, side.ToString().ToWords());
    }

    public string GetColoredFactionName(Defines.Faction faction)
    {
        return GetColoredFactionString(faction, faction.ToString().ToWords());
    }

    public string GetColoredUnitTypeName(Defines.UnitType unitType)
    {
        return GetColoredUnitTypeString(unitType, unitType.ToString().ToWords());
    }

    public string GetColoredSideString(Defines.Side side, string str)
    {
        // ToHtmlStringRGBA gives eight hex digits without a hash, so opaque red becomes
        // "<color=#FF0000FF>" + str + "</color>".
        return "<color=#" + ColorUtility.ToHtmlStringRGBA(GetColorBySide(side)) + ">" + str + "</color>";
    }

    public string GetColoredFactionString(Defines.Faction faction, string str)
    {
        return "<color=#" + ColorUtility.ToHtmlStringRGBA(GetColorByFaction(faction)) + ">" + str + "</color>";
    }

    public string GetColoredUnitTypeString(Defines.UnitType unitType, string str)
    {
        return "<color=#" + ColorUtility.ToHtmlStringRGBA(GetColorByUnitType(unitType)) + ">" + str + "</color>";
    }

}
