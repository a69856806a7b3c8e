/// <summary>
/// Saves and restores the whole game state: scenario, players, turn order, phase and round, colony
/// counts, multiplayer flags, the event log and per-side stats, all in one fixed sequence that Read
/// mirrors field by field. The events come in many types, so each one is written with its runtime
/// type name first, and Read switches on that name to choose the concrete type to read.
/// Read(reader) builds a new GameState, fills it through Read(reader, c), and only then calls Init.
/// </summary>
public class ES2UserType_GameState : ES2Type
{
	public ES2UserType_GameState() : base(typeof(GameState)){}

	public override void Write(object obj, ES2Writer writer)
	{
		GameState instance = (GameState)obj;
		writer.Write(instance.scenario);
        writer.Write(instance.players);
        writer.Write(instance.playerOrder);
        writer.Write(instance.lastPlayerOrderIndex);
        writer.Write(instance.playerOrderIndex);
        writer.Write(instance.currentPhase);
        writer.Write(instance.round);
        writer.Write(instance.colonyCountValue);
        writer.Write(instance.isMultiplayer);
        writer.Write(instance.mpFirstSide);
        writer.Write(instance.mpCurrentSide);
        writer.Write(instance.mpGameEnded);

        // The count comes first so Read knows how many name-plus-event pairs follow; for example,
        // 3 events write the count 3 and then three pairs.
        writer.Write(instance.events.Count);
        for (int i = 0; i < instance.events.Count; i++)
        {
            // The switch in Read compares against bare class names such as "BattleHitEvent", so
            // this string must equal one of those cases for the event to load again.
            writer.Write(instance.events[i].GetType().ToString());
            writer.Write(instance.events[i]);
        }

        // Stats are stored as two dictionaries, American first and then British, and Read assigns
        // them back to the same keys in that order.
        writer.Write(instance.stats[Defines.Side.American]);
        writer.Write(instance.stats[Defines.Side.British]);
    }

	public override object Read(ES2Reader reader)
	{
		GameState instance = new GameState();
        Read(reader, instance);
        // Init runs only after every field, including the events and stats, has been read.
        instance.Init();
        return instance;
	}

	public override void Read(ES2Reader reader, object c) 
    {        
		GameState instance = (GameState)c;
        instance.scenario = reader.Read<Scenario>();
        instance.players = reader.ReadArray<Player>();

        instance.playerOrder = reader.ReadList<Defines.Faction>();
        instance.lastPlayerOrderIndex = reader.Read<int>();
        instance.playerOrderIndex = reader.Read<int>();

        instance.currentPhase = reader.Read<Defines.Phase>();
        instance.round = reader.Read<int>();

        instance.colonyCountValue = reader.ReadArray<int>();

        instance.isMultiplayer = reader.Read<bool>();
        instance.mpFirstSide = reader.Read<Defines.Side>();
        instance.mpCurrentSide = reader.Read<Defines.Side>();
        instance.mpGameEnded = reader.Read<bool>();

        // The count comes from the stream; a count of zero skips the loop and leaves events as the
        // new GameState holds it.
        int eventCount = reader.Read<int>();
        for (int i = 0; i < eventCount; i++)
        {
            string eventType = reader.Read<string>();
            // Each stored name must match one of these cases for its event to be added to events,
            // and the order of events in the list follows the order in the stream.
            switch (eventType)
            {
                case "UseCardEvent":
                    instance.events.Add(reader.Read<UseCardEvent>());
                    break;
                case "MoveArmyEvent":
                    instance.events.Add(reader.Read<MoveArmyEvent>());
                    break;
                case "UnitPlacedEvent":
                    instance.events.Add(reader.Read<UnitPlacedEvent>());
                    break;
                case "UnitReplacedEvent":
                    instance.events.Add(reader.Read<UnitReplacedEvent>());
                    break;
                case "BattleEvent":
                    instance.events.Add(reader.Read<BattleEvent>());
                    break;
                case "BattleDiceResultEvent":
                    instance.events.Add(reader.Read<BattleDiceResultEvent>());
                    break;
                case "BattleCommandDecisionEvent":
                    instance.events.Add(reader.Read<BattleCommandDecisionEvent>());
                    break;
                case "BattleHitEvent":
                    instance.events.Add(reader.Read<BattleHitEvent>());
                    break;
                case "BattleFleeEvent":
                    instance.events.Add(reader.Read<BattleFleeEvent>());
                    break;
                case "BattleResultEvent":
                    instance.events.Add(reader.Read<BattleResultEvent>());
                    break;
                case "RedistributeEvent":
                    instance.events.Add(reader.Read<RedistributeEvent>());
                    break;
                case "BattleFleeingUnitReplacedEvent":
                    instance.events.Add(reader.Read<BattleFleeingUnitReplacedEvent>());
                    break;
                case "BattleIgnoredFleeEvent":
                    instance.events.Add(reader.Read<BattleIgnoredFleeEvent>());
                    break;
                case "BattleFreeAttackEvent":
                    instance.events.Add(reader.Read<BattleFreeAttackEvent>());
                    break;
                case "GameResultEvent":
                    instance.events.Add(reader.Read<GameResultEvent>());
                    break; 
            }
        }

        // This assigns into instance.stats by side, so the dictionary itself must already exist on
        // the GameState being filled.
        instance.stats[Defines.Side.American] = reader.ReadDictionary<Defines.Stat, int>();
        instance.stats[Defines.Side.British] = reader.ReadDictionary<Defines.Stat, int>();
	}
}
