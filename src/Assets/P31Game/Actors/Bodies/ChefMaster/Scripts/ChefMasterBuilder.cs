/*
 * Spawns the chef master under an anchor. Awake picks the prefab and Start builds it, adds
 * attachments, writes the inspector parameter lists, plays m_State and copies the builder's layer.
 * The chosen prefab is cached in a static field shared by every builder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChefMasterBuilder : MonoBehaviour {
  [System.Serializable]
  public class ChefMasterAnimatorParam {
    public ChefMaster.eParams parameter;
    public float value;
  }

  public GameObject m_SpecificChefMaster = null;
  public Transform m_Anchor = null;
  public ChefMaster.eParams m_State = 0;

  // Used for initializing the animator
  public List<Body.Attachment> m_Attachments;
  public List<ChefMasterAnimatorParam> m_IntAnimatorParams;
  public List<ChefMasterAnimatorParam> m_BoolAnimatorParams;
  public List<ChefMasterAnimatorParam> m_FloatAnimatorParams;


  ChefMaster m_ChefMaster = null;
  /// <summary>
  /// Shared across builders: the last prefab chosen in any Awake becomes the fallback for later
  /// builders that have no prefab of their own and no level-set default.
  /// </summary>
  static GameObject m_Prefab = null;

  void Awake() {
    GameObject chefMasterPrefab = m_SpecificChefMaster;

    if (chefMasterPrefab == null) {
      chefMasterPrefab = CommonLevelSetRes.chefMaster;
    }
    if (chefMasterPrefab == null) {
      chefMasterPrefab = m_Prefab;
    }
    // Loads the default chef master from Resources only when no other source gave a prefab.
    if (chefMasterPrefab == null) {
      chefMasterPrefab = Resources.Load("pfr_ChefMasterDefault") as GameObject;
    }
    m_Prefab = chefMasterPrefab;
  }

  void Start() {
    if (m_Anchor == null) {
      m_Anchor = this.transform;
    }

    // Awake runs before Start, so m_Prefab has been resolved by this point.
    GameObject go = Prefabber.Build(m_Prefab, m_Anchor, true);

    m_ChefMaster = go.GetComponent<ChefMaster>();
    m_ChefMaster.Attach(m_Attachments);

    SetAnimParameters();

    m_ChefMaster.Play(m_State);

    Array.ForEach(go.GetComponentsInChildren<Transform>(), trans => { trans.gameObject.layer = gameObject.layer; });
    return;
  }

  void SetAnimParameters() {
    foreach (ChefMasterAnimatorParam animParam in m_IntAnimatorParams) {
      // The cast drops the fraction, and in the bool list any non-zero value means true.
      m_ChefMaster.ParamSet(animParam.parameter, (int)animParam.value);
    }
    foreach (ChefMasterAnimatorParam animParam in m_BoolAnimatorParams) {
      m_ChefMaster.ParamSet(animParam.parameter, animParam.value != 0.0f);
    }
    foreach (ChefMasterAnimatorParam animParam in m_FloatAnimatorParams) {
      m_ChefMaster.ParamSet(animParam.parameter, animParam.value);
    }
  }
}
