/*
 * Plain data carriers: events announcing that a CParseWrapper operation began or finished with a
 * boolean result, a CParseMergeServerToLocalEvent with no payload, and a pair of credential
 * strings. Each value is set once in its constructor and is read-only afterward.
 */
using UnityEngine;

public class CParseOperationEvent : ZGameEvent
{
	public CParseOperationEvent(CParseWrapper.EOperation eOp, bool bResult)
	{
		Operation = eOp;
		Result = bResult;
	}

	public CParseWrapper.EOperation Operation { get; private set; }
	public bool Result { get; private set; }
}

public class CParseOperationBeginEvent : ZGameEvent
{
	public CParseOperationBeginEvent(CParseWrapper.EOperation eOp)
	{
		Operation = eOp;
	}

	public CParseWrapper.EOperation Operation { get; private set; }
}

public class CParseMergeServerToLocalEvent : ZGameEvent {}

public class CParseCredentials
{
	public CParseCredentials(string sApplicationID, string sRestApiKey)
	{
		ApplicationID = sApplicationID;
		RestApiKey = sRestApiKey;
	}

	public string ApplicationID { get; private set; }
	public string RestApiKey { get; private set; }
}
