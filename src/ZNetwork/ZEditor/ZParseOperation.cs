using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// One Parse REST call: built by its caller (Method, PartialURL, params, data), sent over WWW by Start(),
/// and finished by ZParse's pump (Error, Json, Result, Results, then the Callbacks). The timeout is network (wall-clock) time.
/// </summary>
public class ZParseOperation
{
	public delegate void Callback(ZParseOperation oOperation);

	private WWW m_oWWW;
	private System.Diagnostics.Stopwatch m_oStopwatch = new System.Diagnostics.Stopwatch();
	private byte[] m_aData;
	private string m_sContentType;
	private List<string> m_oParams = new List<string>();

	public event Callback Callbacks;

	public string Method { get; set; }
	public string PartialURL { get; set; }
	public float Timeout { get; set; }

	public bool IsDone { get; set; }
	public bool IsCanceled { get; private set; }
	public string Error { get; set; }

	public Hashtable Json { get; private set; }
	public string Result { get; private set; }
	public ArrayList Results { get; private set; }

	internal string ApplicationID { get; set; }
	internal string RestApiKey { get; set; }
	internal float Duration { get; private set; }

	public static ZParseOperation FailedOperation(string sError, string sResult)
	{
		ZParseOperation oOperation = new ZParseOperation();
		oOperation.Error = sError;
		oOperation.Result = sResult;
		oOperation.IsDone = true;
		return oOperation;
	}

	public void AddParam(string sKey, string sValue)
	{
		m_oParams.Add(System.Uri.EscapeDataString(sKey) + "=" + System.Uri.EscapeDataString(sValue));
	}

	public void SetData(byte[] aData, string sSubType)
	{
		m_aData = aData;
		m_sContentType = (sSubType == "image" ? "image/png" : "application/" + sSubType);
	}

	public void Start()
	{
		m_oStopwatch.Start();

		string sServer = System.Environment.GetEnvironmentVariable("PARSE_SERVER_URL");
		if (string.IsNullOrEmpty(sServer))
		{
			Finish(null, "No Parse server (PARSE_SERVER_URL is not set)");
			return;
		}

		StringBuilder oSB = new StringBuilder(sServer.TrimEnd('/'));
		oSB.Append("/");
		oSB.Append(PartialURL);
		if (m_oParams.Count > 0)
		{
			oSB.Append("?");
			oSB.Append(string.Join("&", m_oParams.ToArray()));
		}

		Dictionary<string, string> oHeaders = new Dictionary<string, string>();
		oHeaders.Add("X-Parse-Application-Id", ApplicationID ?? ZParse.AppID ?? string.Empty);
		oHeaders.Add("X-Parse-REST-API-Key", RestApiKey ?? ZParse.RestApiKey ?? string.Empty);

		// WWW only sends GET (no data) and POST (data): other verbs go as a POST that names them.
		byte[] aData = m_aData;
		if (Method != "GET")
		{
			aData = aData ?? new byte[0];
			oHeaders.Add("X-HTTP-Method-Override", Method);
			oHeaders.Add("Content-Type", m_sContentType ?? "application/json");
		}

		m_oWWW = new WWW(oSB.ToString(), aData, oHeaders);
	}

	internal bool Process()
	{
		if (IsDone)
		{
			return true;
		}

		if (m_oWWW.isDone)
		{
			string sText = m_oWWW.text;
			string sError = m_oWWW.error;
			m_oWWW.Dispose();
			m_oWWW = null;

			Finish(sText, sError);
		}
		else if (Timeout > 0.0f && m_oStopwatch.Elapsed.TotalSeconds > Timeout)
		{
			ZWWWDisposer.Register(m_oWWW);
			m_oWWW = null;

			IsCanceled = true;
			Finish(null, "Timed out");
		}

		return IsDone;
	}

	private void Finish(string sText, string sError)
	{
		Duration = (float)m_oStopwatch.Elapsed.TotalMilliseconds;

		if (!string.IsNullOrEmpty(sText))
		{
			Json = ZMiniJSON.Decode(sText) as Hashtable;
			Result = sText;
		}

		if (Json != null && Json.ContainsKey("error"))
		{
			Error = Json["error"].ToString();
		}
		else if (!string.IsNullOrEmpty(sError))
		{
			Error = sError;
		}
		else if (Json == null)
		{
			Error = "No result!";
		}
		else
		{
			Results = Json["results"] as ArrayList;

			// A cloud function answers {"result": ...}: Result is that answer (JSON text unless it is a string).
			if (Json.ContainsKey("result"))
			{
				object oResult = Json["result"];
				Result = (oResult as string) ?? ZMiniJSON.Encode(oResult, false);
			}
		}

		if (Callbacks != null)
		{
			Callbacks(this);
		}

		IsDone = true;
	}
}
