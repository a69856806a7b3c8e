/// <summary>
/// Records a faction placing count units of one type in a map area and renders "faction placed N x
/// type in area". The count is printed exactly as given.
/// </summary>
public class UnitPlacedEvent : BaseEvent
{
    public Defines.UnitType unitType;
    public int count;
    public MapArea mapArea;

    public UnitPlacedEvent(Defines.Faction sourceFaction, Defines.UnitType unitType, int count, MapArea mapArea) : base(sourceFaction)
    {
        this.unitType = unitType;
        this.count = count;
        this.mapArea = mapArea;
    }

    public override string ToString()
    {
        return GetColoredFactionName(sourceFaction) + " placed " + count + " x " + GetColoredUnitTypeName(unitType) + " in " + mapArea.ToString().ToWords();
    }

}
