/*
 * Keeps a short row of props on a counter and hands them to actors. Items arrive through
 * CounterDropEvent or DropItem and are each wrapped in a new "propHolder" child of this counter.
 * When there are more than m_MaxItems, the oldest holder is destroyed. A "CounterPickup" animator
 * event pops the oldest holder, attaches its first child to the actor and destroys the holder.
 * Listeners and the static get reference are set in OnEnable and cleared in OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;
using TorroTia;
using Shared;

public class CounterProps : MonoBehaviour
{
	public Vector3 m_ItemOffset;
	public AnimationClip m_DoggyBagPulseEffect;

	public int m_MaxItems = 5;
	List<GameObject> m_Items;
  /// <summary>
  /// Refers to the most recently enabled instance and is null after it is disabled.
  /// </summary>
  static public CounterProps get { get; private set; }

  public int Count { get { return m_Items.Count; } }

	void OnEnable()
	{
		// The list is recreated on every enable, so holders from before a disable are no longer
		// tracked.
		m_Items = new List<GameObject>();
    get = this;
    ZEventSystem.AddListener<AnimatorEvent>(OnAnimatorEvent);
    ZEventSystem.AddListener<CounterDropEvent>(OnCounterDropEvent);
    ZEventSystem.AddListener<AnimateToTargetCompleteEvent>(OnAnimateToTargetCompleteEvent);
    ZEventSystem.AddListener<EnvDimmerEvent>(OnEnvDimmerEvent);
	}

  void OnDisable()
  {
    get = null;
    ZEventSystem.RemoveListener<AnimatorEvent>(OnAnimatorEvent);
    ZEventSystem.RemoveListener<CounterDropEvent>(OnCounterDropEvent);
    ZEventSystem.RemoveListener<AnimateToTargetCompleteEvent>(OnAnimateToTargetCompleteEvent);
    ZEventSystem.RemoveListener<EnvDimmerEvent>(OnEnvDimmerEvent);
  }

  void OnEnvDimmerEvent(EnvDimmerEvent e)
  {
    foreach(var item in m_Items)
    {
      // Items are hidden while the dimmer is on and shown again when it turns off.
      item.SetActive(!e.enabled);
    }
  }

	void OnAnimatorEvent(AnimatorEvent e)
	{
		switch (e.animatorEvent)
		{
			case "CounterPickup":
				{
					Actor a = e.gameObject.GetComponent<Actor>();
					if (a != null)
					{
						if (m_Items.Count > 0)
						{
							// Takes the oldest holder, the one at index 0.
							GameObject item = AIUtils.PopFirst(m_Items);
							if (item != null)
							{ 
								if (item.transform.childCount > 0)
								{
									Transform t = item.transform.GetChild(0);
									a.Attach(t, Body.Attachment.joints.r_prop_joint);
									t.localPosition = Vector3.zero;
									t.eulerAngles = Vector3.zero;
                  ZEventSystem.Raise(new CounterPropUpdateEvent(Count));
								}
							}
							// The holder is destroyed whether or not it had a child to hand over.
							ZDestroy.Destroy(item);
						}
					}
				}
				break;

			default:
				break;
		}
	}

	public void DropItem(GameObject item)
	{
		// An item already under a holder is ignored, so dropping it twice adds only one entry.
		if (item == null || (item.transform.parent != null && item.transform.parent.name == "propHolder"))
		{
			return;
		}

		GameObject itemHolder = new GameObject("propHolder");
    itemHolder.transform.parent = gameObject.transform;
    itemHolder.transform.ResetLocal();

    item.transform.parent = itemHolder.transform;
		item.transform.localPosition = Vector3.zero;
    // Snaps x and y rotation to the nearest multiple of 180 and clears z; for example (170, 95,
    // 30) becomes (180, 180, 0).
    item.transform.eulerAngles = new Vector3(180f * Mathf.Round(item.transform.eulerAngles.x / 180f),
                                             180f * Mathf.Round(item.transform.eulerAngles.y / 180f),
                                             0f);

    // Every existing holder is moved by m_ItemOffset, so the newest holder sits at the base
    // position.
    for (int i = 0; i < m_Items.Count; ++i)
    {
      m_Items[i].transform.Translate(m_ItemOffset);
    }
    m_Items.Add(itemHolder);

		// With the default of 5, a sixth drop destroys the oldest holder and Count stays 5.
		if (m_Items.Count > m_MaxItems)
		{	
			GameObject lastItem = AIUtils.PopFirst(m_Items);
			ZDestroy.Destroy(lastItem);
		}
    ZEventSystem.Raise(new CounterPropUpdateEvent(Count));
	}

	void OnCounterDropEvent(CounterDropEvent e)
	{
    DropItem(e.item);
	}

  void OnAnimateToTargetCompleteEvent(AnimateToTargetCompleteEvent e)
  {
    // Reacts only when an animation ended at this counter's transform.
    if (e.tEnd == transform)
    {
      if (m_Items.Count > 0 && m_DoggyBagPulseEffect != null)
      {
        // Pulses the newest holder and adds an Animation component with the clip the first time.
        GameObject item = AIUtils.Last(m_Items, 0);
        Animation animation = item.GetComponent<Animation>();
        
        string clipName = m_DoggyBagPulseEffect.name;
        if (animation == null)
        {
          animation = item.AddComponent<Animation>();
          animation.AddClip(m_DoggyBagPulseEffect, clipName);
        }
        animation.Rewind(clipName);
        animation.Play(clipName);
      }
    }
  }
}

public class CounterDropEvent : ZGameEvent
{
  public CounterDropEvent(GameObject item)
  {
    this.item = item;
  }

  public GameObject item { get; private set; }
}

public class CounterPropUpdateEvent : ZGameEvent
{
  public CounterPropUpdateEvent(int count)
  {
    itemCount = count;
  }
  public int itemCount { get; private set; }
}
