using UnityEngine;

// The part of a head prefab that shows a user's photo as the face, with its hat and its delete button.
public class UserHead : MonoBehaviour
{
    public HeadBase m_HeadBase;
    public Head m_Head;
    public GameObject m_DeleteUserButton;
    public Transform m_HatAnchor;
    public GameObject m_Hat;

    GameObject m_SpecificHat;

    public void setup(zUser user)
    {
        if (user.getTexture2D("HeadTexture") == null)
        {
            user.loadIcon("HeadTexture");
        }

        m_HeadBase.m_User = user;
        m_Head.setup(user);
    }

    public void ShowHat(bool bShow, GameObject oSpecificHat = null)
    {
        if (m_SpecificHat != null)
        {
            Destroy(m_SpecificHat);
            m_SpecificHat = null;
        }

        if (bShow && oSpecificHat != null)
        {
            m_SpecificHat = Prefabber.Build(oSpecificHat, m_HatAnchor, true);
        }

        UIGlobal.setActiveSafe(m_Hat, bShow && m_SpecificHat == null);
    }
}
