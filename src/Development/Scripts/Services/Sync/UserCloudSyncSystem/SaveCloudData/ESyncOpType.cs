/// <summary>
/// The kinds of sync operation that zCurrentUser queues (see zCurrentUser.CreateSyncOp).
/// </summary>
public enum ESyncOpType
{
	SaveLocal,
	RetrieveEmail,
	LoginToFacebook,
	LogoutFacebook,
	RetrieveFacebookIcon,
	RetrieveAppRequests,
}
