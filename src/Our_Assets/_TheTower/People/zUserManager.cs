using System;
using System.Collections;
using System.Collections.Generic;
using PlayerPrefs = WelmeRa.PlayerPrefs;

// The users kept on this device: the current user and the local friends, each saved under its own id.
public class zUserManager
{
    private const string LOCAL_USERS_KEY = "zUserManager/LocalUsers";

    private Dictionary<string, zUser> m_Users = new Dictionary<string, zUser>();

    public static zUserManager instance { get; private set; }

    public zUserManager(zCurrentUser currentUser)
    {
        instance = this;
        m_Users[currentUser.localID] = currentUser;
    }

    // makes the saved local users again and gives them to the current user as friends
    public void loadUsers()
    {
        ArrayList ids = ZMiniJSON.Decode(PlayerPrefs.GetString(LOCAL_USERS_KEY, "[]"), ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as ArrayList;
        foreach (string sID in ids)
        {
            zCurrentUser.instance.addFriend(addLocalUser(sID));
        }
    }

    public zUser addLocalUser(string sID = null)
    {
        if (sID == null)
        {
            sID = "L" + Guid.NewGuid().ToString("N");
        }

        zUser user = new zUser(sID, sID);
        m_Users[sID] = user;
        return user;
    }

    public zUser getUser(string sID)
    {
        zUser user;
        m_Users.TryGetValue(sID, out user);
        return user;
    }

    public void removeLocalUser(string sID)
    {
        if (sID != zCurrentUser.instance.localID)
        {
            m_Users.Remove(sID);
        }
    }

    public void removeAllButCurrentUsers()
    {
        m_Users.Clear();
        m_Users[zCurrentUser.instance.localID] = zCurrentUser.instance;
    }

    public void saveUsers()
    {
        ArrayList ids = new ArrayList();
        foreach (string sID in m_Users.Keys)
        {
            if (sID != zCurrentUser.instance.localID)
            {
                ids.Add(sID);
            }
        }
        PlayerPrefs.SetString(LOCAL_USERS_KEY, ZMiniJSON.Encode(ids, false));
        zCurrentUser.instance.save(UserDataStore.Local);
    }
}
