/*
 * Heart gift display that plays UIHeartReceiveFX on collect and holds the waiting flag true until
 * that presentation coroutine ends.
 */
using System.Collections;
using UnityEngine;
using static zFriendFlixUser;

public class GiftDisplayHeart : GiftDisplay
{
    public UIHeartReceiveFX m_HeartReceiveFX;

    public override void DoCollectPresentation()
    {
        // Without an effect, nothing plays and the flag is left as it was.
        if (m_HeartReceiveFX == null)
            return;

        m_bWaitingForCollectPresentationDone = true;
        StartCoroutine(crReceiveFX());
    }

    IEnumerator crReceiveFX()
    {
        yield return StartCoroutine(m_HeartReceiveFX.crDoPresentation(transform));

        m_bWaitingForCollectPresentationDone = false;
    }
}
