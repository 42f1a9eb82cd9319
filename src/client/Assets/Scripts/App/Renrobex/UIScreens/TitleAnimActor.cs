using UnityEngine;

// A character in a title animation: wears a user's head, or none when given no user.
public class TitleAnimActor : MonoBehaviour
{
	public void SetupForZUser(zUser pUser)
	{
		UserHead pHead = GetComponentInChildren<UserHead>(true);
		if (pHead != null)
		{
			pHead.gameObject.SetActive(pUser != null);
			if (pUser != null)
			{
				pHead.setup(pUser);
			}
		}
	}
}
