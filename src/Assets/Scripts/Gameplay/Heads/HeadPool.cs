/*
 * Chooses which faces appear on heads. There is one pool for the current user and a list of up to
 * five pools shared out between Facebook friends, local friends and default head prefabs. Build
 * fills these pools and must run before any Get, and calling it again first destroys every pooled
 * head. GetHead scores the pools on each call, starting the scan from an offset that advances, so
 * ties move around the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeadPool
{
    /// <summary>
    /// Target number of pools in the list, not counting the user pool.
    /// </summary>
    private const int m_PoolSize = 5;
    /// <summary>
    /// Offset where GetHead starts its scan; only the scoring path advances it.
    /// </summary>
    private int m_LastPick;
    private List<HeadBase.Pool> pools;
    private HeadBase.Pool user;
    public int defaultHeadsUsed { get; private set; }

    public HeadPool()
    {
        Build();
    }

    public void ResetPicking()
    {
        m_LastPick = 0;
    }

    public void Build(bool bLocalFriendsOnly = false)
    {
        m_LastPick = 0;
        
        if (pools != null)
        {
            Destroy();
        }

        // The current user's own pool sits outside the list, so GetHead never returns it and
        // RetrieveAllZUsers skips it.
        user = new HeadBase.Pool(zCurrentUser.instance, 2);
        pools = new List<HeadBase.Pool>(m_PoolSize);

        // Requests 0 Facebook friends when only local friends are wanted, otherwise 6 on low
        // memory devices and 8 elsewhere.
        IList<zUser> facebookFriends = AIUtils.Shuffle(zFriendFlixFriendDataManager.instance.getFacebookFriendsWithHeads(bLocalFriendsOnly ? 0 : (zApplication.isLowMemoryDevice ? 6 : 8)));
        IList<zUser> localFriends = AIUtils.Shuffle(zCurrentUser.instance.getLocalFriends().ToList());

        int nFBFriends = facebookFriends.Count;
        int nLocalFriends = localFriends.Count;

        int nUserPoolSize = 2;
        int nPoolRemainder = m_PoolSize - nUserPoolSize;

        // Shares out the five slots. With 8 Facebook friends and 1 local friend, Facebook gets
        // min(8, max(2, 4)) = 4 and local gets min(1, max(3, 1)) = 1. With 8 and 4, Facebook gets
        // 2 and local gets 3.
        nFBFriends = Mathf.Min(nFBFriends, Mathf.Max(nUserPoolSize, (m_PoolSize - nLocalFriends)));
        nLocalFriends = Mathf.Min(nLocalFriends, Mathf.Max(nPoolRemainder, (m_PoolSize - nFBFriends)));

        for (int i = 0; i < nFBFriends; ++i)
            pools.Add(new HeadBase.Pool(facebookFriends[i], 2));

        for (int i = 0; i < nLocalFriends; ++i)
            pools.Add(new HeadBase.Pool(localFriends[i], 2));

        AIUtils.Shuffle(pools);

        // Default prefabs fill any slots left over, for example all 5 when no friends have heads.
        defaultHeadsUsed = Mathf.Max(0, (m_PoolSize - (nFBFriends + nLocalFriends)));

        if (defaultHeadsUsed > 0)
        {
            IList<string> headAssets = AIUtils.Shuffle(Game.Get.m_HeadAssets);

            for (int i = 0; i < defaultHeadsUsed; ++i)
            {
                string sHeadName = AIUtils.Wrap(headAssets, i);
                GameObject pf = (GameObject)Resources.Load("CharHeads/" + sHeadName);
                pools.Add(new HeadBase.Pool(pf, 2));
            }
        }
    }

    /// <summary>
    /// Adds a one-head pool that GetHead can pick until the next Build replaces the list.
    /// </summary>
    public HeadBase.Pool buildAndAddHead(GameObject prefab)
    {
        HeadBase.Pool pool = new HeadBase.Pool(prefab, 1);
        pools.Add(pool);
        return pool;
    }

    /// <summary>
    /// Returns a head for the friend whose local ID is sForceLocalID when one of the pools belongs
    /// to them; otherwise it returns a head from the pool with the best score.
    /// </summary>
    public HeadBase GetHead(eGender type = eGender.nuetral, string sForceLocalID = null)
    {
        HeadBase head = null;

        if (sForceLocalID != null)
        {
            for (int i = 0; i < pools.Count; i++)
            {
                HeadBase.Pool p = AIUtils.Wrap(pools, m_LastPick + i);
                zUser friend = p.user;

                if (friend != null)
                {
                    string localID = friend.localID;

                    // A forced match does not advance m_LastPick.
                    if (sForceLocalID == localID)
                    {
                        head = (HeadBase)p.Get();
                        head.m_User = p.user;
                        break;
                    }
                }
            }
        }

        if (head == null)
        {
            int maxScore = int.MinValue;
            HeadBase.Pool maxScorePool = null;

            for (int i = 0; i < pools.Count; i++)
            {
                HeadBase.Pool p = AIUtils.Wrap(pools, m_LastPick + i);
                {
                    int thisScore = 0;

                    // Each pool loses 1 per step from the start offset and 1000 per head in use. A
                    // gender match at offset 3 with nothing in use scores 9997, which beats one at
                    // offset 0 with one head in use at 9000.
                    thisScore += (-i + p.inuse * -1000);

                    // Gender compatibility adds 10000, so a matching pool beats a mismatched one
                    // unless it has about ten more heads in use.
                    if (type == eGender.nuetral || p.gender == eGender.nuetral || p.gender == type)
                        thisScore += 10000;

                    // Friend pools beat default prefab pools by 100 when their scores are
                    // otherwise close.
                    if (p.isUserHead)
                        thisScore += 100;

                    if (thisScore > maxScore)
                    {
                        maxScore = thisScore;
                        maxScorePool = p;
                    }
                }
            }

            m_LastPick++;

            head = (HeadBase)maxScorePool.Get();
            head.m_User = maxScorePool.user;
        }

        return head;
    }

    /// <summary>
    /// Lists the friends behind the pools, in pool order; default prefab pools have no user and are
    /// skipped.
    /// </summary>
    public List<zUser> RetrieveAllZUsers()
    {
        List<zUser> zUserTargets = new List<zUser>();

        for (int i = 0 ; i < pools.Count ; ++i)
        {
            HeadBase.Pool pPool = pools[i];
            if (pPool.user != null)
            {
                zUserTargets.Add(pPool.user);
            }
        }
        
        return zUserTargets;
    }

    public HeadBase GetHeadUser()
    {
        return ((HeadBase)user.Get());
    }

    private void Destroy()
    {
        pools.ForEach(g => g.DestroyAll(true));
        pools = null;

        user.DestroyAll(true);
        user = null;
    }
}
