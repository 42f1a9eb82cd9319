/*
 * Reacts to named animator events broadcast through ZEventSystem by destroying all props on a
 * child Body, attaching a configured prop to a body joint, or putting it back under its earlier
 * parent. It subscribes while enabled and unsubscribes on disable. The Body is looked up lazily
 * once and cached until the component is disabled. Pickup records the prop's parent so that a
 * later drop can restore it.
 */
using UnityEngine;
using System;

public class PropListener : MonoBehaviour
{    
    [Serializable]
    public class PropPickupInfo
    {
        public string m_PickupAnimationEvent;
        public string m_DropAnimationEvent;                                
        public GameObject m_Prop;
        public Body.Attachment.joints m_AttachJoint;
        public bool m_ResetLocalPositionOnAttach = true;
        public bool m_ResetLocalRotationOnAttach = true;
        public bool m_ResetTransformOnDrop = false;                                        
        
        [HideInInspector]
        public Transform m_PreviousParent;
    }

    public string m_DestroyPropsAnimationEvent;
    public PropPickupInfo m_PickupInfo;

    /// <summary>
    /// Separates "not searched yet" from "searched and found nothing", so a missing Body is not
    /// searched for on every event.
    /// </summary>
    bool m_bCheckedBody = false;
    Body m_Body = null;

    void OnEnable()
    {
        ZEventSystem.AddListener<AnimatorEvent>(OnAnimatorEvent);
    }

    void OnDisable()
    {
        ZEventSystem.RemoveListener<AnimatorEvent>(OnAnimatorEvent);
        // Clearing the cache makes a re-enabled listener search its children again.
        m_bCheckedBody = false;
        m_Body = null;
    }

    void OnAnimatorEvent(AnimatorEvent e)
    {
        if (string.IsNullOrEmpty(e.animatorEvent))
            return;
        
        // The three checks are independent, so one event name matching several fields runs each
        // action in turn.
        if (e.animatorEvent == m_DestroyPropsAnimationEvent)
        {
            Body body = GetBody();
            if (body != null)
                body.DestroyAllProps();
        }

        if (e.animatorEvent == m_PickupInfo.m_PickupAnimationEvent)
        {
            Body body = GetBody();
            if(body != null && m_PickupInfo.m_Prop != null)
            {
                // The parent is read before Attach so the drop branch can restore it.
                m_PickupInfo.m_PreviousParent = m_PickupInfo.m_Prop.transform.parent;
                
                body.Attach(m_PickupInfo.m_Prop.transform, m_PickupInfo.m_AttachJoint);
                // These resets run after Attach, so they are relative to the prop's parent at that
                // point.
                if (m_PickupInfo.m_ResetLocalPositionOnAttach)
                    m_PickupInfo.m_Prop.transform.localPosition = Vector3.zero;
                if( m_PickupInfo.m_ResetLocalRotationOnAttach)
                    m_PickupInfo.m_Prop.transform.localEulerAngles = Vector3.zero;
            }
        }

        if(e.animatorEvent == m_PickupInfo.m_DropAnimationEvent)
        {
            Body body = GetBody();
            if(body != null && m_PickupInfo.m_Prop != null)
            {
                body.RemoveProp(m_PickupInfo.m_Prop.transform);
                Transform t = m_PickupInfo.m_Prop.transform;
                t.parent = m_PickupInfo.m_PreviousParent;
                if (m_PickupInfo.m_ResetTransformOnDrop)
                    AIUtils.ResetLocal(t);
            }
        }
    }

    Body GetBody()
    {
        if(!m_bCheckedBody)
        {
            m_Body = GetComponentInChildren<Body>();
            m_bCheckedBody = true;
        }

        return m_Body;
    }
}
