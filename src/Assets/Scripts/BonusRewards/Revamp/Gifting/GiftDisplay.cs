/*
 * Base gift display whose collect presentation does nothing unless overridden.
 */
using UnityEngine;

public class GiftDisplay : MonoBehaviour
{
    public bool m_bWaitingForCollectPresentationDone { get; protected set; }

    virtual public void DoCollectPresentation()
    {
    }
}
