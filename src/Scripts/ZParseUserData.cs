/*
 * Flag tests for data-store values, plus a user-data Parse object whose first revert-and-fetch
 * call is skipped.
 */
using System.Collections;
using P31RestKit;

public static class Extensions
{
    public static bool IsServer(this UserDataStore eDataStore)
    {
        // Bitwise test, so a value carrying both Server and Local passes both checks.
        return (eDataStore & UserDataStore.Server) != 0;
    }

    public static bool IsLocal(this UserDataStore eDataStore)
    {
        return (eDataStore & UserDataStore.Local) != 0;
    }
}

public class ParseUserData : ZParseObject
{
    public static ParseUserData CurrentUser { get; set; }

    public ParseUserData()
    {
    }

    public ParseUserData(Hashtable oHT)
        :
        base("UserData", oHT)
    {
    }

    private bool m_bFirstFetch = true;

    /// <summary>
    /// The first call on each instance returns an already finished operation without fetching.
    /// Every later call performs a real FetchAsync.
    /// </summary>
    public ZParseOperation RevertAndFetchAsync()
    {
        if (m_bFirstFetch)
        {
            m_bFirstFetch = false;
            return new ZParseOperation { IsDone = true };
        }
        return FetchAsync();
    }
}
