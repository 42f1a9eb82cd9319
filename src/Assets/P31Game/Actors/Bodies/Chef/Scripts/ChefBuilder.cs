/*
 * Spawns a chef body under an anchor and sets it up. The prefab comes from the first available
 * source: the override fields, the current user's equipped shop outfit (loaded from Resources
 * unless m_IgnoreEquippedOutfit is set), m_SpecificChef, and finally the level set's default chef.
 * BuildChef then sets the hat, may switch to a friend or specified animator controller, writes the
 * starting animator parameters, copies the builder's layer, applies head scale and records the
 * actor for cutscenes. Re-enabling an already built chef replays the start animation and hides its
 * renderers for two frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChefBuilder : MonoBehaviour {
  [System.Serializable]
  public class ChefAnimatorParam {
    public Chef.eParams parameter;
    public float value;
  }

  public GameObject m_SpecificChef = null;
  public GameObject m_SpecificHat = null;
  public Transform m_Anchor = null;
  public RuntimeAnimatorController m_SpecifyController = null;
  public Chef.eParams m_State = 0;
  public int m_Counter = 0;
  public bool m_ShowChefHat = true;
  public string m_CutsceneActorID;

  // Used for initializing the animator
  public List<Body.Attachment> m_Attachments;
  /// <summary>
  /// Values are stored as floats; SetAnimParameters truncates the int list and treats any non-zero
  /// value in the bool list as true.
  /// </summary>
  public List<ChefAnimatorParam> m_IntAnimatorParams;
  public List<ChefAnimatorParam> m_BoolAnimatorParams;
  public List<ChefAnimatorParam> m_FloatAnimatorParams;

  /// <summary>
  /// When set to a valid state, a friend animator controller for that state replaces the chef's own
  /// controller.
  /// </summary>
  public Actor.eParams m_UseFriendControllerState = Actor.eParams.Invalid;

  public GameObject m_ChefOverride = null;
  public GameObject m_HatOverride = null;
  public bool m_IgnoreEquippedOutfit = false;
  public bool m_bOverrideHeadScale = false;
  public bool m_BuildImmediately = true;
  public float m_fOverrideHeadScale = 1.80f;
  /// <summary>
  /// True only once a friend controller was actually found and installed; after that, parameters
  /// are written by name instead of through Chef's lookup.
  /// </summary>
  bool m_bUseFriendControllerState = false;

  public Chef chef { get { return m_Chef; } }

  Chef m_Chef = null;

  /// <summary>
  /// Only prefabs that were not loaded from Resources are remembered here, for
  /// CalcCutsceneAnimActorInfo.
  /// </summary>
  GameObject m_pNonResourceLoadedBodyPrefab = null;
  GameObject m_pNonResourceLoadedHatPrefab = null;
  /// <summary>
  /// Renderers hidden by crDelayVisibility, kept so OnDisable can turn them back on if the
  /// coroutine is cut short.
  /// </summary>
  Renderer[] m_DisabledRenderers = null;

  void Start() {
    if (m_BuildImmediately) {
      BuildChef();
    }
  }

  public void BuildChef(bool bAutoPlayAnim = true) {
    bool resourceLoaded = false;
    GameObject chefPrefab = null;
    GameObject hatPrefab = null;

    // An override chef also takes the override hat, even when that hat is null.
    if (m_ChefOverride != null) {
      chefPrefab = m_ChefOverride;
      hatPrefab = m_HatOverride;
    }
    if (chefPrefab == null && !m_IgnoreEquippedOutfit) {
      ChefShopManager.ChefOutfit.Variation outfitVariation = ChefShopManager.Get.GetEquippedOutfitVariation(zCurrentUser.instance);
      if (outfitVariation != null) {
        chefPrefab = Resources.Load(outfitVariation.m_ChefOutfitPrefabName) as GameObject;
        hatPrefab = Resources.Load(outfitVariation.m_HatPrefabName) as GameObject;
        resourceLoaded = true;
      }
    }

    if (chefPrefab == null) {
      chefPrefab = m_SpecificChef;
      hatPrefab = m_SpecificHat;
    }

    // third: use default chef
    if (chefPrefab == null) {
      chefPrefab = CommonLevelSetRes.chef;
    }

    if (m_Anchor == null) {
      m_Anchor = this.transform;
    }

    GameObject chef = Prefabber.Build(chefPrefab, m_Anchor, true);

    m_Chef = chef.GetComponent<Chef>();
    m_Chef.Attach(m_Attachments);

    // When the outfit is ignored, the hat Awake added is hidden first; the ShowChefHat call below
    // then applies the chosen hat.
    if (m_IgnoreEquippedOutfit && m_ShowChefHat) {
      m_Chef.ShowChefHat(false);
    }
    // A hat prefab forces the hat on: if m_ShowChefHat is false and hatPrefab is set, the field
    // becomes true and stays true.
    if (!m_ShowChefHat) {
      m_ShowChefHat = hatPrefab != null;
    }
    m_Chef.ShowChefHat(m_ShowChefHat, hatPrefab);

    // Both the Animator and the MecanimEventEmitter switch to the friend controller, so events
    // fire for the clips that actually play.
    if (m_UseFriendControllerState != Actor.eParams.Invalid) {
      RuntimeAnimatorController friendController = FriendBuilder.GetControllerForState(m_UseFriendControllerState);
      if (friendController != null) {
        Animator chefAnimator = m_Chef.gameObject.GetComponent<Animator>();
        if (chefAnimator != null) {
          chefAnimator.runtimeAnimatorController = friendController;
        }

        MecanimEventEmitter chefEmitter = m_Chef.gameObject.GetComponent<MecanimEventEmitter>();
        if (chefEmitter != null) {
          chefEmitter.animatorController = friendController;
        }
        m_bUseFriendControllerState = true;
      }
    }

    // Runs after the friend swap, so m_SpecifyController replaces a friend controller when both
    // are set.
    SetController();

    if (bAutoPlayAnim) {
      PlayStartAnim();
    }

    // Every transform of the new chef takes the builder's layer.
    Array.ForEach(chef.GetComponentsInChildren<Transform>(), trans => { trans.gameObject.layer = gameObject.layer; });

    if (m_bOverrideHeadScale) {
      EnableHeadScaleOverride(true);
    }

    if (!resourceLoaded) {
      m_pNonResourceLoadedBodyPrefab = chefPrefab;
      m_pNonResourceLoadedHatPrefab = hatPrefab;
    }

    // Registers with the current cutscene only when an actor ID is set and a cutscene is active.
    if (!string.IsNullOrEmpty(m_CutsceneActorID) && Game.Get.m_pCurrentCutsceneAnimInfo != null) {
      CutsceneAnimInfo.ActorInfo actor = CalcCutsceneAnimActorInfo();
      Game.Get.m_pCurrentCutsceneAnimInfo.AddActorInfo(m_CutsceneActorID, actor);
    }
  }

  public CutsceneAnimInfo.ActorInfo CalcCutsceneAnimActorInfo() {
    CutsceneAnimInfo.ActorInfo info = new CutsceneAnimInfo.ActorInfo();
    info.m_pHeadUserOrPrefab = zCurrentUser.instance;
    info.m_pBodyPrefab = m_pNonResourceLoadedBodyPrefab;
    // The chef-hat accessory name is added only for a recorded body prefab with no recorded hat
    // prefab and the hat shown.
    if (info.m_pBodyPrefab && !m_pNonResourceLoadedHatPrefab && m_ShowChefHat) {
      info.m_sHeadAccessory = HeadBase.eHeadAccesories.pf_hat_chef.ToString();
    }
    return info;
  }

  void OnEnable() {
    // Unity calls OnEnable before Start, so on the first enable m_Chef is still null and only
    // later re-enables reach this.
    if (m_Chef != null) {
      PlayStartAnim();
      StartCoroutine(crDelayVisibility());
    }
  }

  void OnDisable() {
    // Restores renderers if the object is disabled during the two-frame hide.
    SetRenderersEnabled(m_DisabledRenderers, true);
    m_DisabledRenderers = null;

    if (m_bOverrideHeadScale) {
      EnableHeadScaleOverride(false);
    }
  }

  void EnableHeadScaleOverride(bool bEnable) {
    if (m_Chef != null) {
      HeadBase headBase = m_Chef.headBase;
      if (headBase != null) {
        float headScale = bEnable ? m_fOverrideHeadScale : m_Chef.m_HeadScale;
        headBase.SetHeadScale(headScale);
      }
    }
  }

  System.Collections.IEnumerator crDelayVisibility() {
    // Takes the renderers under this builder's object, which includes the chef only when the
    // anchor is inside it.
    m_DisabledRenderers = this.GetComponentsInChildren<Renderer>();
    SetRenderersEnabled(m_DisabledRenderers, false);

    yield return null; // let a frame pass
    yield return null; // let a frame pass
    
    SetRenderersEnabled(m_DisabledRenderers, true);
    m_DisabledRenderers = null;
  }

  void SetRenderersEnabled(Renderer[] renderers, bool enableRenderer) {
    if (renderers != null) {
      foreach (Renderer renderer in renderers) {
        if (renderer != null) {
          renderer.enabled = enableRenderer;
        }
      }
    }
  }

  void PlayStartAnim() {
    SetAnimParameters();

    // In friend mode the state is set as a bool named after the Actor.eParams value; otherwise it
    // goes through Chef.Play.
    if (m_bUseFriendControllerState) {
      m_Chef.GetAnimator().SetBool(m_UseFriendControllerState.ToString(), true);
    }
    else {
      m_Chef.Play(m_State);
    }
  }

  void SetAnimParameters() {
    // In friend mode only Counter is written, and the three parameter lists are skipped.
    if (m_bUseFriendControllerState) {
      m_Chef.GetAnimator().SetInteger(Actor.eParams.Counter.ToString(), m_Counter);
    }
    else {
      m_Chef.ParamSet(Chef.eParams.Counter, m_Counter);

      foreach (ChefAnimatorParam animParam in m_IntAnimatorParams) {
        // The cast drops the fraction, so a value of 2.7 becomes 2.
        m_Chef.ParamSet(animParam.parameter, (int)animParam.value);
      }
      foreach (ChefAnimatorParam animParam in m_BoolAnimatorParams) {
        m_Chef.ParamSet(animParam.parameter, animParam.value != 0.0f);
      }
      foreach (ChefAnimatorParam animParam in m_FloatAnimatorParams) {
        m_Chef.ParamSet(animParam.parameter, animParam.value);
      }
    }
  }

  public void RestartAnim() {
    if (m_Chef != null) {
      PlayStartAnim();

      if (m_bUseFriendControllerState) {
        return;
      }
      // TriggerRespawn is fired only when the chef's own controller is in use.
      m_Chef.ParamSetTrigger(Chef.eParams.TriggerRespawn);
    }
  }

  /// <summary>
  /// Replaces the controller on both the Animator and the MecanimEventEmitter so the two stay in
  /// step; the chef needs both components.
  /// </summary>
  void SetController() {
    if (null != m_SpecifyController && m_Chef != null) {
      m_Chef.GetComponent<Animator>().runtimeAnimatorController = m_SpecifyController;
      m_Chef.GetComponent<MecanimEventEmitter>().animatorController = m_SpecifyController;
    }
  }
}
