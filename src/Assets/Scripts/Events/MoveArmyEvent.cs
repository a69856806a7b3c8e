/// <summary>
/// Records an army's move and renders each unit entry as "count x type", separated by commas,
/// between the faction name and the army's source and target areas. It expects the army to hold at
/// least one unit.
/// </summary>
public class MoveArmyEvent : BaseEvent
{
    public Army army;

    public MoveArmyEvent(Defines.Faction sourceFaction, Army army) : base(sourceFaction)
    {
        this.army = army;
    }

    public override string ToString()
    {
        string str = string.Empty;
        for (int i = 0; i < army.units.Count; i++)
        {
            MapUnit mu = army.units[i];
            str += mu.count + " x " + GetColoredUnitTypeName(mu.type) + ", ";
        }
        str = str.Substring(0, str.Length - 2);
        return GetColoredFactionName(sourceFaction) + " moved " + str + " from " + army.sourceMapArea.ToString().ToWords() + " to " + army.targetMapArea.ToString().ToWords();
    }

}
