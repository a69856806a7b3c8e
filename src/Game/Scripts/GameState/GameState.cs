/*
 * Holds the state of a match, including players, the faction order for the round, the current
 * phase, colony control, flags, stats and the event log, and it drives the flow of rounds. Init
 * must run first, because it binds the scoreboard labels, the GameController and the four phase
 * components. EndGameRound scores the round, checks for victory, advances the round, builds a new
 * faction order and then calls SetupCurrentPhase, which hands control to the phase component
 * looked up in phaseLookup. Scoring fills colonyCountValue and its labels either by colony control
 * or by victory points, and EndGame compares those values to pick the winner.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using DG.Tweening;

[System.Serializable]
public class GameState
{
    public static GameState currentGameState;
    public static bool mainMenuSceneLoaded = false;

    public GameController gc;

    public string scenarioXMLName;
    public Scenario scenario;
    public Player[] players;
    public List<Defines.Faction> playerOrder;
    /// <summary>
    /// Indexes playerOrder to give the faction currently acting. lastPlayerOrderIndex remembers the
    /// index that was last set up, so the once-per-faction steps in SetupCurrentPhase run only when
    /// the faction changes; -1 forces them to run.
    /// </summary>
    public int playerOrderIndex;
    public int lastPlayerOrderIndex = -1;
    /// <summary>
    /// Starts at -1, so the first EndGameRound call raises it to 0 before the order is built.
    /// </summary>
    public int round = -1;
    public Defines.Phase currentPhase;

    public List<Defines.StatusEffect> activeStatusEffects = new List<Defines.StatusEffect>();

    public Dictionary<Defines.Phase, BasePhase> phaseLookup = new Dictionary<Defines.Phase, BasePhase>();
    public Dictionary<Defines.Colony, Defines.Side> colonyControl = new Dictionary<Defines.Colony, Defines.Side>();
    /// <summary>
    /// Indexed by (int)Side. It holds colonies controlled or victory points, depending on how the
    /// scenario scores.
    /// </summary>
    public int[] colonyCountValue = new int[Enum.GetNames(typeof(Defines.Side)).Length];

    public List<BaseEvent> events = new List<BaseEvent>();

    public Dictionary<Defines.Colony, FlagData> flagByColony = new Dictionary<Defines.Colony, FlagData>();
    public Dictionary<MapArea, FlagData> flagByMapArea = new Dictionary<MapArea, FlagData>();

    /// <summary>
    /// Init creates entries only for American and British.
    /// </summary>
    public Dictionary<Defines.Side, Dictionary<Defines.Stat, int>> stats = new Dictionary<Defines.Side, Dictionary<Defines.Stat, int>>();

    // Multiplayer
    public bool isMultiplayer = false;
    /// <summary>
    /// In multiplayer, mpFirstSide fixes which side opens round 0. mpCurrentSide records the side
    /// the turn was last handed to, and a change in it triggers SendMultiplayerTurn.
    /// </summary>
    public Defines.Side mpFirstSide = Defines.Side.None;
    public Defines.Side mpCurrentSide = Defines.Side.None;
    public bool mpGameEnded = false;

    /// <summary>
    /// Static, so every GameState writes to the same two scoreboard labels.
    /// </summary>
    public static Text[] colonyCountText = new Text[Enum.GetNames(typeof(Defines.Side)).Length];

    public void Init()
    {
        // GameObject.Find returns null when no object has that name, and the following
        // GetComponent call then throws, so these scene objects must exist before Init runs.
        colonyCountText[(int)Defines.Side.American] = GameObject.Find("AmericanColonyCount").GetComponent<Text>();
        colonyCountText[(int)Defines.Side.British] = GameObject.Find("BritishColonyCount").GetComponent<Text>();

        gc = GameObject.Find(GameController.gameObjectName).GetComponent<GameController>();

        // All four phases are components on the one "Phases" object. Each is given this state
        // through Init before any phase is set up.
        phaseLookup[Defines.Phase.AdditionalUnits] = GameObject.Find("Phases").GetComponent<AdditionalUnitsPhase>();
        phaseLookup[Defines.Phase.AdditionalUnits].Init(this);

        phaseLookup[Defines.Phase.Reinforcements] = GameObject.Find("Phases").GetComponent<ReinforcementsPhase>();
        phaseLookup[Defines.Phase.Reinforcements].Init(this);

        phaseLookup[Defines.Phase.Movement] = GameObject.Find("Phases").GetComponent<MovementPhase>();
        phaseLookup[Defines.Phase.Movement].Init(this);

        phaseLookup[Defines.Phase.Battle] = GameObject.Find("Phases").GetComponent<BattlePhase>();
        phaseLookup[Defines.Phase.Battle].Init(this);

        // Guarded so that calling Init on a state that already holds stats does not wipe them.
        if (!stats.ContainsKey(Defines.Side.American))
        {
            stats[Defines.Side.American] = new Dictionary<Defines.Stat, int>();
            stats[Defines.Side.British] = new Dictionary<Defines.Stat, int>();
        }

    }

    /// <summary>
    /// The first change to a stat becomes its value; later changes add to it. For example, +3 then
    /// -1 gives 2. Sides without an inner dictionary, which is any side other than American or
    /// British, make stats[side] throw KeyNotFoundException.
    /// </summary>
    public void AdjustStat(Defines.Side side, Defines.Stat stat, int change)
    {
        if (stats[side].ContainsKey(stat))
        {
            stats[side][stat] += change;
        }
        else
        {
            stats[side].Add(stat, change);
        }
    }

    /*
     *
     *  Called at the very end game round, after all factions have taken their turn
     * 
     */

    public void EndGameRound()
    {
        // Control is recomputed before the victory check so that EndGame reads current counts.
        // Victory-point totals are instead kept current by CheckVictoryPointCapture.
        if (scenario.victoryType == Defines.VictoryType.ColonyControl)
        {
            UpdateColonyControl();
        }

        if (CheckVictoryConditions())
        {
            return;
        }

        // When the check above ends the game, the method returns before this line, so round stays
        // at the round just finished.
        round++;

        // In single player, when the scenario has no additional units, round 0 is skipped. The
        // stockpile is created and round becomes 1, so the code below shuffles all factions and
        // starts at Reinforcements.
        if (round == 0 && !isMultiplayer && scenario.additionalUnits.Count == 0)
        {
            ((AdditionalUnitsPhase)phaseLookup[Defines.Phase.AdditionalUnits]).CreateReinforcementStockpile();
            UpdateTruceIndicators();

            round++;
        }
        gc.turnCounterController.Clear();

        // Faction values are cast from 0 up to this count minus 1.
        int factionCount = Enum.GetNames(typeof(Defines.Faction)).Length;
        this.playerOrder = new List<Defines.Faction>();

        // Create cached order at the beginning of each round
        if (round == 0)
        {
            UpdateTruceIndicators();

            // Random.Range with ints excludes the upper bound, so the Side with value 0 or 1 is
            // picked. Any side other than American puts the British block first below.
            Defines.Side firstSide = (Defines.Side)UnityEngine.Random.Range(0, 2);

            if (isMultiplayer)
            {
                firstSide = mpFirstSide;
            }

            List<Defines.Faction> americanOrder = new List<Defines.Faction>();
            List<Defines.Faction> britishOrder = new List<Defines.Faction>();

            int o = UnityEngine.Random.Range(0, 2);
            if (o == 0)
            {
                americanOrder.Add(Defines.Faction.ContinentalArmy);
                americanOrder.Add(Defines.Faction.PatriotMilitia);
            }
            else
            {
                americanOrder.Add(Defines.Faction.PatriotMilitia);
                americanOrder.Add(Defines.Faction.ContinentalArmy);
            }

            o = UnityEngine.Random.Range(0, 2);
            if (o == 0)
            {
                britishOrder.Add(Defines.Faction.BritishRegulars);
                britishOrder.Add(Defines.Faction.LoyalistMilitia);
            }
            else
            {
                britishOrder.Add(Defines.Faction.LoyalistMilitia);
                britishOrder.Add(Defines.Faction.BritishRegulars);
            }

            if (firstSide == Defines.Side.American)
            {
                this.playerOrder.AddRange(americanOrder);
                this.playerOrder.AddRange(britishOrder);
            }
            else
            {
                this.playerOrder.AddRange(britishOrder);
                this.playerOrder.AddRange(americanOrder);
            }

        }
        else
        {
            // In later rounds all factions are shuffled together, so factions of the same side may
            // act back to back.
            for (int faction = 0; faction < factionCount; faction++)
            {
                this.playerOrder.Add((Defines.Faction)faction);
            }

            this.playerOrder.Shuffle();
        }
        if (round == 0)
        {
            currentPhase = Defines.Phase.AdditionalUnits;
        }
        else
        {
            currentPhase = Defines.Phase.Reinforcements;
        }
        this.playerOrderIndex = 0;

        gc.roundText.text = "Round: " + round;



        // Reset so the first faction of the new round gets its once-per-faction setup even when
        // playerOrderIndex was already 0.
        lastPlayerOrderIndex = -1;
        SetupCurrentPhase(true);
    }

    /// <summary>
    /// In multiplayer, once the game has ended, this routes back to EndGameRound. When the acting
    /// player's side differs from mpCurrentSide, it records the new side, sends the turn and
    /// returns without setting up the phase. Otherwise it refreshes the faction and phase UI and
    /// calls SetupPhase on the current phase component.
    /// </summary>
    public void SetupCurrentPhase(bool updatePhase)
    {
        Player currentPlayer = GetCurrentPlayer();
        if (isMultiplayer && mpGameEnded)
        {
            EndGameRound();
            return;
        }

        if (isMultiplayer && currentPlayer.side != mpCurrentSide)
        {
            mpCurrentSide = currentPlayer.side;
            gc.SendMultiplayerTurn(false);
            return;
        }

        gc.playerInfoPanel.SetActive(true);
        gc.endPhaseButton.interactable = false;

        

        // These steps run once each time the acting faction changes: reset the camera, capture
        // neutral victory-point areas for the new faction, and show the faction-change button to
        // human players.
        if (playerOrderIndex != lastPlayerOrderIndex)
        {
            gc.cameraController.ResetPosition();

            if (scenario.victoryType == Defines.VictoryType.VictoryPoints)
            {
                CheckVictoryPointCapture(GetCurrentPlayer().faction);
            }
            if (!currentPlayer.isAI)
            {
                gc.factionChangeButton.SetActive(true);
                gc.factionChangeButton.transform.FindChild("FactionNameText").GetComponent<Text>().text = playerOrder[playerOrderIndex].ToString().ToWords();
            }
        }
        lastPlayerOrderIndex = playerOrderIndex;

        gc.factionText.text = playerOrder[playerOrderIndex].ToString().ToWords();
        // The cast from Faction to UnitType for the colour lookup relies on the two enums sharing
        // numeric values for these members.
        gc.factionCube.color = GameController.colorByUnitType[(Defines.UnitType)playerOrder[playerOrderIndex]];
        gc.turnCounterController.SetTurnImage(playerOrderIndex, playerOrder[playerOrderIndex]);
        
        // The phase's enum value indexes phaseImages.
        gc.phaseImage.sprite = gc.phaseImages[(int)currentPhase];
        gc.SetHelpText(string.Empty, string.Empty);

        phaseLookup[currentPhase].SetupPhase(updatePhase);
    }

    /// <summary>
    /// players is indexed by faction value. Returns null before any order exists or when the index
    /// is outside the order; for example, an index equal to playerOrder.Count returns null.
    /// </summary>
    public Player GetCurrentPlayer()
    {
        if (playerOrder == null)
        {
            return null;
        }
        else if (playerOrderIndex < 0 || playerOrderIndex >= playerOrder.Count)
        {
            return null;
        }
        return players[(int)playerOrder[playerOrderIndex]];
    }

    /// <summary>
    /// Returns true only when both factions of the side are AI.
    /// </summary>
    public bool IsSideAIControlled(Defines.Side side)
    {
        if (side == Defines.Side.American)
        {
            return players[(int)Defines.Faction.ContinentalArmy].isAI && players[(int)Defines.Faction.PatriotMilitia].isAI;
        }
        return players[(int)Defines.Faction.BritishRegulars].isAI && players[(int)Defines.Faction.LoyalistMilitia].isAI;
    }

    /// <summary>
    /// Sums victoryPoints over the areas each side controls, ignores neutral areas, and writes the
    /// totals to the labels and to colonyCountValue. For example, American areas worth 2 and 3 give
    /// 5.
    /// </summary>
    public void UpdateVictoryPoints()
    {
        gc.toggleColonyViewButtonImage.transform.parent.gameObject.GetComponent<Button>().interactable = false; // Don't allow clicking the button twice
        int americanVictoryPoints = 0;
        int britishVictoryPoints = 0;
        List<MapArea> mapAreas = gc.GetMapAreas();
        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea mapArea = mapAreas[i];
            if (mapArea.controlledBy == Defines.Side.American)
            {
                americanVictoryPoints += mapArea.victoryPoints;
            }
            else if (mapArea.controlledBy == Defines.Side.British)
            {
                britishVictoryPoints += mapArea.victoryPoints;
            }
        }
        colonyCountText[(int)(Defines.Side.American)].text = americanVictoryPoints.ToString();
        colonyCountText[(int)(Defines.Side.British)].text = britishVictoryPoints.ToString();

        colonyCountValue[(int)(Defines.Side.American)] = americanVictoryPoints;
        colonyCountValue[(int)(Defines.Side.British)] = britishVictoryPoints;
    }

    public void CheckVictoryPointNeutral()
    {
        List<MapArea> mapAreas = gc.GetMapAreas();
        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea mapArea = mapAreas[i];
            // Only victory-point areas held by a side are checked. An area stays with its holder
            // when the holder still has units there or when the opposing side has none. Otherwise,
            // it turns neutral if it is empty or if only the other side is present. For example, a
            // British-held area with 2 American units and no British units becomes neutral.
            if (mapArea.victoryPoints > 0 && mapArea.controlledBy != Defines.Side.Neutral)
            {
                if (mapArea.mapUnits.Count > 0)
                {
                    if (mapArea.GetUnitTypeCount(mapArea.controlledBy) > 0 || mapArea.GetUnitTypeCount((mapArea.controlledBy == Defines.Side.American ? Defines.Side.British : Defines.Side.American)) <= 0)
                    {
                        continue;
                    }
                }
                mapArea.controlledBy = Defines.Side.Neutral;
            }

        }
        UpdateVictoryPoints();
    }

    /// <summary>
    /// Neutral victory-point areas holding units of this faction pass to the faction's side. Held
    /// areas are never taken over directly; they must first turn neutral through
    /// CheckVictoryPointNeutral. flagByMapArea must hold a flag for every captured area, or the
    /// indexer throws.
    /// </summary>
    public void CheckVictoryPointCapture(Defines.Faction faction)
    {
        List<MapArea> mapAreas = gc.GetMapAreas();
        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea mapArea = mapAreas[i];
            if (mapArea.victoryPoints > 0 && mapArea.controlledBy == Defines.Side.Neutral && mapArea.GetUnitTypeCount((Defines.UnitType)faction) > 0)
            {
                Defines.Side side = GameController.sideByFaction[faction];
                mapArea.controlledBy = side;

                Debug.Log("Setting flag for -> " + mapArea);
                flagByMapArea[mapArea].SetSide(side);
                
            }
        }
        UpdateVictoryPoints();
    }

    /// <summary>
    /// For each colony, unit counts are summed over its areas. American strength counts
    /// ContinentalArmy, PatriotMilitia and French units, and British strength counts
    /// BritishRegulars, LoyalistMilitia and Hessians. A side controls the colony only when it alone
    /// has units there; otherwise the colony is neutral. Every colony needs an entry in
    /// flagByColony.
    /// </summary>
    public void UpdateColonyControl()
    {
        int americanControl = 0;
        int britishControl = 0;

        List<MapArea> mapAreas = gc.GetMapAreas();

        // Colony values are walked from 0 up to the enum's name count minus 1.
        for (int i = 0; i < Enum.GetNames(typeof(Defines.Colony)).Length; i++)
        {
            int americanForceStrength = 0;
            int britishForceStrength = 0;

            for (int j = 0; j < mapAreas.Count; j++)
            {
                MapArea ma = mapAreas[j];
                if (ma.colony == (Defines.Colony)i)
                {
                    int americanUnitCount = 0;
                    int britishUnitCount = 0;
                    int nativeUnitCount = 0;
                    
                    americanUnitCount += ma.GetUnitTypeCount(Defines.UnitType.ContinentalArmy);
                    americanUnitCount += ma.GetUnitTypeCount(Defines.UnitType.PatriotMilitia);
                    americanUnitCount += ma.GetUnitTypeCount(Defines.UnitType.French);

                    britishUnitCount += ma.GetUnitTypeCount(Defines.UnitType.BritishRegulars);
                    britishUnitCount += ma.GetUnitTypeCount(Defines.UnitType.LoyalistMilitia);
                    britishUnitCount += ma.GetUnitTypeCount(Defines.UnitType.Hessians);

                    nativeUnitCount += ma.GetUnitTypeCount(Defines.UnitType.NativeAmericans);

                    americanForceStrength += americanUnitCount;
                    britishForceStrength += britishUnitCount;

                    // Hostile Native control
                    if (nativeUnitCount > 0 && britishUnitCount == 0 && americanUnitCount == 0)
                    {
                        americanForceStrength = 0;
                        britishForceStrength = 0;
                        break;
                    }

                }
            }

            Defines.Colony colony = (Defines.Colony)i;

            if (britishForceStrength == 0 && americanForceStrength > 0)
            {
                colonyControl[colony] = Defines.Side.American;
                flagByColony[colony].SetSide(Defines.Side.American);
                americanControl++;
            }
            else if (britishForceStrength > 0 && americanForceStrength == 0)
            {
                colonyControl[colony] = Defines.Side.British;
                flagByColony[colony].SetSide(Defines.Side.British);
                britishControl++;
            }
            else
            {
                colonyControl[colony] = Defines.Side.Neutral;
                flagByColony[colony].SetSide(Defines.Side.Neutral);
            }
        }

        colonyCountText[(int)(Defines.Side.American)].text = americanControl.ToString();
        colonyCountText[(int)(Defines.Side.British)].text = britishControl.ToString();

        colonyCountValue[(int)(Defines.Side.American)] = americanControl;
        colonyCountValue[(int)(Defines.Side.British)] = britishControl;
    }

    /// <summary>
    /// Reaching gameMaxTurn always ends the game. Fixed games end exactly at gameEndTurn. Normal
    /// games end from gameEndTurn onward once two players of one side have played a truce card; for
    /// example, in round 8 with gameEndTurn 6 and both British truce cards played, the game ends.
    /// round is still the round just finished here.
    /// </summary>
    public bool CheckVictoryConditions()
    {
        bool gameEnded = false;

        // If we're at the very last turn then game end
        if (round >= scenario.gameMaxTurn)
        {
            gameEnded = true;
        }
        // If the game ends at a fixed rounddefined
        else if (scenario.gameEndType == Defines.GameEndType.Fixed)
        {
            if (round == scenario.gameEndTurn)
            {
                gameEnded = true;
            }
        }
        else if (scenario.gameEndType == Defines.GameEndType.Normal)
        {
            // Normal game end (2 sides play Truce cards) is only checked after the defined gameEndTurn
            if (round >= scenario.gameEndTurn)
            {
                int americanTruceCount = 0;
                int britishTruceCount = 0;
                gameEnded = false;
                for (int i = 0; i < players.Length; i++)
                {
                    Player p = players[i];
                    if (p.truceCardPlayed)
                    {
                        if (p.side == Defines.Side.American)
                        {
                            americanTruceCount++;
                        }
                        else if (p.side == Defines.Side.British)
                        {
                            britishTruceCount++;
                        }
                    }
                    // Sits inside the loop but only ever sets the flag to true, so the result is
                    // the same as checking once after the loop.
                    if (americanTruceCount >= 2 || britishTruceCount >= 2)
                    {
                        gameEnded = true;
                    }
                }
            }
        }

        if (gameEnded)
        {
            EndGame();
        }

        return gameEnded;
    }

    /// <summary>
    /// Locks the UI, flips mpCurrentSide to the other side while keeping the old value as localSide
    /// for the achievement checks, and, in multiplayer, sends a final turn. It then shows the game
    /// over panel, logs the result, and names the side with the higher count as winner; a tie has
    /// no winner.
    /// </summary>
    public void EndGame()
    {
        // Lock UI in place
        gc.endPhaseButton.interactable = false;
        gc.endPhaseButtonGlow.SetActive(false);

        gc.UndoEnabled(false);

        var localSide = mpCurrentSide;
        mpCurrentSide = (mpCurrentSide == Defines.Side.British ? Defines.Side.American : Defines.Side.British);
        mpGameEnded = true;

        if (isMultiplayer)
        {
            gc.SendMultiplayerTurn(true);
        }

        gc.playerInfoPanel.SetActive(false);


        GameObject gameOverPanel = gc.gameOverPanel;
        GameOverPanelController gopc = gameOverPanel.GetComponent<GameOverPanelController>();
        gopc.Init(this);

        gameOverPanel.SetActive(true);

        int americanColonyCount = colonyCountValue[(int)(Defines.Side.American)];
        int britishColonyCount = colonyCountValue[(int)(Defines.Side.British)];

        // The result event is always attributed to ContinentalArmy and carries both sides' counts.
        AddEvent(new GameResultEvent(Defines.Faction.ContinentalArmy, americanColonyCount, britishColonyCount));

        bool americanWin = false;
        bool britishWin = false;
        if (americanColonyCount > britishColonyCount)
        {
            americanWin = true;
        }
        else if (britishColonyCount > americanColonyCount)
        {
            britishWin = true;
        }

        if (isMultiplayer)
        {
            if (localSide == Defines.Side.American && americanWin)
            {
                AchievementManager.Unlock(AchievementManager.multiplayerWin);
            }
            else if (localSide == Defines.Side.British && britishWin)
            {
                AchievementManager.Unlock(AchievementManager.multiplayerWin);
            }
        }
        else
        {
            // The side of the first human player in the players array; null when every player is
            // AI.
            Defines.Side? nonAISide = null;
            for (int i = 0; i < players.Length; i++)
            {
                if (!players[i].isAI)
                {
                    nonAISide = players[i].side;
                    break;
                }
            }
            // Only unlock achievement if its a 1v1
            if (nonAISide != null && scenario.name == "1775 Campaign Scenario")
            {
                if (americanWin)
                {
                    if (nonAISide == Defines.Side.American)
                    {
                        // Make sure both british players are AI
                        bool bothBritishPlayersAreAI = true;
                        for (int i = 0; i < players.Length; i++)
                        {
                            Player p = players[i];
                            if (p.side == Defines.Side.British)
                            {
                                if (!p.isAI)
                                {
                                    bothBritishPlayersAreAI = false;
                                    break;
                                }
                            }
                        }
                        if (bothBritishPlayersAreAI)
                        {
                            AchievementManager.Unlock(AchievementManager.americanWin);
                        }
                    }
                }
                else if (britishWin)
                {
                    if (nonAISide == Defines.Side.British)
                    {
                        // Make sure both american players are AI
                        bool bothAmericanPlayersAreAI = true;
                        for (int i = 0; i < players.Length; i++)
                        {
                            Player p = players[i];
                            if (p.side == Defines.Side.American)
                            {
                                if (!p.isAI)
                                {
                                    bothAmericanPlayersAreAI = false;
                                    break;
                                }
                            }
                        }
                        if (bothAmericanPlayersAreAI)
                        {
                            AchievementManager.Unlock(AchievementManager.britishWin);
                        }
                    }
                }
            }
        }
    }

    public void UpdateStatusEffects()
    {
        // Object.Destroy is deferred until the end of the frame, so childCount stays stable while
        // this loop runs.
        for (int i = 0; i < gc.statusEffectPanel.transform.childCount; i++)
        {
            UnityEngine.Object.Destroy(gc.statusEffectPanel.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < activeStatusEffects.Count; i++)
        {
            GameObject statusEffectGO = Utils.Instantiate2D((GameObject)Resources.Load("Prefabs/UI/StatusEffect"), gc.statusEffectPanel);
            // The effect's enum value indexes the name and info arrays and forms the icon path,
            // for example "Textures/StatusEffects/3".
            int index = (int)activeStatusEffects[i];

            StatusEffectController sfc = statusEffectGO.GetComponentInChildren<StatusEffectController>();

            sfc.nameText.text = StatusEffectController.statusEffectName[index];
            sfc.infoText.text = StatusEffectController.statusEffectInfo[index];
            Texture2D tex = (Texture2D)Resources.Load("Textures/StatusEffects/" + index);
            sfc.iconImage.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }

    public void AddEvent(BaseEvent theEvent) {
        events.Add(theEvent);
        // The history panel is redrawn only while it is visible.
        if (gc.eventHistoryPanel.activeSelf) {
            gc.RefreshEventHistoryPanel();
        }
    }

    public void RemoveEvent(BaseEvent theEvent) {
        events.Remove(theEvent);
        if (gc.eventHistoryPanel.activeSelf) {
            gc.RefreshEventHistoryPanel();
        }
    }

    /// <summary>
    /// Removes the most recent count events. For example, with 5 events and count 2, entries 3 and
    /// 4 go. RemoveRange throws when count is larger than the list.
    /// </summary>
    public void RemoveEvents(int count) {
        events.RemoveRange(events.Count-count, count);
        if (gc.eventHistoryPanel.activeSelf) {
            gc.RefreshEventHistoryPanel();
        }
    }

    /// <summary>
    /// Here "controlled" means a city area holding units of the side; the area's controlledBy field
    /// is not consulted.
    /// </summary>
    public List<MapArea> GetControlledCityList(Defines.Side side)
    {
        List<MapArea> mapAreas = gc.GetMapAreas();
        List<MapArea> cities = new List<MapArea>();

        for (int i = 0; i < mapAreas.Count; i++)
        {
            MapArea ma = mapAreas[i];
            if (ma.hasCity && ma.GetUnitTypeCount(side) > 0)
            {
                cities.Add(ma);
            }
        }

        return cities;
    }

    public void UpdateTruceIndicators()
    {
        for (int i = 0; i < players.Length; i++)
        {
            var player = players[i];

            if (player.truceCardPlayed)
            {
                // The indicators are indexed by faction value.
                gc.truceIndicators[(int)player.faction].SetActive(true);
            }
            else
            {
                gc.truceIndicators[(int)player.faction].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the first faction's AI when that faction is AI-controlled; otherwise it returns the
    /// second faction's ai field whatever its isAI flag says.
    /// </summary>
    public BaseAI GetAIBySide(Defines.Side side)
    {
        if (side == Defines.Side.British)
        {
            if (players[(int)Defines.Faction.BritishRegulars].isAI)
            {
                return players[(int)Defines.Faction.BritishRegulars].ai;
            }
            else
            {
                return players[(int)Defines.Faction.LoyalistMilitia].ai;
            }
        }
        else
        {
            if (players[(int)Defines.Faction.ContinentalArmy].isAI)
            {
                return players[(int)Defines.Faction.ContinentalArmy].ai;
            }
            else
            {
                return players[(int)Defines.Faction.PatriotMilitia].ai;
            }
        }
    }

    public bool IsSideFullyAIControlled(Defines.Side side)
    {
        // Any side other than British is treated as American.
        if (side == Defines.Side.British)
        {
            return players[(int)Defines.Faction.BritishRegulars].isAI && players[(int)Defines.Faction.LoyalistMilitia].isAI;
        }
        else
        {
            return players[(int)Defines.Faction.ContinentalArmy].isAI && players[(int)Defines.Faction.PatriotMilitia].isAI;
        }
    }

}
