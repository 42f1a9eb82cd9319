/*
 * A pooled head with an accessory slot, together with the pool that builds such heads. The pool
 * builds from a zUser, using the base head prefab and a UserHead set up for that user, or from a
 * plain head prefab. Accessories are prefabs loaded from CharHeadWear by enum name and parented
 * under m_TAccessories. The random choice adds a hat only to a user head that has no accessory
 * yet. Anchor and SetHeadScale place and size the head under another transform.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeadBase : ZPooledGameObject
{
    /// <summary>
    /// Chance, out of 1, that the random option adds a hat at all.
    /// </summary>
    const float fRandomHatPercentage = 0.2f;
    public eGender m_Type;
    public Transform m_TAccessories;
    public zUser m_User;
    [System.NonSerialized]
    public GameObject m_pPrefab;
    public Color m_SkinColor = Color.black;
    public Color m_SkinOutlineColor = Color.black;
    public UserHead userHead { get; private set; }

    public bool isUserHead { get { return userHead != null; } }
    /// <summary>
    /// True when any child sits under m_TAccessories, whatever that child is.
    /// </summary>
    public bool hasAccessory { get { return m_TAccessories.childCount > 0; } }

    void Awake()
    {
        userHead = GetComponentInChildren<UserHead>();
    }

    /// <summary>
    /// Replaces all current accessories with one, and returns its name, or null when none was
    /// added.
    /// </summary>
    public string SetAccessary(eHeadAccesories eAccessary, eHeadAccesories removeFromRandomList = eHeadAccesories.none)
    {
        RemoveAllAccessaries();
        return AddAccessary(eAccessary, removeFromRandomList);
    }

    /// <summary>
    /// Resolves the enum value to a prefab name and adds that prefab. Returns the name, or null for
    /// none or when the random roll adds nothing.
    /// </summary>
    public string AddAccessary(eHeadAccesories eAccessary, eHeadAccesories eAccessaryToExcludeFromRandomList = eHeadAccesories.none)
    {
        string sAccessaryName = null;

        switch (eAccessary)
        {
            case eHeadAccesories.none:
                break;

            case eHeadAccesories.random:
                {
                    // Goes on only when the roll is at most 0.2, which is about one time in five.
                    if (UnityEngine.Random.Range(0.0f, 1.0f) > fRandomHatPercentage)
                        break;

                    if (!isUserHead || hasAccessory)
                        break;

                    // The enum names come in declaration order, so indices 0 and 1 are none and
                    // random.
                    List<string> HatList = new List<string>(System.Enum.GetNames(typeof(eHeadAccesories)));

                    if (eAccessaryToExcludeFromRandomList != eHeadAccesories.none)
                        HatList.Remove(eAccessaryToExcludeFromRandomList.ToString());

                    // The upper bound is exclusive: with all seven names this picks an index from
                    // 2 to 6, one of the five hats, and with one hat excluded it picks from the
                    // four that remain.
                    int nHatIndex = UnityEngine.Random.Range(2, HatList.Count);

                    sAccessaryName = HatList[nHatIndex];

                    break;
                }

            default:
                sAccessaryName = eAccessary.ToString();
                break;
        }

        if (!string.IsNullOrEmpty(sAccessaryName))
        {
            AddAccessary(sAccessaryName);
        }

        return sAccessaryName;
    }

    public void AddAccessary(string sAssetName)
    {
        // Loads the prefab from Resources by name, for example "CharHeadWear/pf_hat_chef".
        GameObject pf = (GameObject)Resources.Load("CharHeadWear/" + sAssetName);
        AddAccessary(pf);
    }

    public void AddAccessary(GameObject pf)
    {
        GameObject instance = Prefabber.Build(pf, m_TAccessories, true);
        // The accessory takes the head's layer, so it renders with the head.
        NGUITools.SetLayer(instance, gameObject.layer);
    }

    /// <summary>
    /// Destroys every child under the accessory slot, not only the ones added here.
    /// </summary>
    public void RemoveAllAccessaries()
    {
        foreach (Transform child in m_TAccessories)
        {
            ZDestroy.Destroy(child.gameObject, 0f, true);
        }
    }

    /// <summary>
    /// Parents the head to the anchor, scales it uniformly by fScale, zeroes its local position and
    /// rotation, and copies the anchor's layer.
    /// </summary>
    public void Anchor(Transform tAnchor, float fScale)
    {
        transform.parent = tAnchor;
        transform.localScale = Vector3.one * fScale;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        NGUITools.SetLayer(gameObject, tAnchor.gameObject.layer);
    }

    public void SetHeadScale(float fHeadScale)
    {
        transform.localScale = Vector3.one * fHeadScale;
    }


    public class Pool : ZPool
    {
        /// <summary>
        /// m_head must be set before isUserHead is read. Gender starts as nuetral and stays that
        /// way if Peek finds no head.
        /// </summary>
        public Pool(object head, int nCount)
            : base(Game.Get.tBodiesAndHeads)
        {
            m_head = head;

            // All user heads come from the shared base head prefab, other heads come from the
            // GameObject passed in, and any other object leaves the prefab unset.
            if (isUserHead)
                m_pPrefab = Game.Get.m_PFBaseHead;
            else
            {
                if (m_head is GameObject)
                    m_pPrefab = (GameObject)m_head;
            }

            gender = eGender.nuetral;
            // Builds nCount heads up front, and the gender of the first one then labels the whole
            // pool.
            make(nCount);

            HeadBase h = (HeadBase)Peek();
            if (h != null)
                gender = h.m_Type;
        }

        private object m_head;
        public bool isUserHead { get { return m_head is zUser; } }
        public zUser user { get { return isUserHead ? (zUser)m_head : null; } }
        public GameObject m_pPrefab { get; private set; }
        public eGender gender { get; private set; }

        /// <summary>
        /// Builds one inactive head under the pool parent, on that parent's layer. For a user, the
        /// head's UserHead is set up with that user's data first.
        /// </summary>
        protected override GameObject make()
        {
            GameObject instance = null;
            UserHead userHead = null;

            if (m_head is zUser)
            {
                instance = Prefabber.Build(m_pPrefab, m_tParent, true);

                userHead = instance.GetComponentInChildren<UserHead>();
                userHead.setup((zUser)m_head);
            }
            else
            {
                instance = Prefabber.Build(m_pPrefab, m_tParent, true);
            }

            NGUITools.SetLayer(instance, m_tParent.gameObject.layer);
            instance.SetActive(false);
            // The pool takes the name of the instance it built most recently.
            name = instance.name;

            return instance;
        }

        protected override void SetupCreated(ZPooledGameObject pNewlyCreated)
        {
            HeadBase pHeadBase = pNewlyCreated as HeadBase;
            if (pHeadBase != null)
            {
                // Each created head records the prefab it was built from.
                pHeadBase.m_pPrefab = m_pPrefab;
            }
        }

        public GameObject forceMake()
        {
            return make();
        }
    }

    public enum eHeadAccesories
    {
        none = 0,
        random,

        pf_hat_construction,
        pf_hat_purple,
        pf_hat_chef,
        pf_hat_cat,
        pf_hat_propellor
    }
}
