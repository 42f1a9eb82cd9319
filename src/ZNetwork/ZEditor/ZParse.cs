using UnityEngine;
using System.Collections;
using System.Text;

/// <summary>
/// Sends the Parse REST operations and pumps them each frame (through ZProcessor) until they finish.
/// The server's address is a setting: the PARSE_SERVER_URL environment variable.
/// </summary>
public static class ZParse
{
	private static bool ms_bProcessing = false;
	private static ArrayList ms_oOperations = new ArrayList();

	public static string AppID { get; set; }
	public static string RestApiKey { get; set; }
	public static bool Logging { get; set; }

	public static void AddOperation(ZParseOperation oOperation)
	{
		ms_oOperations.Add(oOperation);

		if (!ms_bProcessing)
		{
			ms_bProcessing = true;
			ZProcessor.Register(new ZProcessor.Delegate(Process));
		}
	}

	public static ZParseOperation CloudCall(string sFunction, Hashtable oParams, int nTimeoutSecs = 0, string sApplicationID = null, string sRestApiKey = null)
	{
		ZParseOperation oOperation = new ZParseOperation();
		oOperation.Timeout = nTimeoutSecs;
		oOperation.Method = "POST";
		oOperation.PartialURL = "functions/" + sFunction;
		oOperation.ApplicationID = sApplicationID;
		oOperation.RestApiKey = sRestApiKey;

		string sJson = ZMiniJSON.Encode(oParams, false);
		oOperation.SetData(Encoding.UTF8.GetBytes(sJson), "json");

		AddOperation(oOperation);

		oOperation.Start();

		return oOperation;
	}

	public static void SendAnalytics(string sCommand, ZParseOperation oOperation, Hashtable oParams)
	{
		oParams["Command"] = sCommand;
		oParams["Time"] = oOperation.Duration;
		if (oOperation.Error != null)
		{
			oParams["Error"] = oOperation.Error;
		}

		if (Logging)
		{
			Debug.Log("ZParse " + sCommand + ": " + (oOperation.Error ?? "ok"));
		}

		ZTechAnalytics.Send("ZParse", oParams);
	}

	private static void Process()
	{
		for (int i = 0; i < ms_oOperations.Count;)
		{
			ZParseOperation oOperation = (ZParseOperation)ms_oOperations[i];

			if (oOperation.Process())
			{
				ms_oOperations.RemoveAt(i);
			}
			else
			{
				++i;
			}
		}

		if (ms_oOperations.Count == 0)
		{
			ZProcessor.Unregister(new ZProcessor.Delegate(Process));
			ms_bProcessing = false;
		}
	}
}
