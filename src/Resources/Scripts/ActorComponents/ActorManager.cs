using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// ////////////////////////////////////////////////////////////////////////////
/// 
/// ActorManager
///
/// Ambience animations allow override of controllers
///
/// ////////////////////////////////////////////////////////////////////////////
public class ActorManager : MonoBehaviour
{
	public		const float				kActorZOffset = 1.0f;		// How far in front of the camera's plane the actors stand

	public		List<GameObject>		m_ReactionPrefabs;			// Reactions to matches

	public		List<GameObject>		m_RoundOverPrefabs;			// End of Round Ambient Actor Prefab
	public		GameObject				pfHamburglar;				// Prefab of Habmurglar Actor
	public		GameObject				m_UICustomerOrder;			// Prefab for Ordering UI

	public		GameObject				pfDoggyBag;					// To-Go box prefab for Chef

	public		GameObject				m_ReactionBanner;			// Prefab of Reaction Text toast method


	// current reaction variables
	private		GameObject				m_pCurrentReaction = null;
	private		float					m_fCurrentReactionTime = 0;
	private 	int						m_nCurrentReactionBannerRefCount = 0;

	public		int						m_MatchReactionMinCount = 6;		// How many minimum pieces will trigger a Customer reaction
	public		int						m_MatchReactionPiecesTilReplay = 50;		// How many pieces should have passed before allowing a replay
	public		float					m_DropperReactionPercentage = .5f;	// percentage chance for customer react to dropper
	public		float					m_LockReactionPercentage = .5f;	// percentage chance for customer react to lock
	public		int						m_DestructionCountForReaction = 7;
	// Ambient prefab reappearance
	public		float					m_AmbientReappearPercentage = 0.25f;
	public		Vector3					m_AmbientReappearOffset = new Vector3(-3.0f, -5.0f, 0.0f);	// Offset to move on map when the character reappears
	// Rare occurrence parameters
	public		float					m_RareEventPercentage = .5f;
	public		int						m_RareEventPieceCountBeforeCheck = 30;
	// Friend type, very impatient friend after <impatienceCount> moves without progress
	public		int						m_MovesTilImpatient = 5;
	// Ambient type, friend takes food home and doesn't stick around to enjoy it
	public		float					m_AmbientToGoPercentage = .25f;
	// Current and upcoming customers
	private		ZEventBank				m_EventBank = null;
	private		GameObject				m_CurrentRoundOverObject = null;
	private		List<Actor>				m_NewCustomers = null;
	enum AmbientActorType
	{
		None,
		Eater,
		ToGo
	}
	AmbientActorType					m_AmbientActorType = AmbientActorType.None;
	private		bool					m_bAmbientRoundOver = false;
	private		Actor					m_ActorAtCounter = null;
	// reaction variables
	public		List<string>			m_ReactionStrings = new List<string>();
	private 	int						m_nReactionPieceCount = 0;
	private		bool					m_bShouldPlayReactionAfterMove = false;
	// customer queue variables
	private		float					m_fQueueDelay = 3.0f;
	private		float					m_fWaitToCounterDelay = 1.5f;
	private		bool					m_bImpatient = false;
	// other recurrence vars
	static		bool					m_bRareEventTriggeredThisSession = false;
	private		bool					m_bRareEventAttempted = false;
	private		bool					m_bRareEventInProgress = false;

	void OnEnable()
	{
		// create new customers lists
		m_NewCustomers = new List<Actor>();

		// Make a new event bank
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<AnimatorEvent>(OnAnimatorEvent),
			ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent),
			ZEventBank.Listener<SelectionListEvent>(OnSelectionListEvent),
			ZEventBank.Listener<CollectibleUpdateEvent>(OnCollectibleUpdateEvent),
			ZEventBank.Listener<PuzzleRoundOverEvent>(OnPuzzleRoundOverEvent),
			ZEventBank.Listener<RareAmbientRequestEvent>(OnRareAmbientRequestEvent),
			ZEventBank.Listener<CounterPropUpdateEvent>(OnCounterPropUpdateEvent),
			ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent));
	}

	void OnDisable()
	{
		// OnEnable builds a fresh bank every time, so enable and disable must stay paired or
		// listeners would be registered twice.
		m_EventBank.RemoveAll();
	}

	void Update()
	{
		// timer for rebuilding new non-persistent reaction objects
		if (m_pCurrentReaction != null)
		{
			// Age of the current reaction object. IsReactionToastInProgress treats its first
			// second as busy.
			m_fCurrentReactionTime += Time.deltaTime;
		}
		else
		{
			m_fCurrentReactionTime = 0.0f;
		}
	}

	/// ////////////////////////////////////////////////////////////////////////////
	private void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
	{
		switch (e.type)
		{
		case PuzzlePresentationEvent.types.IntroFTUEComplete:
			if (!Puzzle.get.puzzleLevelData.isService)
			{
				StartCoroutine(crAmbientCustomers());
			}
			break;
		case PuzzlePresentationEvent.types.CustomerFrenzy:
			// Place on top of GUI layer- not in scene layer 
			GameObject obj = Prefabber.Build(AIUtils.RandomElement(m_RoundOverPrefabs), Puzzle.get.tPuzzleViewParent);
			obj.transform.position = UIGameHUD.get.m_AnchorPuzzleTop.position;
            break;
		case PuzzlePresentationEvent.types.DoggySpawnComplete:
			if (m_RoundOverPrefabs != null && m_RoundOverPrefabs.Count > 0)
			{
				// select a random winner prefab and instantiate it
				GameObject winnerObj = m_RoundOverPrefabs[UnityEngine.Random.Range(0, m_RoundOverPrefabs.Count)];
				// Place on top of GUI layer - not in scene layer
				m_CurrentRoundOverObject = Prefabber.Build(winnerObj, Puzzle.get.tPuzzleViewParent);
				m_CurrentRoundOverObject.transform.position = UIGameHUD.get.m_AnchorPuzzleTop.position;
			}
			break;
		case PuzzlePresentationEvent.types.RoundOverLastCall:
		case PuzzlePresentationEvent.types.RoundOverGoalAchieved:
			// until dobby is done, customers will stop moving offscreen
			m_bAmbientRoundOver = true;
			break;
		}
	}

	/// ////////////////////////////////////////////////////////////////////////////
	private void OnPuzzleRoundOverEvent(ZGameEvent e)
	{
		// usually when round ends things currently onscreen go away.
		m_bAmbientRoundOver = true;
		// destroy the round over object
		if(m_CurrentRoundOverObject != null)
		{
			ZDestroy.Destroy(m_CurrentRoundOverObject);
			m_CurrentRoundOverObject = null;
		}
	}

	public bool IsReactionToastInProgress()
	{
		// If we don't have a current reaction, we know there's no toast in progress.
		if(m_pCurrentReaction == null)
		{
			return false;
		}
		// A freshly built reaction counts as in progress.
		if(m_fCurrentReactionTime < 1.0f)
		{
			return true;
		}
		// Finally, we fall back to our ref count.  This means that a reaction toast still has not released its lock.
		return m_nCurrentReactionBannerRefCount > 0;
	}

	/// ////////////////////////////////////////////////////////////////////////////
	/// GUI Toast Banner event reaction 
	private void TryTriggerReactionText()
	{
		// Only one banner at a time. The count rises here and falls on "PuzzleToastFinished".
		// m_ReactionStrings must not be empty, or the index lookup throws.
		if (m_nCurrentReactionBannerRefCount == 0)
		{
			int index = UnityEngine.Random.Range(0, m_ReactionStrings.Count);	// Random toast string
			string sReaction = m_ReactionStrings[index];
			UIPrefabber.Build(m_ReactionBanner, Localization.Get(sReaction));
			m_nCurrentReactionBannerRefCount++;
			ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.ReactionTextCreated));
		}
	}

	/// ////////////////////////////////////////////////////////////////////////////
	// Respond to toast stage playing finishing
	private void DecrementReactionBannerRefCount()
	{
		// Clamped so that an extra finish event cannot push the count below zero.
		m_nCurrentReactionBannerRefCount = Math.Max(0, m_nCurrentReactionBannerRefCount - 1);
	}

	/////////////////////////////////////////////////////////////////////////////
	/// Events sent through Actor.cs relating to Receptionist, callbacks and destroy events
	/// From reception to box work directly on keyframe events, not callbacks.
	private void OnAnimatorEvent(AnimatorEvent e)
	{
		switch (e.animatorEvent)
		{
		case "Order":
			break;
		case "Kill":
			ZDestroy.Destroy(e.gameObject);
			break;
		case "AmbientFinished":
			// With the default 0.25, about one finished ambient actor in four is shifted and
			// replayed. The rest are destroyed.
			if(UnityEngine.Random.Range(0.0f, 1.0f) < m_AmbientReappearPercentage)
			{
				DoAmbientReappearance(e.gameObject);
			}
			else
			{
				ZDestroy.Destroy(e.gameObject);
			}
			break;
		case "HamburglarFinished":
			// Clearing this lets crAmbientCustomers go back to building counter customers.
			m_bRareEventInProgress = false;
			DoAmbientReappearance(e.gameObject);
			break;
		case "Zback":
			e.gameObject.transform.Translate(0.0f, 0.0f, -0.25f, Space.Self);
			break;
        case "ReactionText":
			TryTriggerReactionText();
            break;
		case "PuzzleToastFinished":
			DecrementReactionBannerRefCount();
            break;
		}
	}

	Actor getNewCustomer
	{
		get
		{
			// The enter event is raised only when a customer is actually handed out. The most
			// recently added customer is taken first.
			if (m_NewCustomers.Count > 0)
			{
				ZEventSystem.Raise(new CustomerEnterEvent());
				return AIUtils.PopLast(m_NewCustomers);
			}
			return null;
		}
	}

	// ---------------------------------------------------------------------------
	IEnumerator crBuildCustomer()
	{
		// Each body gets three frames to settle before isActive is checked. A body that is not
		// active by then is left, and another is requested.
		for (; ; )
		{
			// Build a CommonCustomer
			Actor actor = Game.Get.bodyPool.GetBody(Environment.get.m_CustomerAnchor, eGender.nuetral);
			if (!actor.headBase.hasAccessory)
			{
				actor.headBase.SetAccessary(HeadBase.eHeadAccesories.random);
			}
            FriendBuilder.SetupControllerForActor(actor, Actor.eParams.WalkToCounter);
			yield return 0;
			yield return 0;
			yield return 0;

			if (actor != null && actor.isActive)
			{
				m_NewCustomers.Add(actor);
				break;
			}
		}
	}

	// ---------------------------------------------------------------------------
	IEnumerator crAmbientCustomers()
	{
		yield return new WaitForSeconds(1.0f);
		int nExit = -1;
		m_ActorAtCounter = null;
		Puzzle puzzle = Puzzle.get;

		while (true)
		{
			yield return new WaitForSeconds(1.0f);
			if(puzzle == null)
			{
				yield break;
			}
			PuzzleMovesEvent movesEvent = puzzle.movesEvent;
			if(movesEvent == null)
			{
				yield break;
			}
			int nPieces = movesEvent.piecesRemoved;

			// The counter is empty. Wait, stop for good once the round is over, and skip building
			// while an FTUE or a rare event is running.
			if (!actorAtCounterValid())
			{
				yield return new WaitForSeconds(4.0f);
				if(m_bAmbientRoundOver)
				{
					yield break;
				}
				if(puzzle.activeFTUE)
				{
					continue;
				}

				TryRareEvent(movesEvent.piecesRemoved);
				if(m_bRareEventInProgress)
				{
					continue;
				}

				yield return StartCoroutine(crBuildCustomer());

				m_ActorAtCounter = getNewCustomer;
				// The to-go variant is chosen only when the counter holds no props. Otherwise the
				// customer is an eater and starts eating at once if food is already there.
				if (m_AmbientToGoPercentage > UnityEngine.Random.Range(0.0f,1.0f) &&
					CounterProps.get.Count == 0)
				{
					MakeDoggyBag();
					m_AmbientActorType = AmbientActorType.ToGo;
					m_ActorAtCounter.Play(Actor.eParams.AmbientToGoPickup);
				}
				else
				{
					m_AmbientActorType = AmbientActorType.Eater;
					m_ActorAtCounter.Play(Actor.eParams.WalkToCounter2);
					if (CounterProps.get.Count > 0)
					{
						m_ActorAtCounter.Play(Actor.eParams.Eat);
					}
				}
				yield return new WaitForSeconds(3.0f);
				// nPieces was read before the 4s and 3s waits. For example, with 12 pieces and
				// Range(6, 20) giving 6..19, the eater leaves once 18..31 pieces are reached.
				nExit = nPieces + UnityEngine.Random.Range(6, 20);
			}
			if (actorAtCounterValid())
			{
				if (m_AmbientActorType == AmbientActorType.Eater && CounterProps.get.Count > 0)
				{
					m_ActorAtCounter.Play(Actor.eParams.Eat);
				}

				// To-go customers never leave through the piece count, only when the round ends.
				if ((m_AmbientActorType == AmbientActorType.Eater && nPieces >= nExit) || // after so many pieces played
					m_bAmbientRoundOver)							// kick them all off on the last round
				{
					yield return new WaitForSeconds(1.0f);
					// Checked again because the actor may have gone inactive during the one-second
					// wait.
					if (actorAtCounterValid())			// espose to be kick off on last round
					{
						m_ActorAtCounter.Play(Actor.eParams.Happy);
						m_ActorAtCounter.Play(Actor.eParams.Exit);
						m_ActorAtCounter.ParamSet(Actor.eParams.Eat, false);
						// Clearing this makes the next loop build a new customer.
						m_ActorAtCounter = null;
					}
				}
			}
		}
	}

	private bool actorAtCounterValid()
	{
		if (m_ActorAtCounter != null)
		{
			if (m_ActorAtCounter.isActive)
			{
				return true;
			}
			// Drops a stale reference to an inactive actor as a side effect, so callers can rely
			// on the null check afterwards.
			m_ActorAtCounter = null;
		}
		return false;
	}

	// ---------------------------------------------------------------------------
	private void OnSelectionListEvent(SelectionListEvent e)
	{
		switch (e.action)
		{
		case SelectionListEvent.eActions.activation:
			if (actorAtCounterValid())
			{
				m_ActorAtCounter.Play(Actor.eParams.Cheer);
			}

			// Pieces add up across activations and are reset at each move complete. For example,
			// activations of 30 and then 25 pieces make 55, which is at least 50, and 25 is at
			// least 6, so a reaction is flagged.
			m_nReactionPieceCount += e.Count;
			if (e.Count >= m_MatchReactionMinCount &&
				m_nReactionPieceCount >= m_MatchReactionPiecesTilReplay)
			{
				m_bShouldPlayReactionAfterMove = true;
			}
			break;
		}
	}

	// ---------------------------------------------------------------------------
	IEnumerator crCustomer(Collectible c)
	{
		float fStartTime = Time.time;

		List<Collectible.sub> subs = c.nextSubs;
		// A customer counts as first on sub-level 0, or when its next sub waits for the previous
		// one. First customers skip the queue delays.
		bool bFirst = c.subLevel == 0 || (subs.Count > 0 && subs[0].subRequirement.m_WaitForPrev);

		yield return StartCoroutine(crBuildCustomer());
		
		Actor actor = getNewCustomer;

		GameObject co = actor.Attach(m_UICustomerOrder, Body.Attachment.joints.neck_joint, 1f);
		co.GetComponent<UICustomerOrder>().Setup(subs, bFirst);

		MakeDoggyBag();

		if (!bFirst)
		{
			// Sub-level 1 waits m_fQueueDelay (3s). Deeper levels wait m_fWaitToCounterDelay
			// (1.5s).
			yield return new WaitForSeconds(c.subLevel == 1 ? m_fQueueDelay : m_fWaitToCounterDelay);
			actor.Play(Actor.eParams.WalkToWait);
		}

        // This is a reference comparison. It waits until the collectible swaps in a different list
        // instance, not until the contents change.
        while (object.ReferenceEquals(c.nextSubs, subs))
        {
            yield return 0;
        }

		if (!bFirst)
		{
			yield return new WaitForSeconds(m_fWaitToCounterDelay);
		}

		actor.Play(Actor.eParams.WalkToCounter);
		while (object.ReferenceEquals(c.activeSubs, subs) && c.activeSubs.Count > 0)
		{
			// The flag is shared by every customer coroutine, so whichever customer checks it
			// first consumes it.
			if (m_bImpatient == true)
			{
				m_bImpatient = false;
				actor.Play(Actor.eParams.Impatient);
			}
			yield return 0;
		}

		ZEventSystem.Raise(new CustomerServedEvent());

		actor.Play(Actor.eParams.Happy);
		actor.Play(Actor.eParams.Exit);

		// Kill The UI Order Customer after a min amount of happy time
		if(co != null)
		{
			// The order UI lives at least 3.5s from coroutine start, and never less than 0.5s
			// more. Started 1s ago gives 2.5s. Started 10s ago gives 0.5s.
			yield return new WaitForSeconds(Mathf.Max(0.5f, 3.5f + fStartTime - Time.time));
			ZDestroy.Destroy(co.gameObject);
		}
	}

	// ---------------------------------------------------------------------------
	private void OnCollectibleUpdateEvent(CollectibleUpdateEvent e)
	{
		switch (e.action)
		{
		case CollectibleUpdateEvent.eAction.progress:
			// Progress reactions apply to any collectible, customer or not, before the customer
			// filter below.
			switch (e.collectible.requirement.m_Type)
			{
			case PuzzleLevel.CollectibleRequirement.CTypes.Dropper:
				if (UnityEngine.Random.Range(0.0f, 1.0f) < m_DropperReactionPercentage)
				{
					PlayReaction();
				}
				break;
			case PuzzleLevel.CollectibleRequirement.CTypes.Lock:
				if (UnityEngine.Random.Range(0.0f, 1.0f) < m_LockReactionPercentage)
				{
					PlayReaction();
				}
				break;
			}
			break;
		}

		// everything below this is a customer event
		if (!e.collectible.isCustomer)
		{
			return;
		}

		switch (e.action)
		{
		case CollectibleUpdateEvent.eAction.queued:
			StartCoroutine(crCustomer(e.collectible));
			break;
		case CollectibleUpdateEvent.eAction.moveNoProgress:
			if (e.collectible.movesActive >= m_MovesTilImpatient)
			{
				m_bImpatient = true;
			}
			break;
		}
	}
	// update the chef eating the item counter
	private void OnCounterPropUpdateEvent(CounterPropUpdateEvent e)
	{
		if (actorAtCounterValid())
		{
			// EatCount mirrors the counter items. A count of zero turns eating off.
			m_ActorAtCounter.ParamSet(Actor.eParams.EatCount, e.itemCount);
			if (e.itemCount > 0)
			{
				m_ActorAtCounter.Play(Actor.eParams.Eat);
			}
			else
			{
				m_ActorAtCounter.ParamSet(Actor.eParams.Eat, false);
			}
		}
	}

	private void OnPuzzleMoveCompleteEvent(PuzzleMoveCompleteEvent e)
	{
		Puzzle puzzle = Puzzle.get;
		// Check play Match Reaction after move
		if(puzzle != null && !puzzle.activeFTUE && !puzzle.roundSuspended)
		{
			if (m_bShouldPlayReactionAfterMove)
			{
				PlayReaction();
			}
		}
		// Reset reaction states after loop
		m_bShouldPlayReactionAfterMove = false;
		m_nReactionPieceCount = 0;
	}

	//------------------------------------------------------------------------
	private void PlayReaction()
	{
		Puzzle puzzle = Puzzle.get;

		// 1. Don't play a reaction for certain puzzles
		if (puzzle != null && 
			!puzzle.puzzleLevelData.isTimed && 
			puzzle.movesEvent != null && 
			puzzle.movesEvent.movesLeft > 1)
		{
			// 2. Only play if we have something to match with
			if (m_ReactionPrefabs != null && m_ReactionPrefabs.Count > 0)
			{
				// 3. If we already have a current reaction don't build another
				if (m_pCurrentReaction == null)
				{
				    // Spawn the Character & Queue for it
				    int index = UnityEngine.Random.Range(0, m_ReactionPrefabs.Count);
				    // A null prefab entry simply skips this reaction.
				    if (m_ReactionPrefabs[index] != null)
				    {
						m_pCurrentReaction = Prefabber.Build(m_ReactionPrefabs[index], null, false);
				        m_fCurrentReactionTime = 0.0f;
				    }
				}
			}
		}
	}

	//------------------------------------------------------------------------
	void DoAmbientReappearance(GameObject ambientObject)
	{
		Actor actor = ambientObject.GetComponent<Actor>();
		// Translate defaults to Space.Self, so the offset is applied in the actor's local axes.
		ambientObject.transform.Translate(m_AmbientReappearOffset);
		actor.Play(Actor.eParams.AmbientReappear);
	}

	//------------------------------------------------------------------------
	private void OnRareAmbientRequestEvent(RareAmbientRequestEvent e)
	{
		switch (e.state)
		{
		case RareAmbientRequestEvent.eStates.Hamburglar:
			// Only this state spawns anything here. The other states are ignored by this manager.
			Prefabber.Build(pfHamburglar, Environment.get.m_CustomerAnchor);
			break;
		}
	}

	//------------------------------------------------------------------------
	private void TryRareEvent(int piecesRemoved)
	{
		// once per game, after the player has played this many pieces
		if (!m_bRareEventTriggeredThisSession &&
			!m_bRareEventAttempted &&
			piecesRemoved > m_RareEventPieceCountBeforeCheck)
		{
			// Set before the roll, so a failed roll is not retried by this manager. Pieces must
			// exceed the threshold strictly, for example 31 against the default 30.
			m_bRareEventAttempted = true;
			if (UnityEngine.Random.Range(0.0f, 1.0f) < m_RareEventPercentage)
			{
				m_bRareEventTriggeredThisSession = true;
				m_bRareEventInProgress = true;
				ZEventSystem.Raise(new RareAmbientRequestEvent(RareAmbientRequestEvent.eStates.Hamburglar));
			}
		}
	}

	//------------------------------------------------------------------------
	private void MakeDoggyBag()
	{
		// chef animates to grab this object at keyframe
		ZEventSystem.Raise(new ChefRequestAnimEvent(Chef.eParams.PlaceDoggyBag, pfDoggyBag));
	}
}
