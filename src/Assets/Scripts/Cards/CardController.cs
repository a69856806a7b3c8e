/*
 * Drives one card's on-screen behaviour. It glides the card between its hand slot and an enlarged
 * active position, shows a faction-coloured glow and tick/cross buttons, passes left clicks to the
 * current player, and applies the card's effect when played. SetMoving captures the card's current
 * transform, and FixedUpdate interpolates it over 0.3 seconds. On arrival at the active position,
 * FixedUpdate shows the matching tutorial, sets isActive and builds the tick and cross. Use fades
 * the card out, counts the play, then writes the card's numbers into the current phase object,
 * which it casts to MovementPhase or ReinforcementsPhase, so the current phase must be the type
 * the card's branch expects or the cast throws.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Defines;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// CardController - handles card functionality
/// </summary>
public class CardController : MonoBehaviour
{
    /// <summary>
    /// Looked up by game object name in Awake; Awake throws if no object with that name exists.
    /// </summary>
    public SpriteManager spriteManager;
    public Card card;

    /// <summary>
    /// Captured once in Awake from the local position, before any move changes it.
    /// </summary>
    public Vector3 originalPosition;
    public Quaternion originalRotation;

    /// <summary>
    /// True while a glow child exists; it also decides whether UpdateTickCrossState adds the tick.
    /// </summary>
    public bool highlighted;

    // variables for animation
    static public Vector3[] cardHandOffsets = new Vector3[3] {new Vector3(0, 20, 0), new Vector3(-75, 5, 0), new Vector3(75, 5, 0)};
    /// <summary>
    /// Indexed by slotId together with cardHandOffsets. Slot 0 sits centred and raised 20 with no
    /// tilt, slot 1 sits 75 left tilted +20 degrees, and slot 2 sits 75 right tilted -20 degrees. A
    /// slotId outside 0 to 2 throws when the card returns to hand.
    /// </summary>
    static public Vector3[] cardHandRotations = new Vector3[3] {new Vector3(0, 0, 0), new Vector3(0, 0, 20), new Vector3(0, 0, -20)};
    static public Vector3[] cardAllyHandOffsets = new Vector3[3] {new Vector3(0, 0, 0), new Vector3(-250, 0, 0), new Vector3(250, 0, 0)};

    /// <summary>
    /// Compared with cardActiveScale, this makes the active card 3.5 times wider and taller (0.42 /
    /// 0.12).
    /// </summary>
    static public Vector3 cardHandScale = new Vector3(0.12f, 0.12f, 0.12f);
    /// <summary>
    /// Anchored position the card moves to when activated, 370 above the anchor.
    /// </summary>
    static public Vector3 cardActiveOffset = new Vector3(0, 370, 0);
    static public Vector3 cardActiveScale = new Vector3(0.42f, 0.42f, 1f);

    private GameObject tickPrefab;
    private GameObject crossPrefab;

    /// <summary>
    /// Hand slot index into cardHandOffsets and cardHandRotations, used when the card returns to
    /// hand.
    /// </summary>
    public int slotId;
    /// <summary>
    /// Stops OnClick from reaching the player, but skipWait is still set.
    /// </summary>
    public bool disableClick;

    /// <summary>
    /// Non-zero while an animation runs; until FixedUpdate resets it, SetMoving ignores new
    /// requests and OnClick ignores clicks.
    /// </summary>
    private int moveDirection = 0; // 0 = none, 1 = to card area, 2 = to hand

    // movement lerping
    private float lerpSpeedInSeconds = 0.3f;
    /// <summary>
    /// Start and end values for the current move, filled by SetMoving and read by FixedUpdate.
    /// </summary>
    private float lerpStartTime;
    private Vector3 lerpStartPosition;
    private Vector3 lerpEndPosition; 
    private Quaternion lerpStartRotation; 
    private Quaternion lerpEndRotation;
    private Vector3 lerpStartScale; 
    private Vector3 lerpEndScale;

    /// <summary>
    /// Button instances parented to the card; null when not shown.
    /// </summary>
    private GameObject tick;
    private GameObject cross;
    /// <summary>
    /// True only between finishing a move to the active position and finishing a move back;
    /// UpdateTickCrossState does nothing while it is false.
    /// </summary>
    private bool isActive;

    /// <summary>
    /// Set by every click, including when disableClick is on; nothing here clears it.
    /// </summary>
    public bool skipWait; // whether the player has indicated the card to be played is clear and to continue (if the card is shown for effect only)

    [Header("Card UI")]
    public TextMeshProUGUI uiTitle;
    public TextMeshProUGUI uiPhase;
    public Image uiBackground;
    public TextMeshProUGUI uiType;
    public TextMeshProUGUI uiUID;
    public RawImage uiArmies;
    public RawImage uiArmies2;
    public TextMeshProUGUI uiMovementValue;
    public TextMeshProUGUI uiFluff;
    public TextMeshProUGUI uiInfo;

    // prefabs
    private GameObject cardGlowPrefab;

    /// <summary>
    /// Current glow instance, present only while highlighted is true.
    /// </summary>
    private GameObject cardGlow;

    /// <summary>
    /// Loads the tick, cross and glow prefabs from Resources once, so later calls only instantiate
    /// them.
    /// </summary>
    void Awake()
    {
        spriteManager = GameObject.Find(SpriteManager.gameObjectName).GetComponent<SpriteManager>();
        originalPosition = gameObject.GetComponent<RectTransform>().localPosition;
        moveDirection = 0;
        tickPrefab = (GameObject) Resources.Load("Prefabs/UI/Tick");
        crossPrefab = (GameObject) Resources.Load("Prefabs/UI/Cross");
        cardGlowPrefab = (GameObject) Resources.Load("Prefabs/Cards/CardGlowPrefab");
        isActive = false;
    }

    public bool IsWaitSkipped()
    {
        return skipWait;
    }

    /// <summary>
    /// Starts an animated move: direction 1 goes to the active position, and any other non-zero
    /// value returns to the hand slot. A zero direction starts nothing, because FixedUpdate skips
    /// while moveDirection is 0.
    /// </summary>
    public void SetMoving(int direction)
    {
        // A call made while a move is running is dropped, not queued.
        if (moveDirection == 0)
        {
            moveDirection = direction;
            // setup lerping parameters
            lerpStartTime = Time.time;
            // Starting from the current transform lets a move begin from wherever the card is,
            // even mid-way.
            lerpStartPosition = gameObject.GetComponent<RectTransform>().anchoredPosition;
            lerpStartRotation = gameObject.GetComponent<RectTransform>().localRotation;
            lerpStartScale = gameObject.GetComponent<RectTransform>().localScale;
            if (moveDirection == 1) 
            {
                lerpEndPosition = cardActiveOffset;
                lerpEndRotation = Quaternion.identity;    
                lerpEndScale = cardActiveScale;    
                
            }
            else
            {
                // return to home
                if (tick != null)
                {
                    // The buttons are removed as the return starts, so they do not travel back
                    // into the hand with the card.
                    Destroy(tick);
                }
                if (cross != null)
                {
                    Destroy(cross);
                }
                // References are cleared straight away because Destroy only takes effect at the
                // end of the frame.
                tick = null;
                cross = null;
                lerpEndPosition = cardHandOffsets[slotId];
                lerpEndRotation = Quaternion.Euler(cardHandRotations[slotId]);
                lerpEndScale = cardHandScale;  
            }
        }
    }

    /// <summary>
    /// Advances the running move each physics step from elapsed time, so the move lasts 0.3 seconds
    /// whatever the step rate.
    /// </summary>
    public void FixedUpdate()
    {
        if (moveDirection != 0)
        {
            float timeSinceLerpStarted = Time.time - lerpStartTime;
            // Example: 0.15 s after the start this is 0.5. On the last step it can pass 1, e.g.
            // 0.32 / 0.3 ≈ 1.07, but Slerp clamps it, so the card lands exactly on the end values.
            float percentageLerpComplete = timeSinceLerpStarted / lerpSpeedInSeconds;
            RectTransform rect = gameObject.GetComponent<RectTransform>();
            // Vector3.Slerp treats the positions as directions from the anchor origin, so the card
            // travels along a curve rather than a straight line.
            rect.anchoredPosition = Vector3.Slerp(lerpStartPosition, lerpEndPosition, percentageLerpComplete);
            rect.localRotation = Quaternion.Slerp(lerpStartRotation, lerpEndRotation, percentageLerpComplete);
            rect.localScale = Vector3.Slerp(lerpStartScale, lerpEndScale, percentageLerpComplete);

            // Completion work runs once, because moveDirection is reset to 0 at the end of this
            // block.
            if (percentageLerpComplete >= 1)
            {
                if (moveDirection == 1)
                {
                    // show tutorial for card
                    if (card.isTruce)
                    {
                        // Truce is tested first, so a truce card shows only the truce tutorial
                        // even if it is also a movement card.
                        TutorialController.Instance.Show(Tutorial.TutorialFlags.TruceCards);
                    }
                    else if (card.type == CardType.Event)
                    {
                        TutorialController.Instance.Show(Tutorial.TutorialFlags.EventCards);
                    }
                    else if (card.type == CardType.Movement)
                    {
                        if (card.subType == CardSubType.LandMovement)
                        {
                            TutorialController.Instance.Show(Tutorial.TutorialFlags.LandMovementCards);
                        }
                        else if (card.subType == CardSubType.BoatMovement)
                        {
                            TutorialController.Instance.Show(Tutorial.TutorialFlags.BoatMovement);
                        }
                        else if (card.subType == CardSubType.WarshipMovement)
                        {
                            TutorialController.Instance.Show(Tutorial.TutorialFlags.WarshipMovement);
                        }
                    }

                    isActive = true; // note: stops tick and cross from being created on deselect if card is skipped, and card not updated (if we only use selectedCardObject)
                    // isActive must be set before this call, since UpdateTickCrossState returns
                    // early while it is false.
                    UpdateTickCrossState();
                }
                else
                {
                    // A finished return clears isActive, so later UpdateTickCrossState calls do
                    // nothing until the card is activated again.
                    isActive = false;
                }
                moveDirection = 0;
            }
        }
    }

    // updates display of tick and cross icons on selected card, called on card play
    public void UpdateTickCrossState()
    {
        // Rebuilds the buttons from scratch: any existing tick and cross are removed, the cross is
        // added 550 to the right, and the tick is added 550 to the left only while the card is
        // highlighted. Nothing happens unless the card has finished moving to the active position.
        if (!isActive)
            return;

        // remove if existing
        if (tick != null)
        {
            Destroy(tick);
        }
        if (cross != null)
        {
            Destroy(cross);
        }
        tick = null;
        cross = null;
        if (highlighted)
        {
            tick = Utils.Instantiate2D(tickPrefab, gameObject);
            tick.GetComponent<RectTransform>().anchoredPosition = new Vector3(-550, 0, 0);
        }
        cross = Utils.Instantiate2D(crossPrefab, gameObject);
        cross.GetComponent<RectTransform>().anchoredPosition = new Vector3(550, 0, 0);
    }

    public void OnClick (BaseEventData data)
    {
        // set skip to true to prevent return on wait for player state - we know we want to skip
        skipWait = true;

        if (disableClick)
            return;

        // The cast assumes the event system passes pointer data, which the button check below
        // needs.
        PointerEventData pointerEvent = (PointerEventData) data;

        // Only left clicks on a card that is not moving are passed on.
        if (moveDirection == 0 && pointerEvent.button == PointerEventData.InputButton.Left)
        {
            // The click is handed to the player whose turn it is, who decides what selecting this
            // card means.
            GameState gs = GameState.currentGameState;
            Player player = gs.GetCurrentPlayer();
            player.OnCardClick(gameObject);
        }
    }

    public void Highlight(bool state)
    {
        // Glow is created only on a change from off to on and destroyed only on a change from on
        // to off, so repeated calls with the same state add or remove nothing.
        if (state)
        {
            if (!highlighted)
            {
                cardGlow = Instantiate(cardGlowPrefab);
                cardGlow.transform.SetParent(gameObject.transform);
                // First sibling renders before the card's other children, so the glow sits behind
                // the card face.
                cardGlow.transform.SetAsFirstSibling();
                RectTransform glowRectTransform = cardGlow.GetComponent<RectTransform>();
                glowRectTransform.localPosition = Vector2.zero;
                // At 1.15 scale the glow is 15 percent larger than the card, so its edge shows
                // around the card.
                glowRectTransform.localScale = new Vector2(1.15f, 1.15f);
                glowRectTransform.localRotation = Quaternion.identity;
                // Colour comes from the card's faction; a faction missing from
                // cardGlowColorByFaction throws here.
                cardGlow.GetComponent<RawImage>().color = GameController.cardGlowColorByFaction[card.faction];
            } 
        }
        else
        {
            if (highlighted)
            {
                Destroy(cardGlow);
            }
        }
        highlighted = state;
    }

    /// <summary>
    /// Coroutine that plays the card; callers must run it with StartCoroutine for the fade and
    /// waits to happen.
    /// </summary>
    public IEnumerator Use()
    {
        GameState gs = GameState.currentGameState;

        // animated fade
        gameObject.GetComponent<CanvasGroup>().DOFade(0, 0.3f);
        // The wait matches the 0.3 s fade, so stats and effects are applied only after the card
        // has faded out.
        yield return new WaitForSeconds(0.3f);
        Player player = gs.GetCurrentPlayer();
        // One play is counted for the current player's side, for every card type, before any
        // effect runs.
        gs.AdjustStat(player.side, Stat.CardsPlayed, 1);

        // unlock achievements
        if (!player.isAI)
        {
            // Specific card UIDs unlock achievements, for human players only.
            if (card.uid == "BR09")
            {
                AchievementManager.Unlock(AchievementManager.wardenOfTheNorth);
            }
            else if (card.uid == "LM09")
            {
                AchievementManager.Unlock(AchievementManager.johnButler);
            }
            else if (card.uid == "CA09")
            {
                AchievementManager.Unlock(AchievementManager.comteDeRochambeau);
            }
            else if (card.uid == "PM10")
            {
                AchievementManager.Unlock(AchievementManager.declarationOfIndependence);
            }
        }

        if (card.type == CardType.Movement)
        {
            // Movement cards need the current phase to be a MovementPhase; any other phase type
            // makes this cast throw.
            MovementPhase movementPhase = ((MovementPhase) gs.phaseLookup[gs.currentPhase]);
            movementPhase.fixedTargetMapArea = null;
            movementPhase.movementArmies = card.movementArmies;
            // The base army count is kept separately, so a later army multiplier scales the card's
            // own amount and not a bonus-adjusted one.
            movementPhase.totalMovementArmies = movementPhase.movementArmies;
            movementPhase.movementCount = card.movementCount;
            // Moving the phase to its army-creation stage hands further handling to MovementPhase.
            movementPhase.stage = MovementPhaseStage.CreateArmy;
            movementPhase.movementCardPicked = true;
            movementPhase.selectedCard = card;
            Player currentPlayer = gs.GetCurrentPlayer();
            if (card.isTruce)
            {
                // Records the truce on the player; otherwise the truce card is handled like any
                // other movement card here.
                currentPlayer.truceCardPlayed = true;
            }
        }
        else if (card.type == CardType.Event)
        {
            // Each event subtype has one handler. Only Spawn is awaited, because it animates and
            // waits, and an unknown subtype does nothing.
            switch(card.subType)
            {
                case CardSubType.ArmyBonus:
                {
                    UseArmyBonus(gs);
                    yield break;
                }

                case CardSubType.MovementBonus:
                {
                    UseMovementBonus(gs);
                    yield break;
                }

                case CardSubType.StatusEffect:
                {
                    UseStatusEffect(gs);
                    yield break;
                }

                case CardSubType.Replace:
                {
                    UseReplace(gs);
                    yield break;
                }

                case CardSubType.Spawn:
                {
                    yield return StartCoroutine(UseSpawn(gs));
                    yield break;
                }

                case CardSubType.Flee:
                {
                    UseFlee(gs);
                    yield break;
                }

                case CardSubType.Redistribute:
                {
                    UseRedistribute(gs);
                    yield break;
                }

                default:
                {
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// Adds armies to the movement already set up by a movement card. A flat bonus takes
    /// precedence, and the multiplier is used only when the bonus is not positive.
    /// </summary>
    private void UseArmyBonus(GameState gs)
    {
        MovementPhase movementPhase = ((MovementPhase) gs.phaseLookup[gs.currentPhase]);
        movementPhase.eventCard = card;

        if (card.armyBonus > 0)
        {
            movementPhase.movementArmies += card.armyBonus;
        }
        else if (card.armyMultiplier > 0)
        {
            // Adds (multiplier - 1) copies of the base count. For example, base 4 with multiplier
            // 3 adds 8, giving 12; with multiplier 1 nothing changes.
            movementPhase.movementArmies += (card.armyMultiplier - 1) * movementPhase.totalMovementArmies;
        }
    }

    private void UseMovementBonus(GameState gs)
    {
        MovementPhase movementPhase = ((MovementPhase) gs.phaseLookup[gs.currentPhase]);
        movementPhase.eventCard = card;
        
        // A zero or negative bonus leaves the movement count unchanged, though eventCard is still
        // recorded.
        if (card.movementBonus > 0)
        {
            movementPhase.movementCount += card.movementBonus;
        }
    }

    private void UseStatusEffect(GameState gs)
    {
        // The effect is stored in the game state's list, then UpdateStatusEffects is called with
        // the new entry already present.
        gs.activeStatusEffects.Add(card.statusEffect);
        gs.UpdateStatusEffects();
    }

    private void UseReplace(GameState gs)
    {
        MovementPhase movementPhase = ((MovementPhase) gs.phaseLookup[gs.currentPhase]);
        movementPhase.eventCard = card;
        // Only the card and stage are set here; the replacement itself is left to the phase.
        movementPhase.stage = MovementPhaseStage.Replace;
    }

    /// <summary>
    /// Spawns the card's units in one of two modes. With allowAnyOccupiedCity, the whole list is
    /// handed to the phase for the player to place. Otherwise, each entry is either queued for
    /// placement or placed directly in its named area, with defender and AI camera animations.
    /// </summary>
    private IEnumerator UseSpawn(GameState gs)
    {
        GameController gc = gs.gc;
        ReinforcementsPhase reinforcementsPhase = ((ReinforcementsPhase) gs.phaseLookup[gs.currentPhase]);
        reinforcementsPhase.eventCard = card;
        // Counts the UnitPlacedEvents this card adds below.
        reinforcementsPhase.undoEventCount = 0;

        if (card.allowAnyOccupiedCity)
        {
            reinforcementsPhase.stage = ReinforcementsPhaseStage.Spawn;
            // A new list is made so the phase can change its list without altering the card's own
            // array.
            reinforcementsPhase.spawnUnitList = new List<UnitSpawn>(card.unitSpawnList);
            reinforcementsPhase.spawnUnitListIndex = 0;
        }
        else
        {
            reinforcementsPhase.spawnUnitList = new List<UnitSpawn>();
            reinforcementsPhase.spawnUnitListIndex = 0;
            UnitSpawn newUnitSpawn = null;

            // Cleared before the loop so it holds only this card's fled units.
            reinforcementsPhase.spawnUndoFledAdded.Clear();

            for (int i = 0; i < card.unitSpawnList.Length; ++i)
            {
                // Each entry is cloned because the fled count is added to it below, which must not
                // change the card's data.
                newUnitSpawn = ObjectCopier.Clone(card.unitSpawnList[i]);
                Player player = gs.GetCurrentPlayer();

                // All fled units of this type join the spawn. For example, an entry of 2 with 3
                // fled places 5 and takes those 3 from the fled area; the taken count is saved for
                // undo.
                if (newUnitSpawn.addFled)
                {
                    MapArea fledMapArea = gc.GetMapAreaFled();
                    int fledCount = fledMapArea.GetUnitTypeCount(newUnitSpawn.mapUnit.type);
                    fledMapArea.RemoveMapUnit(new MapUnit(player.side, newUnitSpawn.mapUnit.type, fledCount));
                    newUnitSpawn.mapUnit.count += fledCount;
                    reinforcementsPhase.spawnUndoFledAdded.Add(newUnitSpawn.mapUnit.type, fledCount);
                }

                MapArea mapArea = null;

                // Entries with the area name Reinforcements are queued for the player to place in
                // the Spawn stage; every other entry names a map area and is placed immediately.
                if (newUnitSpawn.mapArea == "Reinforcements")
                {
                    reinforcementsPhase.stage = ReinforcementsPhaseStage.Spawn;
                    reinforcementsPhase.spawnUnitList.Add(newUnitSpawn);
                }
                else
                {
                    mapArea = gc.GetMapArea(newUnitSpawn.mapArea);
                    // On AI turns the camera moves to the target, unless it is already there or
                    // the camera style is static, and the coroutine waits for the camera lerp to
                    // end.
                    if (player.isAI && player.ai.cameraController.lastMapAreaMovedTo != mapArea && player.ai.aiCameraStyle != AICamera.Static)
                    {
                        player.ai.cameraController.LerpToMapArea(mapArea, player.ai.aiCameraStyle);
                        yield return new WaitForSeconds(player.ai.cameraController.lerpSpeedInSeconds);
                    }
                    // Enemies are units of the side opposite the current player.
                    bool targetHasEnemies = mapArea.GetUnitTypeCount(player.side == Side.American ? Side.British : Side.American) > 0;
                    // Defenders are animated only once per area; defendersMoved stops repeats on
                    // later spawns.
                    if (targetHasEnemies && !mapArea.defendersMoved)
                    {
                        // Rotation takes 0.002 s per degree, so a 90 degree turn takes 0.18 s and
                        // the largest possible 180 degree turn takes 0.36 s.
                        float rotationSpeed = 0.002f;
                        float totalUnitRotationTime = 0;
                        mapArea.currentAnimatedDefendingSide = (player.side == Side.American ? Side.British : Side.American);
                        // turn units towards camera
                        for (int unitIndex = 0; unitIndex < mapArea.mapUnitModelList.Count; ++unitIndex)
                        {
                            GameObject defendingMapUnit = mapArea.mapUnitModelList[unitIndex];
                            UnitData unitData = defendingMapUnit.GetComponent<UnitData>();
                            unitData.SetWalking(true);
                            if (!gc.skipAnimations && defendingMapUnit.GetComponent<Animator>() != null)
                            {
                                defendingMapUnit.GetComponent<Animator>().SetBool("Walking", true);
                            }
                            Vector3 targetRotation = mapArea.GetRotationPositionType(0).eulerAngles;

                            // calculate smallest difference in angle
                            float angle = Mathf.Abs(defendingMapUnit.transform.rotation.eulerAngles.y - targetRotation.y);
                            // Folds the difference into 0 to 180. For example, 350 against 10
                            // gives 340, which folds to 20.
                            if (angle > 180) angle = 360 - angle;

                            float thisUnitRotationTime = rotationSpeed * angle;

                            // Keeps the slowest unit's time, so the wait below lasts until every
                            // turn ends.
                            if (thisUnitRotationTime > totalUnitRotationTime)
                            {
                                totalUnitRotationTime = thisUnitRotationTime;
                            }

                            defendingMapUnit.transform.DORotate(targetRotation, gc.skipAnimations ? 0 : thisUnitRotationTime, RotateMode.Fast);
                        }
                        // wait for that to finish
                        yield return new WaitForSeconds(totalUnitRotationTime);
                        // take a step back
                        for (int unitIndex = 0; unitIndex < mapArea.mapUnitModelList.Count; ++unitIndex)
                        {
                            GameObject defendingMapUnit = mapArea.mapUnitModelList[unitIndex];
                            // NOTE: this is a stop-gap for moving the units slightly back so they are more visible
                            List<Vector3> pointList = new List<Vector3>();
                            pointList.Add(defendingMapUnit.transform.position);
                            // Two units back along the unit's facing direction, after it has
                            // turned to the area's rotation.
                            Vector3 defendingPosition = defendingMapUnit.transform.position - defendingMapUnit.transform.forward * 2;
                            pointList.Add(defendingPosition);
                            defendingMapUnit.transform.DOPath(pointList.ToArray(), gc.skipAnimations ? 0 : 0.5f, PathType.Linear, PathMode.Full3D).SetEase(Ease.Linear);
                        }
                        mapArea.defendersMoved = true;
                        yield return new WaitForSeconds(0.5f);
                        for (int unitIndex = 0; unitIndex < mapArea.mapUnitModelList.Count; ++unitIndex)
                        {
                            GameObject defendingMapUnit = mapArea.mapUnitModelList[unitIndex];
                            UnitData unitData = defendingMapUnit.GetComponent<UnitData>();
                            unitData.SetWalking(false);
                        }
                    }
                    // AI placements highlight the area and pause before and after adding units, so
                    // the move can be followed.
                    if (player.isAI)
                    {
                        mapArea.SetHighlighted(true, gc.mapColorAIHighlight);
                        // wait for a given amount of time
                        yield return new WaitForSeconds(player.ai.aiDelay);
                    }
                    
                    mapArea.AddMapUnit(newUnitSpawn.mapUnit);
                    gs.AddEvent(new UnitPlacedEvent(player.faction, newUnitSpawn.mapUnit.type, newUnitSpawn.mapUnit.count, mapArea));
                    // Each direct placement records one event and one undo count.
                    reinforcementsPhase.undoEventCount++;
                    
                    if (player.isAI)
                    {
                        yield return new WaitForSeconds(player.ai.aiDelay);
                        mapArea.SetHighlighted(false, gc.mapColorClear);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For every area in the card's colony, units of the card's type above amountToLeavePerArea
    /// move to the fled area. For example, 5 units with 1 to leave moves 4, and an area with 1 unit
    /// or fewer moves none.
    /// </summary>
    private void UseFlee(GameState gs)
    {
        ColonyData colonyData = gs.gc.colonyData[card.unitFlee.colony];
        List<MapArea> mapAreas = colonyData.mapAreas;

        for (int areaIndex = 0; areaIndex < mapAreas.Count; ++areaIndex)
        {
            MapArea mapArea = mapAreas[areaIndex];
            int mapUnitCount = mapArea.GetUnitTypeCount(card.unitFlee.unitType);
            if (mapUnitCount > 0)
            {
                int leftoverUnitsInArea = (mapUnitCount - card.unitFlee.amountToLeavePerArea);
                if (leftoverUnitsInArea > 0)
                {
                    // remove leftoverUnits from mapArea and add them to the fled
                    mapArea.RemoveMapUnit(new MapUnit(card.unitFlee.side, card.unitFlee.unitType, leftoverUnitsInArea));
                    gs.gc.fled.AddMapUnit(new MapUnit(card.unitFlee.side, card.unitFlee.unitType, leftoverUnitsInArea));
                }
            }
        }
    }

    /// <summary>
    /// Sets the card and switches the reinforcements phase to its redistribution army-building
    /// stage; the current phase must be a ReinforcementsPhase.
    /// </summary>
    private void UseRedistribute(GameState gs)
    {
        ReinforcementsPhase reinforcementsPhase = ((ReinforcementsPhase) gs.phaseLookup[gs.currentPhase]);
        reinforcementsPhase.eventCard = card;
        reinforcementsPhase.stage = ReinforcementsPhaseStage.RedistributeCreateArmy;
    }
}
