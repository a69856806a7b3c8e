/*
 * Base class for the game phases. Init stores the game state and finds the GameController by its
 * object name, and every other hook does nothing until a phase overrides it.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class BasePhase : MonoBehaviour
{
	protected GameState gs;
	protected GameController gc;
	
	public virtual void Init (GameState gameState)
	{
		gs = gameState;
		// Init must run before any hook that uses gs or gc.
		gc = GameObject.Find (GameController.gameObjectName).GetComponent<GameController> ();
	}

	public virtual void SetupPhase (bool updatePhase)
	{
	}
	
	public virtual void UpdatePhase ()
	{
	}
	
	public virtual void EndPhase ()
	{
	}
	
	public virtual void OnMapAreaClick (MapArea mapArea)
	{
	}
	
	public virtual void OnCardSelect (GameObject cardObject)
	{
	}
	
	public virtual void OnCardDeselect (GameObject cardObject)
	{
	}
	
	public virtual void OnCardUse (GameObject cardObject)
	{
	}

	/// <summary>
	/// The default coroutine ends at once, so callers can yield on it even in phases without card
	/// actions.
	/// </summary>
	public virtual IEnumerator UseCard (CardController cardController, bool updatePhase)
	{
		yield break;
	}

	public virtual void OnCancel ()
	{
	}
	
	public virtual void CreateArmy ()
	{
	}

	public virtual void Undo ()
	{
	}
		
	public virtual void Save (ES2Writer writer)
	{
	}
	
	public virtual void Load (ES2Reader reader)
	{
	}	
}
