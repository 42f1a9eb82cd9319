/// <summary>
/// Event payload that pairs a user with an icon key.
/// </summary>
public class zUserIconUpdated : ZGameEvent
{
    public string m_IconKey;
    public zUser m_User;
    
    public zUserIconUpdated(zUser user, string sIconKey)
    {
        m_IconKey = sIconKey;
        m_User = user;
    }
}
