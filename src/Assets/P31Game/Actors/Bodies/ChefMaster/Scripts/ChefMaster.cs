/*
 * Drives the chef master's animator from its own eParams enum, indexing a lookup built in Awake by
 * each value's integer position. While enabled it listens for ChefMasterRequestAnimEvent through
 * ZEventSystem and plays the requested state, so other code can start an animation without holding
 * a reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Carries the parameter that a listening ChefMaster should set to true.
/// </summary>
public class ChefMasterRequestAnimEvent : ZGameEvent {
  public ChefMaster.eParams m_anim;

  public ChefMasterRequestAnimEvent(ChefMaster.eParams anim) {
    this.m_anim = anim;
  }
}

public class ChefMaster : Body {
  public enum eParams {
    Idle,
    Talk,
    Cheer,
    TitleLoop,
    HammerGift,
    Ready,
    Touched,
    MixerGift,
    MapLoop,
    Chapter,
    Version,
    Counter,
    ChapterIntro,
    ChapterMid,
    ChapterOutro,
    DoubleSpatulaGift,
  };

  /// <summary>
  /// Built once in Awake; every accessor indexes it with the enum value cast to int.
  /// </summary>
  private List<int> m_AnimatorParams = null;

  protected override void Awake() {
    base.Awake();

    m_AnimatorParams = AIUtils.ConstructAnimatorParamsLookupFromEnum<eParams>();
  }

  protected override void OnEnable() {
    base.OnEnable();
    ZEventSystem.AddListener<ChefMasterRequestAnimEvent>(OnChefMasterRequestAnimEvent);
  }

  protected override void OnDisable() {
    base.OnDisable();
    ZEventSystem.RemoveListener<ChefMasterRequestAnimEvent>(OnChefMasterRequestAnimEvent);
  }

  /// <summary>
  /// Sets a bool to true only; clearing it needs ParamSet with false.
  /// </summary>
  public void Play(eParams play) {
    m_Animator.SetBool(m_AnimatorParams[(int)play], true);
  }

  public void ParamSet(eParams param, bool bValue) {
    m_Animator.SetBool(m_AnimatorParams[(int)param], bValue);
  }

  public void ParamSet(eParams param, int nValue) {
    m_Animator.SetInteger(m_AnimatorParams[(int)param], nValue);
  }

  /// <summary>
  /// Pulses an int: the value holds for 0.2 s before IntReset sets it back to 0.
  /// </summary>
  public void ParamSetReset(eParams param, int nValue) {
    m_Animator.SetInteger(m_AnimatorParams[(int)param], nValue);
    StartCoroutine(IntReset(param));
  }

  private IEnumerator IntReset(eParams param) {
    yield return new WaitForSeconds(0.2f);
    m_Animator.SetInteger(m_AnimatorParams[(int)param], 0);
  }

  public void ParamSet(eParams param, float fValue) {
    m_Animator.SetFloat(m_AnimatorParams[(int)param], fValue);
  }

  public bool ParamGetBool(eParams param) {
    return m_Animator.GetBool(m_AnimatorParams[(int)param]);
  }
  public int ParamGetInt(eParams param) {
    return m_Animator.GetInteger(m_AnimatorParams[(int)param]);
  }
  public float ParamGetFloat(eParams param) {
    return m_Animator.GetFloat(m_AnimatorParams[(int)param]);
  }

  private void OnChefMasterRequestAnimEvent(ChefMasterRequestAnimEvent e) {
    // Every request goes through Play, so the requested bool is only ever set to true.
    Play(e.m_anim);
  }
}
