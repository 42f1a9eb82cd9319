/*
 * Shared base for the pre-game, success and fail popups around a puzzle level. Awake picks the
 * mode: no puzzle or a retry gives pregame, and otherwise goalAchieved decides between success and
 * fail. It then shows the matching root and, in pregame, builds purchasable powerup buttons and
 * stacked give-away icons. OnEnable registers listeners that OnDisable removes. UI messages drive
 * powerup buying through a confirm popup and a coin purchase coroutine, toggle the give-away, and
 * share the score, which freezes time and hides share objects until "NoThanks" restores them.
 * Pregame also spawns random ambient characters on a timer unless an unlock presentation holds
 * them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class UIPrePostFailCommon : MonoBehaviour 
{
	public enum eMode
	{
		pregame, success, fail
	}

	/// <summary>
	/// Number of give-away queue entries peeked in pregame and shown stacked.
	/// </summary>
	const int nGiveWaysInStack = 3;
	/// <summary>
	/// Debug-menu key, read with a default of true in OnEnable and OnAnimatorEvent and registered
	/// with a default of false in AddDebugMenuEntries.
	/// </summary>
	const string SnapAnytimeKey = "Share/Post Game Snap Anytime";

	/// <summary>
	/// BaseAmbientCharacters is the full pool; TempAmbientCharaters is the draw pile, refilled from
	/// the pool only when empty, so each character appears once per cycle before any repeats.
	/// </summary>
	public List< GameObject > BaseAmbientCharacters = new List< GameObject >();
	private List< GameObject > TempAmbientCharaters = new List< GameObject >();
	
    public GameObject m_PreGame;
    public GameObject m_Success;
    public GameObject m_Fail;
    public Transform[] m_Powerups;
    public GameObject m_PowerupButton;
    public GameObject m_ConfirmPowerupPrefab;
    public UILabel m_scoreLabel;
    public Transform m_GiveAwayPowerupMarker;
    public GameObject m_GiveAwayPowerupCheckBox;
    public GameObject m_GiveAwayPowerupCheckMark;
	public Collider m_PlayButtonCollider;

	/// <summary>
	/// For capturing post-game screenshots/movies
	/// </summary>
	public List< GameObject >	m_DisableForShareObjects;
	public GameObject			m_AnimPieces;
	public GameObject			m_ShareButton;
	public GameObject			m_SnapAnytimeButton;
	public GameObject			m_ScreenShotPlane;
	public GameObject			m_Flash;

	GameObject m_ConfirmPowerupInstance;
	PowerupInventoryEvent.Inventory m_selected;
    /// <summary>
    /// Set only in Awake; most other behaviour here branches on it.
    /// </summary>
    public eMode mode { get; private set; }
    public bool isRetry { get; private set; }

    /// <summary>
    /// A counter rather than a flag, so overlapping unlock presentations hold the ambient
    /// characters until every Start has had its End.
    /// </summary>
    int m_HoldAmbientCharacters = 0;

	protected GameObject m_PostgameAnim;
	private ZEventBank m_EventBank;
	private Texture2D m_ShareScreenshot;
	/// <summary>
	/// Set when this popup's own dismiss event arrives; after that, present events for it refresh
	/// the anim pieces' render queue.
	/// </summary>
	private bool m_bHasBeenDismissed = false;

    private bool m_UseGiveAwayPowerup;
    private List<GameObject> m_GiveAwayPowerupIcons = new List<GameObject>();

    protected virtual void Awake()
	{		    
        // Puzzle.get null gives pregame with isRetry false; an existing puzzle flagged as a retry
        // gives pregame with isRetry true; any other case becomes success or fail from
        // goalAchieved.
        if (Puzzle.get == null || Puzzle.get.isRetry)
        {
            mode = eMode.pregame;
            isRetry = Puzzle.get != null;
        }
        else
        {
            mode = Puzzle.get.progressEvent.goalAchieved ? eMode.success : eMode.fail;
        }
		
		UIGlobal.setActiveSafe(m_PreGame,	mode == eMode.pregame);
		UIGlobal.setActiveSafe(m_Success,	mode == eMode.success);
		UIGlobal.setActiveSafe(m_Fail,		mode == eMode.fail);
		
		if (mode == eMode.pregame)
		{
			PowerupInventoryEvent pie = Game.Get.powerupInventory;

            pie.FTUEReset();

			int powerupCount = 0;
			// Non-purchasable powerups are skipped, and the loop stops once every m_Powerups slot
			// is filled. powerupCount advances only when a button is built. Pregame powerups are
			// force-disabled but still get a button.
			foreach (var inv in pie.getInvList(true))
			{
                Powerup p = inv.getPowerup;
                // This pull-away early return might be a little dangerous if we ever get purchaseable things like items and
                // other nondraggable things as powerups. Otherwise it allows us to discard a no-longer-usefull list declaration.
                if (!p.m_Purchaseable)
				{
					continue;
				}

				if (powerupCount >= m_Powerups.Length)
				{
					break;
				}

                if (p != null && p.m_PreGame)
                {
                    inv.ForceDisabled();
                }

                GameObject pow = Prefabber.Build(m_PowerupButton, m_Powerups[powerupCount++]);
				pow.GetComponent<UIPowerup>().setup(inv);
			}

            // Clears icons from any earlier build before the give-away queue is shown again.
            DestroyGiveAwayIcons();

            List<PowerupInventoryEvent.GiveAwayPowerupQueueEntry> qPeekGiveAwayPowerup = pie.PeekNGiveAwayPowerups( nGiveWaysInStack );
            int giveAwayQueueIndex = 0;
            for ( int i = 0; i < qPeekGiveAwayPowerup.Count; i++ )
            {
                PowerupInventoryEvent.GiveAwayPowerupQueueEntry tempGiveAwayPowerupQueueEntry = qPeekGiveAwayPowerup[i];
                Powerup tempGiveAwayPowerup = ( tempGiveAwayPowerupQueueEntry != null ) ? tempGiveAwayPowerupQueueEntry.m_Powerup : null;

                // Only usable entries get an icon. giveAwayQueueIndex counts the displayed icons,
                // while i keeps the queue position passed to InitializeForPregameQueueDisplay, so
                // skipped entries leave gaps in i but not in the offset.
                if ((tempGiveAwayPowerup != null) && tempGiveAwayPowerup.CanUse())
                { 
                    // Only the first displayed give-away is force-unlocked, force-enabled and
                    // logged.
                    if (giveAwayQueueIndex == 0)
                    {
                        // Analytics for the Top Giveaway: #786
                        PowerupInventoryEvent.Inventory invSingle = tempGiveAwayPowerup.GetInventory();
                        invSingle.ForceUnlocked(); // in case button enabled PYR-58273
                        invSingle.ForceEnabled(); // default to wanting to use give away powerup if you have it - tap button to opt out of using it.

                        SOList soListPowerupParams = new SOList() {
                            { "GiveAwayPowerupType", tempGiveAwayPowerup.m_GiftType.ToString() },
                            { "GiveAwayPowerupGiftParameter", tempGiveAwayPowerupQueueEntry.m_GiftParameter },
                            { "LevelNumber", Game.Get.selectedLevelIndex + 1 }
                        };
                        // NOTE - this is non-gated; do not trust unlocked param
                        Analytics.LogEventUP(
                            "Engagement", 
                            "GiveAwayPowerup",
                            "PreGame",
                            "QueueDisplay",
                            soListPowerupParams);
                    }

                    GameObject giveAwayPowerup = Prefabber.Build(tempGiveAwayPowerup.m_Prefab, m_GiveAwayPowerupMarker);
                    m_GiveAwayPowerupIcons.Add(giveAwayPowerup);

                    // Each displayed icon is shifted 10 units right and up per earlier icon, so
                    // the third one gets +20 on x and y.
                    float offset = giveAwayQueueIndex * 10;
                    giveAwayPowerup.transform.localPosition = new Vector3(giveAwayPowerup.transform.localPosition.x + offset,
                        giveAwayPowerup.transform.localPosition.y + offset,
                        giveAwayPowerup.transform.localPosition.z);

                    GiveAwayIcon giveAwayIcon = giveAwayPowerup.GetComponent<GiveAwayIcon>();
                    if (giveAwayIcon != null)
                    {
                        giveAwayIcon.InitializeForPregameQueueDisplay( i, tempGiveAwayPowerupQueueEntry.m_GiftParameter );
                    }
                    UIGlobal.setActiveSafe(giveAwayPowerup, true);

                    ++giveAwayQueueIndex;
                }
            }

            if (giveAwayQueueIndex > 0) // have some give aways, and we might need to bump the z up, so stick a panel on it
            { 
			    // The added panel starts at depth 20; crShowGiveAwayFTUE later raises it to 100.
			    UIPanel uiGivePanel = m_GiveAwayPowerupMarker.gameObject.AddComponent< UIPanel >();
			    uiGivePanel.depth = 20;
            }

            if (m_GiveAwayPowerupCheckBox != null)
            {
		        // The opt-out checkbox is shown only when at least one give-away icon was
		        // displayed.
		        m_GiveAwayPowerupCheckBox.SetActive(giveAwayQueueIndex > 0);
            }
		}
			
        // Tracks the popup as "puzzle_" plus the mode name, for example "puzzle_fail".
        Analytics.TrackPopup(gameObject, "puzzle_" + mode.ToString());
    }

    protected virtual void OnDestroy()
    {
        DestroyGiveAwayIcons();
    }

    protected virtual void OnEnable()
    {
        // Each enable creates a new bank, whose listeners last until RemoveAll in OnDisable.
        m_EventBank = new ZEventBank(null
			, ZEventBank.Listener< UIMessageEvent >(OnUIMessageEvent)
			, ZEventBank.Listener< UIPowerupUnlockPresentationEvent >(OnUIPowerupUnlockPresentationEvent)
			, ZEventBank.Listener< AnimatorEvent >(OnAnimatorEvent)
			, ZEventBank.Listener< UIPopupAnimator.PresentEvent >(OnPopupAnimatorPresentEvent)
			, ZEventBank.Listener< UIPopupAnimator.DismissEvent >(OnPopupAnimatorDismissEvent)
		);

		// Ambient characters are never started on low-memory devices.
		if( !zApplication.isLowMemoryDevice )
		{
			StartCoroutine( StartPrePostAmbientCharacters() );
		}

		if( DebugMenu.GetBool(SnapAnytimeKey, true) )
		{
			m_SnapAnytimeButton.SetActive( true );
		}

		if( m_ShareButton != null )
		{
			m_ShareButton.SetActive( true );
		}

        // Each enable resets the give-away preference to on, which matches the ForceEnabled call
        // in Awake.
        m_UseGiveAwayPowerup = true;

        // The give-away tutorial runs only if Awake displayed at least one icon.
        if (m_GiveAwayPowerupIcons.Count > 0)
        { 
            StartCoroutine(crShowGiveAwayFTUE());
        }
    }

	protected virtual void OnDisable()
	{
		m_EventBank.RemoveAll();
		zAudioController.Stop("PointsTally", 0.2f);
	}

    private void DestroyGiveAwayIcons()
    {
        if (m_GiveAwayPowerupIcons != null)
        {
            for (int i = 0; i < m_GiveAwayPowerupIcons.Count; ++i)
            {
                GameObject giveAwayIcon = (GameObject)m_GiveAwayPowerupIcons[i];
                Destroy(giveAwayIcon);
            }
            m_GiveAwayPowerupIcons.Clear();
        }
    }

	void OnUIPowerupUnlockPresentationEvent( UIPowerupUnlockPresentationEvent e )
	{
		switch( e.type )
		{
		case UIPowerupUnlockPresentationEvent.types.Start:
            // The play button stays unclickable from Start until the matching End.
            ++m_HoldAmbientCharacters;

			if (m_PlayButtonCollider != null)
			{
				m_PlayButtonCollider.enabled = false;
			}
			break;

		case UIPowerupUnlockPresentationEvent.types.End:
			--m_HoldAmbientCharacters;

			if (m_PlayButtonCollider != null)
			{
				m_PlayButtonCollider.enabled = true;
			}
			break;
		}
	}

	/// <summary>
	/// Toggles every listed object and the enabled state of each ActiveAnimation under
	/// m_AnimPieces, inactive children included. It is called with false before sharing and with
	/// true afterwards.
	/// </summary>
	void SetShareObjectsEnabled( bool bEnable )
	{
		foreach( GameObject go in m_DisableForShareObjects )
		{
			go.SetActive( bEnable );
		}
	
		if( m_AnimPieces != null )
		{
			// Disable/enable the starting dialog if user starts the recording somewhere within the window.
			ActiveAnimation[] anims = m_AnimPieces.GetComponentsInChildren< ActiveAnimation >( true );
			foreach( ActiveAnimation anim in anims )
			{
				anim.enabled = bEnable;
			}
		}
	}

	void OnUIMessageEvent( UIMessageEvent e )
	{
		switch( e.buttonZ.m_ClickCommand )
		{
		// Keeps the plane's height and sets its width to the screen aspect, so a y of 1 on a
		// 1920x1080 screen gives an x of about 1.78. Nothing happens without a plane.
		case "sharephotomoment":
			if( m_ScreenShotPlane != null )
			{
				Vector3 vs = m_ScreenShotPlane.transform.localScale;
				vs.x = vs.y * ( (float)Screen.width / (float)Screen.height );
				m_ScreenShotPlane.transform.localScale = vs;
				m_ScreenShotPlane.SetActive( true );
				ShareScore();
			}
			break;

		case "sharescore":
			ShareScore();
			break;

		// Undoes ShareScore: a UIShare coroutine takes the time scale back from 0 (arguments 1 and
		// 15), the share objects return and the plane hides.
		case "NoThanks":
			StartCoroutine( UIShare.crForceTimeScale( 1f, 15 ) );
			SetShareObjectsEnabled( true );
			m_ScreenShotPlane.SetActive( false );
			break;

		case "buypowerup":
			// This "can we enable the button" flag was AnyModalPopup(); but
			// the new screenshot stuff creates a popup overlay behind the tray
			// preventing us from selecting anything. However, removing the popup 
			// probably would break other things since I'm guessing the tray is 
            // used like a popup in more than one scene.

			bool bOkayToRespondToMessage = false;
			// Outside pregame the flag stays false. The press is handled only while the flag is
			// false and no confirm popup is open.
			if ((mode == eMode.pregame) && !isRetry)
			{
				bOkayToRespondToMessage = UIGlobal.instance.isModalDialogActive();
			}
			else if ((mode == eMode.pregame) && isRetry)
			{
				// see note above
				bOkayToRespondToMessage = (UIGlobal.instance.topPopup() == null);
			}

			if (!bOkayToRespondToMessage && (m_ConfirmPowerupInstance == null))
			{
				UIPowerupButton b = e.buttonZ.gameObject.GetComponent<UIPowerupButton>();

				PowerupInventoryEvent.Inventory inv = b.GetInventory();

                m_selected = inv;

                // A buyable or locked powerup opens the confirm popup and blocks the puzzle's back
                // button; any other powerup just toggles whether it is used.
                if (m_selected.canBuy || !m_selected.unlocked)
                {
                    m_ConfirmPowerupInstance = UIPrefabber.Build(m_ConfirmPowerupPrefab);

                    UIPowerup uiPowerup = m_ConfirmPowerupInstance.GetComponentInChildren<UIPowerup>();

                    if (uiPowerup != null)
                    {
                        uiPowerup.setup(m_selected);
                    }


                    UIGlobal.instance.pushPopup(m_ConfirmPowerupInstance);

                    if (Puzzle.get != null)
                    {
                        Puzzle.get.HackDisableBackButton = true;
                    }
                }
                else
                {
                    m_selected.toggleEnabled();
                }
            }
			break;
		// Cancel and back both close the confirm popup, and only when one exists.
		case "cancelbuypowerup":
			if( m_ConfirmPowerupInstance != null )
			{
				destroyPurchasePowerup();
			}
			break;
        case "backbutton":
        if (m_ConfirmPowerupInstance != null)
            {
                destroyPurchasePowerup();
            }
            break;
		case "confirmBuyPowerup":
			// Buys with the selected powerup's coin product id; m_selected is cleared only on
			// success.
			if (m_selected != null)
			{
                StartCoroutine(BuyPowerUpCR(m_selected.getPowerup.m_CoinProductID));
			}
			break;
        case "toggleGiveAway":
                // The preference flips first. It is applied to the inventory and the checkmark,
                // and logged with its new value, only when the queue head exists and is usable.
                m_UseGiveAwayPowerup = !m_UseGiveAwayPowerup;
                PowerupInventoryEvent.GiveAwayPowerupQueueEntry firstGiveAwayPowerupEntry = Game.Get.powerupInventory.PeekGiveAwayPowerup();
                Powerup firstGiveAwayPowerup = ( firstGiveAwayPowerupEntry != null ) ? firstGiveAwayPowerupEntry.m_Powerup : null;
                if (( firstGiveAwayPowerup != null) && firstGiveAwayPowerup.CanUse())
                {
                    SOList soListPowerupParams = new SOList() {
                        { "Value", m_UseGiveAwayPowerup }
                    };
                    // NOTE - this is non-gated; do not trust unlocked param
                    Analytics.LogEventUP(
                        "Engagement", 
                        "GiveAwayPowerup",
                        "PreGame",
                        "toggleGiveAway",
                        soListPowerupParams);
                    
                    PowerupInventoryEvent.Inventory inv = firstGiveAwayPowerup.GetInventory();
                    if (m_UseGiveAwayPowerup)
                    {
                        inv.ForceEnabled();
                    }
                    else
                    {
                        inv.ForceDisabled();
                    }

                    m_GiveAwayPowerupCheckMark.SetActive(m_UseGiveAwayPowerup);
                }
            break;
		}
	}

	void ShareScore()
	{
		// Score (with group separators), 1-based level and store link are passed as the three
		// format arguments, in that order.
		int nScore = Puzzle.get.progressEvent.score;
		int nLevel = Game.Get.selectedLevelIndex + 1;
		string sStoreLink = zApplication.instance.m_AppStoreLink;
		string sTitle = Localization.Get( "#UI_GameTitle" );
		string sMessage = string.Format( Localization.Get( "#Share_HighScore_Msg" ), nScore.ToString( "N0" ), nLevel.ToString(), sStoreLink );

		// Time stays frozen at 0 until the "NoThanks" handler restores it.
		Time.timeScale = 0f;
		SetShareObjectsEnabled( false );

		ZEventSystem.Raise( new ShareMessageEvent( "PostGameShare", ShareMessageEvent.MsgType.choose, null, sTitle, sMessage, null, false, "CrazyKitchen.png", null, null, null ) );
	}

	IEnumerator BuyPowerUpCR(string sID)
	{
        CPurchaseResult oPurchaseResult = new CPurchaseResult();
        CoinPurchaseProduct oProduct = CoinPurchaseProducts.instance.getProduct( sID );
        // Exits quietly when the product is unknown or the selection was cleared meanwhile.
        if ( oProduct == null || m_selected == null ) { yield break; }

		CParseWalletModifierSpend oModifier = new CParseWalletBuyPowerUpsModifier(oProduct, m_selected);
		yield return StartCoroutine(CoinPurchaseProducts.instance.tryPurchaseProductCR(sID, oPurchaseResult, oModifier));

		// Only Success counts; any other result leaves the confirm popup open and the selection
		// kept.
		bool bSuccess = oPurchaseResult.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.Success;

        powerupPurchaseCompleted(bSuccess, oPurchaseResult.m_nTotalPurchaseCents);
	}

    private void powerupPurchaseCompleted(bool bSuccess, int nTotalPurchaseCents)
    {
        if (bSuccess)
        {
            m_selected.buy(false, nTotalPurchaseCents, null);
            m_selected = null;
            destroyPurchasePowerup();
        }
    }

	/// <summary>
	/// Pops the top popup and forgets the confirm instance. The puzzle's back button is re-enabled
	/// one frame later, not immediately.
	/// </summary>
	void destroyPurchasePowerup()
	{
		if (Puzzle.get != null)
		{
			StartCoroutine(HackDisableBackButtonCR());
		}

		UIGlobal.instance.popPopup(true, true);
		m_ConfirmPowerupInstance = null;
	}

	IEnumerator HackDisableBackButtonCR()
	{
		yield return null;
		Puzzle.get.HackDisableBackButton = false;
	}

	/// <summary>
	/// Runs only in pregame: after 2 s, and then every 5 to 8 s, it activates a random character
	/// left in the pile unless held. It rewinds all of the character's TweenPositions, plays the
	/// second one forward, removes the character from the pile and raises an enter/exit event. It
	/// ends only if the base pool is empty.
	/// </summary>
	IEnumerator StartPrePostAmbientCharacters()
	{
		if( mode == eMode.pregame )
		{
			yield return new WaitForSeconds( 2f );
			while( true )
			{
				
				yield return new WaitForSeconds( UnityEngine.Random.Range( 5f, 8f ) );
                                                                
                if( m_HoldAmbientCharacters == 0 )
				{
					if( TempAmbientCharaters.Count <= 0 )
					{
						TempAmbientCharaters = new List< GameObject >( BaseAmbientCharacters );

						if( TempAmbientCharaters.Count == 0 )
						{
							break;
						}
					}

					// The integer Range excludes its max, so the index is always within the pile.
					int nCharacers = UnityEngine.Random.Range( 0, TempAmbientCharaters.Count );

					TempAmbientCharaters[ nCharacers ].SetActive( true );

					TweenPosition[] TweenMove = TempAmbientCharaters[ nCharacers ].GetComponentsInChildren< TweenPosition >();

					foreach( TweenPosition Tween in TweenMove )
					{
						Tween.ResetToBeginning();
					}

					TweenMove[ 1 ].PlayForward();

					TempAmbientCharaters.RemoveAt( nCharacers );
					ZEventSystem.Raise( new UIPreGameFriendEnterExitEvent() );
				}
			}
		}
	}

	public void OnDisableFriend()
	{
	}

	public void FinishEntryAnimation()
	{
		StartCoroutine( FinishEntryAnimationCR() );
	}

	/// <summary>
	/// Raises the enter/exit event 1.5 s after FinishEntryAnimation is called.
	/// </summary>
	IEnumerator FinishEntryAnimationCR()
	{
		yield return new WaitForSeconds( 1.5f );

		ZEventSystem.Raise( new UIPreGameFriendEnterExitEvent() );
	}

	void OnAnimatorEvent( AnimatorEvent e )
	{
		// With snap-anytime on, its default, animator events are ignored.
		if( DebugMenu.GetBool(SnapAnytimeKey, true) )
		{
			return;
		}

		switch( e.animatorEvent )
		{
		case "PhotoMomentCapture":
			break;
		}
	}

	/// <summary>
	/// Hook pair that subclasses extend; the base hides the share objects here, and End shows them
	/// again along with the share button.
	/// </summary>
	protected virtual void PreparePhotoMomentCapture()
	{
		SetShareObjectsEnabled( false );
	}

	protected virtual void EndPhotoMomentCapture()
	{
		SetShareObjectsEnabled( true );
	
		if( m_ShareButton != null )
		{
			m_ShareButton.SetActive( true );
		}
	}

	/// <summary>
	/// Waits for the end of the frame so rendering is complete before ReadPixels copies the full
	/// screen into an RGB24 texture without mipmaps. The texture goes onto the screenshot plane,
	/// then the flash, freeze and end of the capture follow.
	/// </summary>
	IEnumerator crCaptureScreenshotToTexture()
	{
		// Take the screenshot at the end of the frame
		yield return new WaitForEndOfFrame();
		m_ShareScreenshot = new Texture2D( Screen.width, Screen.height, TextureFormat.RGB24, false );
		m_ShareScreenshot.ReadPixels( new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		m_ShareScreenshot.Apply();

		if( m_ScreenShotPlane != null )
		{
			m_ScreenShotPlane.GetComponent< Renderer >().material.mainTexture = m_ShareScreenshot;
		}

		if( m_Flash != null )
		{
			m_Flash.SetActive( true );
		}

		// We call this here instead of around when we set m_ScreenShotPlane->true because it is possible
		// that screenshot is not enabled yet but 'yield return new WaitForEndOfFrame();'from a previous 
		// frame would be the same (ie: with multiple cameras). I'd rather the screenshot plane is in place
		// before we pause the frame.
		ZEventSystem.Raise( new CutsceneFreeze() );


		EndPhotoMomentCapture();
	}

	void OnPopupAnimatorPresentEvent( UIPopupAnimator.PresentEvent e )
	{
		// Refreshes only for this popup's own present event, and only after it has been dismissed
		// once.
		if( e.m_pPopupAnimator.gameObject == gameObject && m_bHasBeenDismissed && m_AnimPieces != null )
		{
			RenderQueueOverride pAnimPiecesRenderQueueOverride = m_AnimPieces.GetComponent< RenderQueueOverride >();
			if( pAnimPiecesRenderQueueOverride != null )
			{
				pAnimPiecesRenderQueueOverride.ForceUpdate();
			}
		}
	}

	void OnPopupAnimatorDismissEvent( UIPopupAnimator.DismissEvent e )
	{
		if( e.m_pPopupAnimator.gameObject == gameObject )
		{
			m_bHasBeenDismissed = true;
		}
	}

    private IEnumerator crShowGiveAwayFTUE()
    {
        // Shown at most once, tracked by a local save flag, and skipped while another FTUE is
        // active. While it shows, the give-away panel rises to depth 100 and each icon's widget
        // depths are raised by 200.
        yield return new WaitForSeconds(0.5f);
        bool bHasSeenGiveAwayFTUE = LocalSaveData.getBool("HasSeenGiveAwayFTUE", false);
        if ( !bHasSeenGiveAwayFTUE && !UIGlobal.instance.isInFTUE() ) /* and we haven't seen the powerup FTUE yet (unlocking powerups) */
        {
            List<string> sMessage = new List<string>();
            sMessage.Add(Localization.Get("#FTUE_Giveaways_Explanation_01"));
            sMessage.Add(Localization.Get("#FTUE_Giveaways_Explanation_02"));

            UITutorialDialog.DialogDoneCallback pNullCallback = null;
            bool bDontShowTap = true;
            ZEventSystem.Raise(new DisplayFTUEEvent(sMessage, true, pNullCallback, DisplayFTUEEvent.eParams.Default, bDontShowTap, false));

            UIPanel pPanel = m_GiveAwayPowerupMarker.gameObject.GetComponent<UIPanel>();
            if (pPanel != null)
            {
                pPanel.depth = 100;
            }
            for (int i = 0; i < m_GiveAwayPowerupIcons.Count; ++i)
            {
                GameObject pGiveAwayIconObject = m_GiveAwayPowerupIcons[i];
                GiveAwayIcon pGiveAwayIcon = (pGiveAwayIconObject != null) ? pGiveAwayIconObject.GetComponent<GiveAwayIcon>() : null;
                if (pGiveAwayIcon != null)
                {
                    pGiveAwayIcon.ForceAddWidgetDepths(200);
                }
            }
            bHasSeenGiveAwayFTUE = true;
            LocalSaveData.setBool("HasSeenGiveAwayFTUE", bHasSeenGiveAwayFTUE);
        }
    }

    /// <summary>
    /// Registers the snap-anytime toggle in the debug menu with a default of false.
    /// </summary>
    public static void AddDebugMenuEntries()
	{
		DebugMenu.AddBool(SnapAnytimeKey, false, null, false, null);
	}
}
