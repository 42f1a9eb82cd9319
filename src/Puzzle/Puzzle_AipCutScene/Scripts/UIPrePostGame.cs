using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Carries a post-game star event. PostGameStart is raised at the start of every score tally and
/// PostGameStop once the stars are done, both with 0. PostGameCreate is raised per star in success
/// mode, and nStarCount then holds the zero-based star index.
/// </summary>
public class UIPostGameStarEvent : ZGameEvent
{
    public enum state
    {
        PostGameCreate,
        PostGameStart,
        PostGameStop
    }

    public UIPostGameStarEvent.state curState;
    public int nStarCount;
    public UIPostGameStarEvent(UIPostGameStarEvent.state s, int StarCount)
    {
        curState = s;
        nStarCount = StarCount;
    }
}

public class UIPrePostGame : UIPrePostFailCommon 
{
	public int IncrementScoreBy = 100;

    public Transform[] m_Stars;
	public GameObject m_StarPrefab;

    public GameObject[] m_StarsOn;    // puzzle - post game share option requires stars to fully show up in screen so people can see your stars this session

	private int m_nFinalScore;
	private int m_nFinalStars;

	private bool m_bForceFinalScore = false;

	private ZEventBank m_EventBank;

	/// <summary>
	/// This bank is separate from the private one the base creates. Both receive
	/// UIPowerupUnlockPresentationEvent: the base counts holds, this one toggles the forced FTUE
	/// state.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		m_EventBank = new ZEventBank(null
			, ZEventBank.Listener< UIPowerupUnlockPresentationEvent >(OnUIPowerupUnlockPresentationEvent)
			);
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		m_EventBank.RemoveAll();
	}

	void OnUIPowerupUnlockPresentationEvent( UIPowerupUnlockPresentationEvent e )
	{
		switch( e.type )
		{
		case UIPowerupUnlockPresentationEvent.types.Start:
			UIGlobal.instance.forceInFTUE( true );
			break;

		case UIPowerupUnlockPresentationEvent.types.End:
			UIGlobal.instance.forceInFTUE( false );
			break;
		}
	}

    protected override void Awake()
    {        
        base.Awake();

		// Starts the label at zero so the tally in Start counts up from a blank score.
		UIGlobal.setLabelTextSafe( m_scoreLabel, "0" );
    }

    void Start()
    {                        
        StartCoroutine(crStarPres());
    }

	void BuildWinAnim( int nStars )
	{
		// The level number is one-based; index 0 is level 1.
		int levelNumber = Game.Get.selectedLevelIndex + 1;
		GameObject prefab = PostGameAnims.GetRandomPrefab( nStars, levelNumber );
		if( prefab != null )
		{
			m_PostgameAnim = Prefabber.Build( prefab, gameObject.transform );
		}
	}

    IEnumerator crStarPres()
    {
		// Pregame shows the stored star result for the level. Success and fail show the stars from
		// the run just played.
		int nStars = ( mode == eMode.pregame )? Game.Get.progressTracking.GetLevel().stars : (int)Puzzle.get.progressEvent.starLevel;

		// Kept for SetPhotoStarsEnabled, which only grows this many share stars.
		m_nFinalStars = nStars;

		int nScore = 0;

        if ( mode == eMode.success )
		{
			nScore = Puzzle.get.progressEvent.score;
			// Only success mode sets the final score, so in fail or pregame a photo capture shows
			// 0.
			m_nFinalScore = nScore;

			BuildWinAnim( nStars );
        }
        
        int nPrevScore = 0;
        // m_Stars needs at least nStars entries, and in success mode so does starScores.
        for (int i = 0; i < nStars; i++)
        {
            // lets add a little script juice here
            // as each star plays, lets tally up the score as the stars pop on
			if ( mode == eMode.success )
			{
				var scores = Game.Get.selected.starScores;
                // Yielding makes each star wait for its one-second tally. With starScores {1000,
                // 2500, 4000}, the label runs 0→1000 before star 0 appears, then 1000→2500 before
                // star 1.
                yield return StartCoroutine(crRunScore(nPrevScore, scores[i], 1));
                nPrevScore = scores[i];

                ZEventSystem.Raise(new UIPostGameStarEvent(UIPostGameStarEvent.state.PostGameCreate, i));
			}
            // Hides the placeholder child before the lit star is built under the same slot.
            m_Stars[i].GetChild(0).gameObject.SetActive(false);
			var go = Prefabber.Build( m_StarPrefab, m_Stars[i] );
        }

        if ( mode != eMode.pregame )
        {            
            // Not yielded, so PostGameStop below is raised while this last tally is still running.
            // In fail mode both ends are 0, but PostGameStart is still raised.
            StartCoroutine(crRunScore(nPrevScore, nScore, 1));
        }
        else
        {
            // Waits one frame before announcing powerup unlocks.
            yield return null;
            ZEventSystem.Raise(new UIPowerupUnlockEvent());
        }

        ZEventSystem.Raise(new UIPostGameStarEvent(UIPostGameStarEvent.state.PostGameStop, 0));
    }

    /// <summary>
    /// Moves the label from nScore0 to nScore1 over fTime seconds of Time.time. While
    /// Time.timeScale is 0 the tally does not advance.
    /// </summary>
    IEnumerator crRunScore(int nScore0, int nScore1, float fTime)
    {

        float fs0 = nScore0;
        float fs1 = nScore1;

        ZEventSystem.Raise(new UIPostGameStarEvent(UIPostGameStarEvent.state.PostGameStart, 0));

        float fStart = Time.time;

        while (true)
        {
            float fRatio = AIUtils.Ratio(Time.time, fStart, fStart + fTime);

			// During a photo capture the label is pinned to the final score every frame, so the
			// running tally cannot overwrite it.
			if ( m_bForceFinalScore )
			{
				SetScore( m_nFinalScore );
			}
			else
			{
				SetScore( (int)Mathf.Lerp( fs0, fs1, Mathf.Min(1f, fRatio)) );
			}

            if (fRatio >= 1f)
            {
				SetScore( nScore1 );
                break;
            }
            yield return null;
        }
    }

	void SetScore( int nScore )
	{
		// "N0" adds group separators and drops decimals, e.g. 12345 shows as "12,345" under an
		// English culture.
		UIGlobal.setLabelTextSafe( m_scoreLabel, nScore.ToString( "N0" ) );
	}

	protected override void PreparePhotoMomentCapture()
	{
		base.PreparePhotoMomentCapture();

		SetScore( m_nFinalScore );

		// Set after the score so a tally still running keeps showing the final score from the next
		// frame on.
		m_bForceFinalScore = true;

		SetPhotoStarsEnabled( true );
	}

	protected override void EndPhotoMomentCapture()
	{
		base.EndPhotoMomentCapture();

		m_bForceFinalScore = false;

		SetPhotoStarsEnabled( false );
	}

	void SetPhotoStarsEnabled( bool bEnable )
	{
        // puzzle - post game share option requires stars to fully show up in screen so people can see your stars this session
        // @NOTE: Using scaling instead of enabling/disabling as the objects would then have to 
        // be moved to another layer and camera, which might not be visible by during the puzzle. 

        // Scaling to zero is cheaper than having the engine handles additional layers and cameras
        // in the background that could, in theory, be needed. Also, as an implementation detail, 
        // the sharing script will try to take a screenshot of the background elements when a 
        // texture is aliased with a foreground render atlas, which converts it from a UI texture
        // to a game texture. Causing flickers in the screenshot but visible in game.  

        if (m_StarsOn != null)
        {
            for (int i = 0; i < m_StarsOn.Length; ++i)
            {
                if (m_StarsOn[i] != null)
                {
                    // Star i is full size only while enabling and i < m_nFinalStars. With 2 final
                    // stars and 3 entries, entries 0 and 1 scale to one and entry 2 to zero;
                    // disabling zeroes all of them.
                    bool bScaleOn = (bEnable && i < m_nFinalStars);
                    Vector3 vecScale = bScaleOn ? Vector3.one : Vector3.zero;
                    m_StarsOn[i].transform.localScale = vecScale;
                }
            }
        }
    }
}
