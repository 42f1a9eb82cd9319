using UnityEngine;
using System.Collections.Generic;
using System.Collections;
#if UNITY_EDITOR
using UnityEditor;
#endif

//--Item Class---------------------------
public class PowerupPresentation
{
    public bool m_bForcedFinished = false; // ensure this is always false for animation powerups so they can play out
    private UIPowerupActivationScreen m_ActivationScreen;

    public GameObject uiGameObject { get; private set; }
    public AnimationConnector animCon { get; private set; }
    public PowerupInventoryEvent.Inventory inv { get; private set; }

    public bool finished
    {
        get { return m_bForcedFinished || (this.uiGameObject == null); }
    }

    private Transform tZap { get; set; } // either the full powerup CourseOS or just the Zap strip
    private Vector3 vZapScale { get; set; }

    // wait for the animation to end or the start piece to fly to the end location (whichever comes first)
    public bool wait
    {
        get
        {
            if ( this.finished ) return false;

            for ( ; ; )
            {
                string str = this.animCon.DequeueEvent;
                switch ( str )
                {
                    case "": return true;
                    case "OnTarget": return false;
                }
            }
        }
    }

    public PowerupPresentation(PowerupInventoryEvent.Inventory puInventory, bool bPregame, Transform tStart, Transform tPuzzlePiece = null, PuzzlePieceMod.DestList destList = null)
    {
        this.inv = puInventory;
        GameObject pres = null;
        if ( bPregame )
        {
            if ( inv.IsGiveAway() && inv.getPowerup.ShouldDiscardGiveAwayForCurrentLevel() )
            {
                pres = Game.Get.m_PowewrupsDB.m_PowerupSetupFizzledGiveAwayPrefab;
            }
            else
            {
                pres = this.inv.getPowerup.m_PresPregame;
            }

        }
        else
        {
            pres = this.inv.getPowerup.m_PresActivation;
        }

        if ( pres == null ) return;

        if ( pres.layer == LayerMask.NameToLayer( "UI2D" ) )
        {
            this.uiGameObject = UIPrefabber.Build(pres, tStart, null);
        }
        else
        {
            this.uiGameObject = Prefabber.Build(pres, tStart, false);
        }

        Puzzle.get.goTracker.Add(this.uiGameObject, false, false);

        // Create the Activation Screen
        if ( !bPregame )
        {
            if ( !(inv.IsGiveAway() && inv.getPowerup.ShouldDiscardGiveAwayForCurrentLevel()) )
            {
                if ( this.inv.getPowerup.m_PresActivationScreen != null )
                {
                    GameObject pActivationScreenGO = UIPrefabber.Build(this.inv.getPowerup.m_PresActivationScreen);
                    m_ActivationScreen = pActivationScreenGO.GetComponent<UIPowerupActivationScreen>();
                    if ( m_ActivationScreen != null )
                    {
                        m_ActivationScreen.SetPowerup(this.inv);
                    }
                }
            }
        }

        this.animCon = this.uiGameObject.GetComponent<AnimationConnector>();
        foreach ( Transform t in this.animCon.m_Path )
        {
            if ( t == null ) continue;
            switch ( t.name )
            {
                case "Start":
                    this.animCon.SetTarget(t, tStart, false);
                    break;
                case "PuzzlePiece":
                    this.animCon.SetTarget(t, tPuzzlePiece, false);
                    break;
                case "A":
                case "B":
                    // see PuzzlePiece.Cleanup() !!
                    Vector3 vOldPos = tStart.localPosition;
                    Vector3 zDir = tStart.rotation * Vector3.right; // parent rotation is ignored by localPosition which works in the wrong space 
                    zDir.z = 0f;
                    tStart.localPosition = destList.vStart // experiment with vZapDist: -2f,+4f scaled by a random factor, good results: 1f/2f 
                        + (t.name == "A" ? -2f * zDir : +4f * zDir);

                    this.animCon.SetTarget(t, tStart, true);
                    tStart.localPosition = vOldPos;
                    break;
                case "zap":
                    tZap = t;
                    vZapScale = tZap.localScale;
                    break;
            }
            // Hack to adjust WorldToGUI CameraTransforms so that the direction is according to the GUI Tag. Coz Iam lazy.
            t.localRotation = Quaternion.Euler( Vector3.Scale(t.localRotation.eulerAngles, new Vector3(1, 1, -1)) ); 
        }
    }

    public void SetClip(string sClip) { this.animCon.SetClip(sClip); }

    public void Play() { this.animCon.m_Animation.Play(); }

    public void Kill()
    {
        ZDestroy.Destroy( this.uiGameObject, 0f, true );

        if ( m_ActivationScreen != null )
        {
            ZDestroy.Destroy( m_ActivationScreen.gameObject, 0f, true );
        }
    }

    public void CancelButtonEnable( bool bEnable, bool bAutoDismissIfDisabled = true )
    {
        if ( !this.finished && m_ActivationScreen != null )
        {
            UIGlobal.setActiveSafe( m_ActivationScreen.m_CancelButton, bEnable );
        }

        if ( !bEnable && bAutoDismissIfDisabled )
        {
            DismissActivationScreen();
        }
    }

    private void DismissActivationScreen()
    {
        if ( m_ActivationScreen != null )
        {
            UIPopupAnimator.DismissAndDestroy( m_ActivationScreen.gameObject );
            m_ActivationScreen = null;
        }
    }

    public int pieceTossActive { get; private set; }
    public IEnumerator PieceToss(PuzzlePiece ppOld, GameObject prefab)
    {
        ZEventSystem.Raise( new PuzzlePresentationEvent( PuzzlePresentationEvent.types.PowerupTossToBoard ) );

        GameObject goPieceAnim = Prefabber.Build(this.animCon.m_Path[3].gameObject, this.animCon.transform, true);
        goPieceAnim.SetActive(true);
        ++pieceTossActive;

        AnimationConnector ptAnimCon = goPieceAnim.GetComponent<AnimationConnector>();
        PuzzlePieceMod ppm = prefab.GetComponent<PuzzlePieceMod>();
        if ( ppm == null )
        {
            GameObject goPP = Prefabber.Build(prefab, goPieceAnim.transform, true);
            ptAnimCon.m_Object = goPP.transform;
            System.Array.ForEach(goPP.GetComponentsInChildren<Transform>(), delegate(Transform trans) { trans.gameObject.layer = goPieceAnim.layer; } );
        }
        ptAnimCon.SetTarget(ptAnimCon.m_Path[0], this.animCon.m_Object.transform, true);
        ptAnimCon.SetTarget(ptAnimCon.m_Path[1], ppOld.transform, true);
        while ( ptAnimCon.GetComponent<Animation>().isPlaying ) yield return null;

        if ( ppm != null )
        {
            BoardSpot bs = ppOld.boardSpot;
            bs.AddSticky(prefab, (CRPair.eRelatives)UnityEngine.Random.Range(0, 8) );
            bs.ApplyStickies();
        }
        else
        {
            Puzzle.get.ReplacePiece( ppOld.boardSpot, prefab.GetComponent<PuzzlePiece>() );
        }

        ZDestroy.Destroy(goPieceAnim, 0f, true); // at least wait for delayed explosion child particle instantiation
        --pieceTossActive;
    }

    public IEnumerator crWaitForHammerHit()
    {
        // filthy hack - wait for the hammer to hit the target before proceeding (this can go or be replaced
        // with a receiver that returns true once certain animation events have happened)
        if ( this.uiGameObject.GetComponent<FriendBuilder>() != null
            || this.uiGameObject.GetComponentInChildren<FriendBuilder>() != null )
        {
            m_bHammerHitOnTarget = false;
            ZEventSystem.AddListener<AnimatorEvent>( OnAnimatorEvent );
            while ( m_bHammerHitOnTarget != true )
            {
                yield return null;
            }
            ZEventSystem.RemoveListener<AnimatorEvent>( OnAnimatorEvent );
        }
        else
        {
            m_bHammerHitOnTarget = true;
        }
    }

    private bool m_bHammerHitOnTarget = false;
    public void OnAnimatorEvent( AnimatorEvent e )
    {
        switch( e.animatorEvent )
        {
            case "HammerHitOnTarget":
            case "MixerOnTarget":
            case "DoubleSpatulaOnTarget":
                m_bHammerHitOnTarget = true;
                break;
        }
    }
    public void SetupForFTUEPiece( PuzzlePiece pPiece )
    {
        CommonLevelSetRes.ePrefabTypes type = (CommonLevelSetRes.ePrefabTypes)(-1);
        string sKey = null;
        Game.Get.levelSetPrefabs.TryGetUniquePrefabType( pPiece.prefab, out type );
        switch( type )
        {
            case CommonLevelSetRes.ePrefabTypes.P1:
                sKey = "#Powerup_Select_P1";
                break;
            case CommonLevelSetRes.ePrefabTypes.P2:
                sKey = "#Powerup_Select_P2";
                break;
            case CommonLevelSetRes.ePrefabTypes.P3:
                sKey = "#Powerup_Select_P3";
                break;
            case CommonLevelSetRes.ePrefabTypes.P4:
                sKey = "#Powerup_Select_P4";
                break;
            case CommonLevelSetRes.ePrefabTypes.P5:
                sKey = "#Powerup_Select_P5";
                break;
            case CommonLevelSetRes.ePrefabTypes.P6:
                sKey = "#Powerup_Select_P6";
                break;
        }

        if ( !System.String.IsNullOrEmpty( sKey ) )
        {
            UIGlobal.setLabelTextSafe( m_ActivationScreen.m_Label, Localization.Get(sKey) );
        }
    }
}
