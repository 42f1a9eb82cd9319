/*
 * Switches the chef master's face between talking and idle when animator events named "TalkOn" and
 * "TalkOff" arrive. Events are queued in the listener callback and handled in Update.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AnimateChefFace))]
public class ChefMasterHeadTalkListener : MonoBehaviour {
  private AnimateChefFace m_ChefFace = null;

  private Queue<AnimatorEvent> m_QueuedEvents = new Queue<AnimatorEvent>();

  private void OnEnable() {
    if (m_ChefFace == null) {
      m_ChefFace = GetComponent<AnimateChefFace>();
    }

    ZEventSystem.AddListener<AnimatorEvent>(OnAnimatorEvent);
  }

  private void OnDisable() {
    ZEventSystem.RemoveListener<AnimatorEvent>(OnAnimatorEvent);
  }

  private void Update() {
    while (m_QueuedEvents.Count > 0) {
      AnimatorEvent e = m_QueuedEvents.Dequeue();

      // just figure out if event is for us
      if (null != e.gameObject && null != e.gameObject.GetComponentInChildren<ChefMasterHeadTalkListener>() && this == e.gameObject.GetComponentInChildren<ChefMasterHeadTalkListener>()) {
        switch (e.animatorEvent) {
          case "TalkOn":
            m_ChefFace.PlayAnim(AnimateChefFace.eStates.Talk);
            break;
          case "TalkOff":
            m_ChefFace.PlayAnim(AnimateChefFace.eStates.Idle);
            break;
        }
      }
    }
  }

  void OnAnimatorEvent(AnimatorEvent e) {
    // Events are only stored here and handled on the next Update.
    m_QueuedEvents.Enqueue(e);
  }
}
