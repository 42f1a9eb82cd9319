/*
 * Lets a tap make the chef master react: on the first input move after it is enabled, it finds the
 * ChefMaster and a Collider under its object and turns the collider on. Each input move then casts
 * a ray from the main camera through the screen position against that collider.
 */
using UnityEngine;

public class ChefMasterTouchListener : MonoBehaviour {
  private Collider   m_Collider    = null;
  private ChefMaster m_ChefMaster  = null;
  private bool       m_bCheckedChildren = false;

  private void OnEnable() {
    ZEventSystem.AddListener<InputMoveEvent>(OnInputMoveEvent);
  }

  private void OnDisable() {
    // Turns the collider off and clears the cache, so the next enable searches the children again.
    ZEventSystem.RemoveListener<InputMoveEvent>(OnInputMoveEvent);
    if (m_Collider != null) {
      m_Collider.enabled = false;
    }
    m_Collider = null;
    m_ChefMaster = null;
    m_bCheckedChildren = false;
  }

  private void OnInputMoveEvent(InputMoveEvent e) {
    if (!m_bCheckedChildren) {
      m_ChefMaster = GetComponentInChildren<ChefMaster>();
      m_Collider = GetComponentInChildren<Collider>();
      if (m_Collider != null) {
        m_Collider.enabled = true;
      }
      m_bCheckedChildren = true;
    }
    if (m_ChefMaster == null || m_Collider == null || e == null || e.posTime == null) {
      return;
    }
    Ray ray = Camera.main.ScreenPointToRay(e.posTime.m_vPos);
    RaycastHit hit = new RaycastHit();
    // Tests only the cached collider, up to 100 units along the ray; a hit sets Touched to true,
    // and nothing here sets it back.
    bool bResult = m_Collider.Raycast(ray, out hit, 100f);
    if (bResult) {
      m_ChefMaster.ParamSet(ChefMaster.eParams.Touched, true);
    }
  }
}
