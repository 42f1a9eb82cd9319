/*
 * Turns game events into sound. On enable, it registers one handler per event type with an event
 * bank, and each handler plays, stops, pauses or batches named clips through the static audio
 * controller. The music and SFX volumes read in Awake act as the "on" levels, which toggle events
 * and the deferred local load either re-apply or set to zero. Counters shared between handlers
 * raise the pitch or rate of repeated sounds and are reset by other events. bMapMusic tracks
 * whether map or puzzle music is current, so that after an application pause, which destroys all
 * audio, the right track can be restarted after a short delay.
 */
using UnityEngine;
using System.Collections;
using System;

public class GameAudioScript : MonoBehaviour
{
	private bool bTacoFilled = false;
	/// <summary>
	/// Set true when StartTitleMusic starts the map track and false by PlayPuzzleMusic;
	/// crDelayResume reads it to choose which track to restart after a pause.
	/// </summary>
	private bool bMapMusic = false;
	/// <summary>
	/// Keeps PointsTally from being started again while it is already running; PostGameStop clears
	/// it.
	/// </summary>
	private bool bTallying = false;
	
	/// <summary>
	/// Starts at 1 so the first spawn plays at rate 2^0 = 1; set back to 1 by the
	/// DoggySpawnComplete presentation event.
	/// </summary>
	int nDoggySpawnCount = 1;								// For playing different pitches
	/// <summary>
	/// Also reset by DoggySpawnComplete rather than by any explosion event.
	/// </summary>
	int nDoggyExplodeCount = 1;								// For playing different pitches
	/// <summary>
	/// Reset to 1 on every PuzzleMoveCompleteEvent, so the pitch climbs only within a single move.
	/// </summary>
	int nSteamPot = 1;										// For playing different pitches

	/// <summary>
	/// Set and cleared by the Helpshift session events; while true, application pause events leave
	/// audio untouched.
	/// </summary>
	private bool m_bInHelpshiftSession = false;
   
    /// <summary>
    /// Owns the subscriptions created in OnEnable; OnDisable removes them and the next OnEnable
    /// builds a new bank.
    /// </summary>
    private ZEventBank m_EventBank ;

    /// <summary>
    /// The subscriptions are rebuilt on each enable, so a component that is disabled and re-enabled
    /// starts receiving events again.
    /// </summary>
    void OnEnable()
    {
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<PuzzlePieceMotionEvent>(OnPuzzlePieceMotionEvent),
            ZEventBank.Listener<SelectionListEvent>(OnSelectionListEvent),
            ZEventBank.Listener<PuzzlePieceDestroyed>(OnPuzzlePieceDestroyed),
            ZEventBank.Listener<PuzzlePieceModActivatedEvent>(OnPuzzlePieceModActivatedEvent),
            ZEventBank.Listener<PuzzlePieceModEvent>(OnPuzzlePieceModEvent),
            ZEventBank.Listener<PhotoBoothStateEvent>(OnPhotoBoothStateEvent),
			ZEventBank.Listener<CollectibleUpdateEvent>(OnCollectibleUpdateEvent),
			ZEventBank.Listener<BoardSpotEvent>(OnBoardSpotEvent),
			ZEventBank.Listener<RemainingMovesBannerEvent>(OnRemainingMovesBannerEvent),
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<UIPostGameStarEvent>(OnUIPostGameStarEvent),
			ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent),
			ZEventBank.Listener<AffirmationPopupEvent>(OnAffirmationPopupEvent),
			ZEventBank.Listener<InboxNotificationEvent>(OnInboxNotificationEvent),
			ZEventBank.Listener<UIPowerupUnlockPresentationEvent>(OnUIPowerupUnlockPresentationEvent),
			ZEventBank.Listener<AnimatorEvent>(OnAnimatorEvent),
			ZEventBank.Listener<UIPreGameFriendEnterExitEvent>(OnUIPreGameFriendEnterExitEvent),
			ZEventBank.Listener<ZenneRixAnimateOnOff>(OnZenneRixAnimateOnOff),
			ZEventBank.Listener<EnterMapEvent>(OnEnterMapEvent),
			ZEventBank.Listener<EnterTitleScreen>(OnEnterTitleScreen),
			ZEventBank.Listener<CustomerEnterEvent>(OnCustomerEnterEvent),
			ZEventBank.Listener<EnterCutsceneEvent>(OnEnterCutsceneEvent),
			ZEventBank.Listener<IcePushStartEvent>(OnIcePushStartEvent),
			ZEventBank.Listener<IcePushStopEvent>(OnIcePushStopEvent),
			ZEventBank.Listener<ToggleMusicEvent>(OnToggleMusicEvent),
			ZEventBank.Listener<ToggleSfxEvent>(OnToggleSfxEvent),
			ZEventBank.Listener<CutsceneFreeze>(OnCutsceneFreeze),
			ZEventBank.Listener<RefillMapHearts>(OnRefillMapHearts),
			ZEventBank.Listener<CoinPurchaseComplete>(OnCoinPurchaseComplete),
			ZEventBank.Listener<ApplicationPauseEvent>(OnApplicationPauseEvent),
			ZEventBank.Listener<GameStateEndingEvent>(OnGameStateEndingEvent),
			ZEventBank.Listener<ConveyorBeltEvent>(OnConveyorBeltEvent),
			ZEventBank.Listener<IceBlockEvent>(OnIceBlockEvent),
			ZEventBank.Listener<DailyRewardEvents>(OnDailyRewardEvents),
			ZEventBank.Listener<DisplayBannerNotification>(OnDisplayBannerNotification),
			ZEventBank.Listener<SelectPlay>(OnSelectPlay),
			ZEventBank.Listener<StarEarnedEvent>(OnStarEarnedEvent),
			ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent),
			ZEventBank.Listener<PuzzlePieceDragTargetHitEvent>(OnPuzzlePieceDragTargethitEvent),
			ZEventBank.Listener<PieceBombStartEvent>(OnPieceBombStartEvent),
			ZEventBank.Listener<PieceBombDetonateEvent>(OnPieceBombDetonateEvent),
			ZEventBank.Listener<zHelpshift.SessionBeganEvent>(OnHelpshiftSessionBeganEvent),
			ZEventBank.Listener<zHelpshift.SessionEndedEvent>(OnHelpshiftSessionEndedEvent)
			
        );
    }
   
    void OnDisable()
    {
        // Without this, a disabled component would keep receiving events.
        m_EventBank.RemoveAll() ;
    }

	private void OnToggleMusicEvent(ToggleMusicEvent e)
	{
		// A missing key defaults to true, so music counts as enabled until the player turns it
		// off.
		bool bEnable = LocalSaveData.getBool("EnableMusic", true);
		EnableMusic (bEnable);
	}

	private void OnToggleSfxEvent(ToggleSfxEvent e)
	{
		bool bEnable = LocalSaveData.getBool("EnableSfx", true);
		EnableSfx (bEnable);
	}

	void EnableSfx(bool bEnable)
	{
		// Enabling restores the level captured in Awake rather than forcing full volume; disabling
		// sets it to zero.
		zAudioController.SetAudioSFXVolume (bEnable ? m_sfxVolume : 0.0f);
	}

	void EnableMusic(bool bEnable)
	{
		zAudioController.SetAudioMusicVolume (bEnable ? m_MusicVolume : 0.0f);
	}

	/// <summary>
	/// Default levels, replaced in Awake by whatever the controller currently reports.
	/// </summary>
	private float m_sfxVolume = 1.0f;
	private float m_MusicVolume = 1.0f;

	void Awake()
	{
		// These are read before EnableMusic/EnableSfx run, so "enabled" means the controller's
		// existing level and not 1.
		m_MusicVolume = zAudioController.GetAudioMusicVolume ();
		m_sfxVolume = zAudioController.GetAudioSFXVolume ();

		// Sound is on until the saved preferences arrive; LocalLoad then applies the player's
		// saved flags.
		EnableMusic (true); 
		EnableSfx (true);

		// Defers reading the saved flags until the player prefs load has completed.
		WelmeRa.PlayerPrefs.ExecuteAfterLoad(LocalLoad);
	}

	void LocalLoad()
	{
		EnableMusic (LocalSaveData.getBool("EnableMusic", true));
		EnableSfx (LocalSaveData.getBool("EnableSfx", true));
	}


	/// <summary>
	/// Filled by motion events and consumed once per frame in Update, so many stack hits in one
	/// frame produce a single drop sound.
	/// </summary>
	bool m_bSideWays = false ;
	float m_fDropMax = 0f ;
	void OnPuzzlePieceMotionEvent(PuzzlePieceMotionEvent e)
	{
		switch( e.type )
		{
			case PuzzlePieceMotionEvent.types.stackhit	:
		
				// A hit that moves more horizontally than vertically counts as sideways; only
				// vertical hits contribute their speed.
				if ( Mathf.Abs(e.dir.x) > Mathf.Abs(e.dir.y) )
				{
					m_bSideWays = true ;
				}
				else
				{
					// Keeps the fastest drop of the frame; slower hits in the same frame add
					// nothing.
					m_fDropMax = Mathf.Max( e.speed, m_fDropMax ) ;
				}
				break ;
		}
		
	}
	
	void Update()
	{
		// Sideways hits are cleared each frame without a sound of their own.
		if ( m_bSideWays )
		{
			m_bSideWays = false ;
		}
		
		if ( m_fDropMax > 0f )
		{
			// The second argument grows with the fastest drop speed: a speed of 4 gives 0.4 + 4 ×
			// 0.05 = 0.6. Resetting afterwards means a later frame plays only if new hits arrive.
			zAudioController.Play( "PuzzlePieceDrop", 0.4f + (m_fDropMax*0.05f), 0, 0);
			m_fDropMax = 0f ;
		}
	}
	
	void OnGameStateEndingEvent( GameStateEndingEvent e )
	{
		switch( e.ending )
		{
		case Game.eStates.puzzle:
			// Leaving the puzzle state stops and destroys the sound effects, so clips started
			// during the puzzle do not continue into the next state.
			zAudioController.StopSFXAndDestroy();
			break;
		}
	}
	
	void OnSelectionListEvent( SelectionListEvent e )
	{
		switch( e.action )
		{
            case SelectionListEvent.eActions.add:
            case SelectionListEvent.eActions.backout:
            case SelectionListEvent.eActions.deloop:
            {
				// The pitch step comes from the selection length: the first piece uses step 0 and
				// the third uses step 2. Backing out or de-looping replays the sound at the lower
				// step of the shorter selection.
				int nCount = e.Count ;
				if ( nCount > 0 )
				{
					zAudioController.zAudioItem audioItem = zAudioController.Play("PuzzlePieceSelect");
					// Play can return null; the pitch is only set when an item was actually
					// created.
					if ( audioItem != null )
					{
						audioItem.SetPitch(nCount-1);
					}
				}
				break;
			}
			case SelectionListEvent.eActions.activation:
				if ( e.isLooped )
				{
					zAudioController.Play( "LoopComplete");
				}
				break ;
		}
	}

	void OnPuzzlePieceDestroyed( PuzzlePieceDestroyed e )
	{
		zAudioController.Play( "PuzzlePieceCollect" );
	}
	
	void OnPuzzlePieceModActivatedEvent( PuzzlePieceModActivatedEvent e )
	{
		switch( e.mod )
		{
		case PuzzlePieceMod.eTypes.ChainBoost1Line:
		case PuzzlePieceMod.eTypes.ChainBoost2Line:
		case PuzzlePieceMod.eTypes.ChainBoost3Line:
		case PuzzlePieceMod.eTypes.ChainBoost4Line:
			zAudioController.Play( "ChainBoosterExplode") ;
			break ;
		
		// No sound here; the spatula, spoon and whisk sounds are played from the powerup
		// presentation events instead.
		case PuzzlePieceMod.eTypes.PowerupSpatula:
		case PuzzlePieceMod.eTypes.PowerupSpoon:
		case PuzzlePieceMod.eTypes.PowerupWhisk:
			break;
		
		case PuzzlePieceMod.eTypes.FoilSwan:
		case PuzzlePieceMod.eTypes.DoggyBag:
			zAudioController.zAudioItem audioItem = zAudioController.Play("ChainBoosterExplode");
			if ( audioItem != null )
			{
				// Rate = 2^((n−1)/40): the first explosion plays at 1.0, the 41st at 2.0, one
				// octave higher. The counter still advances when Play returns null.
				audioItem.SetRate(Mathf.Pow(2f, (nDoggyExplodeCount-1) / 40f));
			}
			nDoggyExplodeCount++;
			break;
			
		case PuzzlePieceMod.eTypes.QuickFailBomb:
		case PuzzlePieceMod.eTypes.TNT:
			// Reuses the audioItem variable declared in the previous case, since every case of a
			// C# switch shares one scope.
			audioItem = zAudioController.Play("SteamPot");
			if ( audioItem != null )
			{
				audioItem.SetPitch(nSteamPot-1);
			}
			nSteamPot++;
			break;
		}
	}

	void OnPuzzlePieceModEvent( PuzzlePieceModEvent e )
	{
		switch( e.action )
		{
		case PuzzlePieceModEvent.actions.created:
			switch( e.puzzlePieceMod.m_Type )
			{
			case PuzzlePieceMod.eTypes.ChainBoost1Line:
			case PuzzlePieceMod.eTypes.ChainBoost2Line:
			case PuzzlePieceMod.eTypes.ChainBoost3Line:
			case PuzzlePieceMod.eTypes.ChainBoost4Line:
				// Boosters placed while the board is being set up stay silent; only boosters
				// created during play whoosh.
				if ( !Puzzle.get.m_bSettingUpBoard )
				{
					zAudioController.Play( "GeneralWhoosh") ;
				}
				break ;
			}
			break ;
		}
	}
	
	void OnBoardSpotEvent( BoardSpotEvent e )
	{
		switch( e.action )
		{
		case BoardSpotEvent.eAction.LockHit :
			int iGreasyNumber = e.boardSpot.lockHitThisActivation;
			
			// Cap out at a specific greasy number, so the sound does not get too annoying
			if( iGreasyNumber > 10 )
				iGreasyNumber = 10;
			
			zAudioController.Play( "PuzzlePieceCollect" );
			break;
		case BoardSpotEvent.eAction.hit:
			// A hit without a prefab plays nothing. Otherwise the sound is chosen by the exact
			// prefab name, and any other name is silent.
			if( e.prefab == null )
			{
				break;
			}
			switch(e.prefab.name)
			{
			case "pf_ice1":
				zAudioController.Play( "Ice01Break" );
				break;
			case "pf_Blocker1":
				zAudioController.Play( "Blocker01" ) ;
				break;
			case "pf_Blocker2":
				zAudioController.Play( "Blocker02" ) ;
				break;
			}
			break;
		case BoardSpotEvent.eAction.SteelBlockHit:
			zAudioController.Play( "SteelBlockerHit" );
			break;
		case BoardSpotEvent.eAction.burnStart:
		{
			int instanceCount = 5;
			float delay = 1f;
			float rateStart = 0.1f;
			float rateEnd = 0.3f;
			zAudioController.PlayBatch("SoapySudsStart",instanceCount, delay, rateStart, rateEnd, 0f);
			break;
		}
		case BoardSpotEvent.eAction.burnEnd:
			zAudioController.Play( "SoapySudsEnd" );
			break;
		}
	}
	
	void OnAnimatorEvent( AnimatorEvent e )
	{
		// Animator events are matched by exact, case-sensitive name, and unrecognised names are
		// ignored.
		switch( e.animatorEvent )
		{
		case "IntroParticleOn" :
			zAudioController.Play( "GameIntroCook" ) ;
			break ;
		
		case "IntroParticleOff" :
			zAudioController.Play( "GameIntroPresent" ) ;
			break ;
		
		case "PuzzleIntro_SlideOn" :
			zAudioController.Play( "IntroBoardSlide" ) ;
			break ;
			
		// Both events fade out the slide loop over 0.3 s, so it stops whichever of them fires.
		case "PuzzleIntroComplete":	
		case "PuzzleIntro_SlideOff" :
			zAudioController.Stop( "IntroBoardSlide", 0.3f ) ;
			break ;
			
		case "PuzzleIntro_Collide" :
			zAudioController.Play( "IntroCollide" ) ;
			break ;
			
		case "PuzzleIntro_FootDrop" :
			zAudioController.Play( "IntroBoardOnFoot" ) ;
			break ;
			
		case "WinAnim_3StarJump" :
			zAudioController.Play( "3StarJump") ;
			break ;
		case "ch2_MidTacoPlace" :
			zAudioController.Play ("MidTacoSpawn");
			break;
		case "ch2_MidTacoFill" :
			zAudioController.Play ("MidTacoFill");
			break;
			
		case "ch3_mid_icebreak" :
			zAudioController.Play ("Ice01Break");
			zAudioController.Play ("LockedPieceComplete");
			break;
		case "ch3_blocker_break_01" :
			zAudioController.Play ("Blocker01");
			break;
		case "ch3_blocker_break_02" :
			zAudioController.Play ("Blocker02");
			break;
		case "ch3_friend_chomp_activate" :
			zAudioController.Play ("GeneralWhoosh");
			break;
		case "ch3_friend_chomp_exit" :
			zAudioController.Play ("GeneralWhoosh");
			break;
		case "ch3_food_chomp" :
			zAudioController.Play ("GeneralWhoosh");
			break;
		case "run_start" :
			zAudioController.Play ("GeneralRun");
			break;
		case "run_stop" :
			zAudioController.Stop ("GeneralRun", 0f);
			break;
		case "collide" :
			zAudioController.Play ("GeneralCollide");
			break;
		case "spike_star" :
			zAudioController.Play ("GameIntroPresent");
			break;
		case "piece_collect":
			zAudioController.Play ("PuzzlePieceCollect");
			break;
		case "locked_success" :
			zAudioController.Play ("LockedPieceComplete");
			break;
		case "whoosh" :
			zAudioController.Play ("GeneralWhoosh");
			break;
		case "hop" :
			zAudioController.Play ("GeneralHop");
			break;
		}
	}
	
	/// <summary>
	/// Stops the current music with a 0.4 s fade before starting the puzzle track. Clearing
	/// bMapMusic makes the next StartTitleMusic restart the map track.
	/// </summary>
	void PlayPuzzleMusic()
	{
		zAudioController.StopMusic( 0.4f ) ;
		zAudioController.PlayMusic( "PuzzleMusic" );
		bMapMusic = false;

		// Start in-game ambience
		zAudioController.Play("KitchenAmbience");
	}
	
	void OnPhotoBoothStateEvent( PhotoBoothStateEvent e )
	{
		switch( e.state )
		{
		case PhotoBooth.eStates.capturingFeed:
			zAudioController.Play( "CameraShutter" ) ;
			break ;
		}
	}
	
	void OnCollectibleUpdateEvent( CollectibleUpdateEvent e )
	{
		switch( e.action )
		{
		case CollectibleUpdateEvent.eAction.subCompleted:
			switch( e.collectible.requirement.m_Type )
			{
			case PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder:
			{
					zAudioController.Play( "CustomerServed" );
				break;
			}
			}
			break;
		case CollectibleUpdateEvent.eAction.progress:
			switch( e.collectible.requirement.m_Type )
			{
			case PuzzleLevel.CollectibleRequirement.CTypes.Dropper:
			case PuzzleLevel.CollectibleRequirement.CTypes.SpongeAndPlates:
				zAudioController.Play( "DropperCollect" );
				break;
			case PuzzleLevel.CollectibleRequirement.CTypes.Lock:
				zAudioController.Play( "LockedPieceComplete" );
				break;
			case PuzzleLevel.CollectibleRequirement.CTypes.TipsAndJar:
				{
					zAudioController.Play( "CustomerServed" );
				}
				break;
			}
			break;
		}
	}
	
	void OnRemainingMovesBannerEvent( RemainingMovesBannerEvent e )
	{
		zAudioController.Play( "RemainingMovesBanner" );
	}
	
	void OnUIMessageEvent( UIMessageEvent e )
	{
		// Button click commands are routed as strings; any command not listed in
		// ProcessInputString leaves audio unchanged.
		ProcessInputString( e.buttonZ.m_ClickCommand);
	}

	void ProcessInputString( string s  )
	{
		switch( s )
		{
			case "pause":
	            // The pause button does not pause audio while a modal dialog is active.
	            if( !UIGlobal.instance.isModalDialogActive() )
	            {
				    zAudioController.PauseAll() ;
            	}
		        break;
			case "pause resume":
			        zAudioController.UnpauseAll() ;
				break;
			case "quit confirm":
			// Quit, next and retry all leave the current puzzle, so its sound effects are stopped
			// and destroyed.
			case "next":
			case "retry":
				zAudioController.StopSFXAndDestroy();
				break;
		}
	}

	void OnUIPostGameStarEvent( UIPostGameStarEvent e )
	{
		switch( e.curState )
		{
		case UIPostGameStarEvent.state.PostGameStart:
			if( !bTallying )
			{
				zAudioController.Play( "PointsTally" );
				bTallying = true;
			}
			break;
		case UIPostGameStarEvent.state.PostGameCreate:
			// Star counts are offset by one here: nStarCount 0 plays "UIStar1".
			zAudioController.Play( "UIStar" + (e.nStarCount+1) );
			break;
		case UIPostGameStarEvent.state.PostGameStop:
			zAudioController.Stop( "PointsTally", 0.2f );
			bTallying = false;
			break;
		}
	}
	
	void OnPuzzlePresentationEvent( PuzzlePresentationEvent e )
	{
		switch( e.type )
		{
		case PuzzlePresentationEvent.types.IntroStart:
			PlayPuzzleMusic();
			break;
		case PuzzlePresentationEvent.types.PowerupIndividualPregameStart:
			zAudioController.Play( "PowerupIntro01" );
			break;
		case PuzzlePresentationEvent.types.PowerupHammerStart:
			zAudioController.Play( "PowerupHammer01" );
			break;
		case PuzzlePresentationEvent.types.PowerupHammerSmash:
			// The smash plays two timed hits; see PowerupHammerSmashCR.
			StartCoroutine(PowerupHammerSmashCR());
			break;
		case PuzzlePresentationEvent.types.PowerupSpatulaStart:
			StartCoroutine( PowerupSoundDelay("PowerupSpatula", 1.25f) );
			break;
		case PuzzlePresentationEvent.types.PowerupSpoonStart:
			StartCoroutine( PowerupSoundDelay("PowerupWhisk", 0.30f));
			break;
		case PuzzlePresentationEvent.types.PowerupTossToBoard:
			zAudioController.Play( "PowerupWhiskConvert" );
			break;
		case PuzzlePresentationEvent.types.PowerupMixerStart:
			zAudioController.Play( "PowerupMixer" );
			break;
		case PuzzlePresentationEvent.types.PowerupWhiskStart:
			StartCoroutine( PowerupSoundDelay("PowerupSpoon", 0.15f));
			break;
		case PuzzlePresentationEvent.types.DoggySpawnSpawn:
			zAudioController.zAudioItem audioItem = zAudioController.Play("DoggyBagSpawn");
			if ( audioItem != null )
			{
				// Uses the same rate curve as the explosion counter: the 21st spawn plays at
				// 2^(20/40) ≈ 1.41.
				audioItem.SetRate(Mathf.Pow(2f, (nDoggySpawnCount-1) / 40f));
			}
			nDoggySpawnCount++;
			break;
		case PuzzlePresentationEvent.types.LevelUnlock:
			zAudioController.Play( "LevelUnlock" );
			break;
		case PuzzlePresentationEvent.types.ChainBoosterCreated:
			if (!Puzzle.get.m_bSettingUpBoard)
			{
				zAudioController.Play( "ChainBoosterSpawn" );
			}
			break;
		case PuzzlePresentationEvent.types.ReactionTextCreated:
				zAudioController.Play( "PositiveText");
			break ;
		
		case PuzzlePresentationEvent.types.DoggySpawnComplete:
			zAudioController.Play( "Stampede" );
			nDoggySpawnCount = 1;								// Reset for next time
			nDoggyExplodeCount = 1;								// Reset for next time
			break ;
		
		case PuzzlePresentationEvent.types.RoundOverGoalAchieved:
			zAudioController.Play("SuccessStinger");
			break;
		case PuzzlePresentationEvent.types.RoundOverGoalFailed:
			zAudioController.Play("FailStinger");
			break;
		case PuzzlePresentationEvent.types.PieceAnimateToHUD:
			zAudioController.Play("InboxNotification");
			break;
		}
		
	}

	/// <summary>
	/// If the GameObject is deactivated before fDelay has passed, Unity stops the coroutine and the
	/// sound never plays.
	/// </summary>
	IEnumerator PowerupSoundDelay(string sSoundName, float fDelay)
	{
		yield return new WaitForSeconds(fDelay);
		zAudioController.Play( sSoundName );
	}

	IEnumerator PowerupHammerSmashCR()
	{
		// The second hit comes 0.35 s after the smash event and the third 0.6 s after it.
		yield return new WaitForSeconds( 0.35f) ;
		zAudioController.Play( "PowerupHammer02" ) ;
		yield return new WaitForSeconds( 0.25f );
		zAudioController.Play( "PowerupHammer03" ) ;
	}

	void OnIcePushStartEvent( IcePushStartEvent e )
	{
		// Ice pushes reuse the board-slide loop, but stop it with a longer 0.5 s fade.
		zAudioController.Play( "IntroBoardSlide" ) ;
	}

	void OnIcePushStopEvent( IcePushStopEvent e )
	{
		zAudioController.Stop( "IntroBoardSlide", 0.5f ) ;
	}

	void OnAffirmationPopupEvent( AffirmationPopupEvent e )
	{
		zAudioController.Play("AffirmationPopup");
	}

	void OnSelectPlay( SelectPlay e )
	{
		zAudioController.Play( "SelectPlay" );
	}
		
	void OnInboxNotificationEvent( InboxNotificationEvent e )
	{
		zAudioController.Play( "InboxNotification" );		
	}
	
	void OnUIPowerupUnlockPresentationEvent( UIPowerupUnlockPresentationEvent e )
	{
		switch( e.type )
		{
		case UIPowerupUnlockPresentationEvent.types.PlayUnlockParticle:
			zAudioController.Play( "3StarJump" ) ;
			break ;
		
		case UIPowerupUnlockPresentationEvent.types.UnlockPowerup :
			zAudioController.Play( "PowerupUnlock" ) ;
			break ;
		}
	}
	
	void OnUIPreGameFriendEnterExitEvent( UIPreGameFriendEnterExitEvent e )
	{
		zAudioController.Play( "GeneralWhoosh" ) ;
	}
	
	void OnZenneRixAnimateOnOff( ZenneRixAnimateOnOff e )
	{
		zAudioController.Play( "GeneralWhoosh" ) ;
	}

	void OnEnterMapEvent( EnterMapEvent e )
	{
		// The puzzle ambience started by PlayPuzzleMusic is cut immediately on entering the map.
		zAudioController.Stop ("KitchenAmbience",0.0f);

		// When the controller reports music as paused, the old track is faded out and music is
		// unpaused before the map track is started.
		if(zAudioController.instance.m_ePlayState == zAudioController.PlayState.MusicPaused)
		{
			zAudioController.StopMusic(0.4f);
			zAudioController.UnpauseMusic();
		}
		
		StartTitleMusic();
	}
	
	void OnEnterTitleScreen( EnterTitleScreen e )
	{
		StartTitleMusic();
	}
	
	void OnEnterCutsceneEvent( EnterCutsceneEvent e )
	{
		StartTitleMusic();
	}
	
	void StartTitleMusic()
	{
		// The map track restarts only if bMapMusic is false or it is not currently playing, so
		// repeated map, title or cutscene entries do not restart it mid-play.
		if( bMapMusic == false || (!zAudioController.IsPlaying("MapMusic")) )
		{
			zAudioController.PlayMusic( "MapMusic" );
			bMapMusic = true;
		}
	}
	
	void OnCustomerEnterEvent( CustomerEnterEvent e )
	{
		zAudioController.Play( "CustomerEnter" );
	}
	
	void OnCutsceneFreeze( CutsceneFreeze e )
	{
	}
	
	void OnRefillMapHearts( RefillMapHearts e )
	{
		zAudioController.Play( "3StarJump" );
	}
	
	void OnCoinPurchaseComplete( CoinPurchaseComplete e )
	{
		zAudioController.Play( "3StarJump" );
	}

	/// <summary>
	/// Pausing destroys all audio instead of pausing it, so resuming has to rebuild the music in
	/// crDelayResume.
	/// </summary>
	void OnPauseAudioEvent(bool bPause)
	{
		// If we are pausing, stop everything including music
		if( bPause == true )
		{
			zAudioController.StopAllAndDestroy();
		}
		
		// If we aren't pausing stall briefly then see what to replay
		else
		{
			StartCoroutine( crDelayResume() );
		}
	}

	IEnumerator crDelayResume()
	{
		// Short delay and then resume music
		yield return new WaitForSeconds(0.2f);
		
		// Map music wins when bMapMusic is set. Otherwise puzzle music restarts unless the
		// location is "Boot" (case-insensitive), in which case nothing plays.
		if( bMapMusic == true )
		{
			StartTitleMusic();
		}
		// Must resume puzzle music if on a puzzle
		else if( !Game.Get.currentLocation.Equals("Boot", StringComparison.OrdinalIgnoreCase))
		{
			PlayPuzzleMusic();
		}
	}
	
	void OnApplicationPauseEvent(ApplicationPauseEvent e)
	{
		// During a Helpshift session, both pause and resume are ignored, so audio is neither
		// destroyed when that screen opens nor restarted when it closes.
		if ( !m_bInHelpshiftSession )
		{
			OnPauseAudioEvent( e.pause );
		}
	}
	
	void OnHelpshiftSessionBeganEvent(zHelpshift.SessionBeganEvent e)
	{
		m_bInHelpshiftSession = true;
	}
	
	void OnHelpshiftSessionEndedEvent(zHelpshift.SessionEndedEvent e)
	{
		m_bInHelpshiftSession = false;
	}
	
	void OnConveyorBeltEvent(ConveyorBeltEvent e)
	{
		// Only the moving state plays a sound; stopping the belt is silent.
		if (e.moving) {
			zAudioController.Play("ConveyorMove");
		}
	}

	void OnIceBlockEvent(IceBlockEvent e)
	{

		switch(e.action)
		{
		case IceBlockEvent.eActions.hit:
			zAudioController.Play("FriendIceHit");
			break;
		case IceBlockEvent.eActions.destroyed:
			// The break sound plays 0.45 s after the destroy event.
			StartCoroutine(BreakIceCR());
			break;
		}


	}

	IEnumerator BreakIceCR()
	{
		yield return new WaitForSeconds(0.45f);
		zAudioController.Play("FriendIceBreak");
	}

	void OnDailyRewardEvents(DailyRewardEvents e)
	{
		switch(e.type)
		{
		case DailyRewardEvents.types.KeyCollect:
			zAudioController.Play("GeneralWhoosh");
			break;
		case DailyRewardEvents.types.CoinCollect:
			zAudioController.Play("GeneralWhoosh");
			break;
		case DailyRewardEvents.types.DaySuccess:
			zAudioController.Play("GameIntroPresent");
			break;
		case DailyRewardEvents.types.KeyCharge:
			zAudioController.Play ("PointsTally");
			break;
		case DailyRewardEvents.types.ChestOpen:
			zAudioController.Play("SuccessStinger");
			break;
		case DailyRewardEvents.types.ChestCollectPowerup:
			zAudioController.Play ("GeneralWhoosh");
			break;
		}
	}

	void OnDisplayBannerNotification(DisplayBannerNotification e)
	{
		zAudioController.Play("AffirmationPopup");
	}

	void OnStarEarnedEvent(StarEarnedEvent e)
	{
		// Unlike the post-game star handler, starCount is used as it is: starCount 2 plays
		// "UIStar2".
		zAudioController.Play("UIStar" + e.starCount,0.5f);
	}

	void OnPuzzleMoveCompleteEvent( PuzzleMoveCompleteEvent e )
	{
		// Each completed move resets the steam-pot pitch, so the next move's bombs start again
		// from step 0.
		nSteamPot = 1;
	}
	
	void OnPuzzlePieceDragTargethitEvent(PuzzlePieceDragTargetHitEvent e)
	{
		// Only drag targets flagged as locks make a sound.
		if (e.m_pPuzzlePiece.IsDragTargetLock)
		{
			zAudioController.Play("KeypadUnlock");
		}
	}
	
	void OnPieceBombStartEvent(PieceBombStartEvent e)
	{
		zAudioController.Play("ToGoBoxStart");
	}
	void OnPieceBombDetonateEvent(PieceBombDetonateEvent e)
	{
		zAudioController.Play("ToGoBoxDetonate");
	}

}
