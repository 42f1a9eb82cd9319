/*
 * Drives the chef's animator from game events: selections, animator callbacks, puzzle progress and
 * presentation, star awards and explicit ChefRequestAnimEvent requests each become animator
 * parameter writes through Play and the ParamSet family. A serve is tracked by m_bServeInProgress,
 * which is set when a serve or doggy-bag placement starts and cleared only when the animation
 * reports "ServeOnTarget" or "DoggyBagOnTarget". While that flag is set, new selections are
 * ignored and new-star celebrations wait. Listeners are registered in OnEnable and removed in
 * OnDisable, so the chef reacts only while enabled.
 */
using messages;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Chef : Body {
  /// <summary>
  /// Every accessor below turns a value into an animator parameter by casting it to int and
  /// indexing m_AnimatorParams with that number.
  /// </summary>
  public enum eParams {
    Cook,
    GameIntro,
    TacoFill,
    ServeOrder,
    HamburglarReaction,
    Stars,
    RoundOver,
    TitleLoop,
    NewStar,
    Random,
    Ch3Mid,
    MapIdle,
    MapWalk,
    PlaceDoggyBag,
    ChapterIntro,
    ChapterMid,
    ChapterOutro,
    Counter,
    LoseRunCower,
    NewFriendIntro,
    Version,
    PhotoIdle,
    PhotoEnter,
    Cheer,
    StoreIdle,
    TriggerRespawn,
    TriggerLocalPhotoPose,
    FoodTarget,
    WreckingBallLose,
    hearts,
    TriggerTitleHeadSwap,
    TriggerBackToTitle,
    TriggerPlayButton,
  };

  /// <summary>
  /// Built once in Awake from eParams; every Play, ParamSet and ParamGet call indexes it.
  /// </summary>
  private List<int> m_AnimatorParams = null;
  private ZEventBank m_EventBank = null;

  /// <summary>
  /// True from the start of a serve or doggy-bag placement until the matching animator event clears
  /// it; blocks new selections and delays crPlayNewStar.
  /// </summary>
  private bool m_bServeInProgress = false;
  /// <summary>
  /// The order prop currently held in the right hand, kept so it can be replaced or handed to the
  /// counter when the serve lands.
  /// </summary>
  private Transform m_tOrderProp = null;

  protected override void Awake() {
    base.Awake();

    m_AnimatorParams = AIUtils.ConstructAnimatorParamsLookupFromEnum<eParams>();

    // The body wears the current user's head from the shared head pool, and the chef hat is shown
    // by default.
    AttachHead(Game.Get.headPool.GetHeadUser(), true);
    ShowChefHat(true);
  }

  protected override void OnEnable() {
    base.OnEnable();
    m_EventBank =
      new ZEventBank(
        ZEventBank.Listener<SelectionListEvent>(OnSelectionListEvent),
        ZEventBank.Listener<AnimatorEvent>(OnAnimatorEvent),
        ZEventBank.Listener<RareAmbientRequestEvent>(OnRareAmbientRequestEvent),
        ZEventBank.Listener<PuzzleProgressEvent>(OnPuzzleProgressEvent),
        ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent),
        ZEventBank.Listener<StarEarnedEvent>(OnStarEarnedEvent),
        ZEventBank.Listener<ChefRequestAnimEvent>(OnChefRequestAnimEvent)
      );

    // Starts a new updater on each enable, so the Random parameter keeps changing while the chef
    // is active.
    StartCoroutine(crRandomValueUpdater());
  }

  protected override void OnDisable() {
    base.OnDisable();
    m_EventBank.RemoveAll();
  }

  void OnSelectionListEvent(SelectionListEvent e) {
    switch (e.action) {
      case SelectionListEvent.eActions.activation:
        // A selection that arrives while a serve is still animating is dropped instead of queued.
        if (!m_bServeInProgress) {
          PuzzleLevelData data = Puzzle.get.puzzleLevelData;
          // Customer-order levels play the serve with no prop in hand; other levels need a
          // matching piece that carries an icon.
          if (data.collectibleType == PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder) {
            m_bServeInProgress = true;
            Play(eParams.ServeOrder);
          }
          else {
            PuzzlePiece piece = e.actionPiece;
            if (piece != null && piece.IsMatchingType) {
              PuzzlePieceIcon icon = piece.gameObject.GetComponent<PuzzlePieceIcon>();
              if (icon != null) {
                m_bServeInProgress = true;
                // The piece's icon prefab goes on the right prop joint and takes the chef's layer,
                // so it is drawn with the rest of the body.
                GameObject prop = Attach(icon.m_IconPrefab, Attachment.joints.r_prop_joint, 0.03f);
                prop.layer = gameObject.layer;
                prop.transform.localPosition = Vector3.zero;
                prop.transform.localRotation = default(Quaternion);

                // Only one order prop is held at a time; an older one is destroyed before the new
                // one is stored.
                if (m_tOrderProp != null) {
                  ZDestroy.Destroy(m_tOrderProp.gameObject);
                }
                m_tOrderProp = prop.transform;

                Play(eParams.ServeOrder);
              }
            }
          }
        }
        break;
    }
  }

  void OnAnimatorEvent(AnimatorEvent e) {
    switch (e.animatorEvent) {
      case "HamburglarGrab":
        Play(eParams.HamburglarReaction);
        break;
      case "ServeOnTarget":
        // The prop is detached from the hand and, if a counter exists, passed to it; m_tOrderProp
        // is cleared afterwards either way.
        RemoveProp(m_tOrderProp);
        CounterProps counterProps = CounterProps.get;
        if (counterProps != null && m_tOrderProp != null) {
          counterProps.DropItem(m_tOrderProp.gameObject);
        }

        m_tOrderProp = null;
        m_bServeInProgress = false;
        // Play only ever sets ServeOrder to true, so it must be cleared here or the serve state
        // would stay on.
        ParamSet(eParams.ServeOrder, false);
        break;
      case "DoggyBagOnTarget":
        // The doggy bag attached in OnChefRequestAnimEvent is taken from the hand and dropped on
        // the counter through an event.
        Transform doggyBag = PopProp();
        if (doggyBag != null) {
          ZEventSystem.Raise(new CounterDropEvent(doggyBag.gameObject));
        }
        m_bServeInProgress = false;
        break;
    }
  }

  void OnRareAmbientRequestEvent(RareAmbientRequestEvent e) {
    switch (e.state) {
      case RareAmbientRequestEvent.eStates.PuzzleWantsRareAmbient:
        // Plays the serve animation as an ambient action without setting m_bServeInProgress, so
        // selections are not blocked.
        Play(eParams.ServeOrder);
        break;
    }
  }

  void OnPuzzleProgressEvent(PuzzleProgressEvent e) {
    ParamSet(eParams.Stars, e.starLevel);
  }

  void OnStarEarnedEvent(StarEarnedEvent e) {
    StartCoroutine(crPlayNewStar());
  }

  void OnPuzzlePresentationEvent(PuzzlePresentationEvent e) {
    switch (e.type) {
      case PuzzlePresentationEvent.types.RoundOverRemainingMoves:
        Play(eParams.ServeOrder);
        // Sets both bools in the same call, so the animator sees ServeOrder and RoundOver raised
        // together.
        Play(eParams.RoundOver);
        break;
    }
  }

  private void OnChefRequestAnimEvent(ChefRequestAnimEvent e) {
    switch (e.anim) {
      case eParams.PlaceDoggyBag: {
          // When a serve is already running, the bag is built unparented at 90% scale and dropped
          // straight onto the counter with no animation.
          if (m_bServeInProgress) {
            float pctScale = 0.9f;
            GameObject prop = Prefabber.Build(e.pfProp, null, false);
            prop.transform.localScale *= pctScale;

            ZEventSystem.Raise(new CounterDropEvent(prop));
          }
          else {
            // Otherwise the bag goes into the right hand and stays there until the
            // "DoggyBagOnTarget" event drops it.
            float propScale = 1.55f;
            Attach(e.pfProp, Body.Attachment.joints.r_prop_joint, propScale);
            m_bServeInProgress = true;
            Play(eParams.PlaceDoggyBag);
          }
        }
        break;
    }
  }

  IEnumerator crPlayNewStar() {
    // Waits one frame, then polls every 0.1 s until any serve finishes, so NewStar never overlaps
    // a serve.
    yield return null;
    while (m_bServeInProgress) {
      yield return new WaitForSeconds(0.1f);
    }
    Play(eParams.NewStar);
  }

  public void ShowChefHat(bool bShow, GameObject oSpecificHat = null) {
    // Does nothing when the head has no UserHead child.
    UserHead chefHead = headBase.GetComponentInChildren<UserHead>();
    if (chefHead != null) {
      chefHead.ShowHat(bShow, oSpecificHat);
    }
  }

  /// <summary>
  /// Sets a bool to true only; callers that need it off again must use ParamSet with false.
  /// </summary>
  public void Play(eParams play) {
    if (m_Animator != null) {
      m_Animator.SetBool(m_AnimatorParams[(int)play], true);
    }
  }

  public void ParamSet(eParams param, bool bValue) {
    if (m_Animator != null) {
      m_Animator.SetBool(m_AnimatorParams[(int)param], bValue);
    }
  }

  public void ParamSet(eParams param, int nValue) {
    if (m_Animator != null) {
      m_Animator.SetInteger(m_AnimatorParams[(int)param], nValue);
    }
  }

  /// <summary>
  /// Pulses an int: for example, 3 is held for 0.2 s and then IntReset sets it back to 0.
  /// </summary>
  public void ParamSetReset(eParams param, int nValue) {
    m_Animator.SetInteger(m_AnimatorParams[(int)param], nValue);
    StartCoroutine(IntReset(param));
  }

  private IEnumerator IntReset(eParams param) {
    yield return new WaitForSeconds(0.2f);
    if (m_Animator != null) {
      m_Animator.SetInteger(m_AnimatorParams[(int)param], 0);
    }
  }

  public void ParamSet(eParams param, float fValue) {
    if (m_Animator != null) {
      m_Animator.SetFloat(m_AnimatorParams[(int)param], fValue);
    }
  }

  public void ParamSetTrigger(eParams param) {
    if (m_Animator != null) {
      m_Animator.SetTrigger(m_AnimatorParams[(int)param]);
    }
  }

  public void ParamResetTrigger(eParams param) {
    if (m_Animator != null) {
      m_Animator.ResetTrigger(m_AnimatorParams[(int)param]);
    }
  }

  public bool ParamGetBool(eParams param) {
    return m_Animator.GetBool(m_AnimatorParams[(int)param]);
  }
  public int ParamGetInt(eParams param) {
    // Returns 0 instead of reading when no animator is present; ParamGetFloat does the same.
    if (m_Animator == null) {
      return 0;
    }
    return m_Animator.GetInteger(m_AnimatorParams[(int)param]);
  }
  public float ParamGetFloat(eParams param) {
    if (m_Animator == null) {
      return 0;
    }
    return m_Animator.GetFloat(m_AnimatorParams[(int)param]);
  }

  private IEnumerator crRandomValueUpdater() {
    while (true) {
      // Writes a new float in the range 0 to 1 every 2 s for the animator to read.
      ParamSet(eParams.Random, Random.Range(0, 1f));
      yield return new WaitForSeconds(2f);
    }
  }
}
