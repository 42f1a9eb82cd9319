// Stands in for the Parse server (the game's back end): a loopback HTTP server that keeps objects, users,
// files and cloud-function calls in memory and answers the REST calls the game's ZParse classes send.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class ParseServer
{
	static HttpListener ms_oListener;
	static readonly object ms_oLock = new object();
	static readonly Dictionary<string, List<JsonObject>> ms_oClasses = new Dictionary<string, List<JsonObject>>();
	static readonly Dictionary<string, byte[]> ms_oFiles = new Dictionary<string, byte[]>();
	static readonly List<KeyValuePair<string, JsonObject>> ms_oCalls = new List<KeyValuePair<string, JsonObject>>();
	static int ms_nNextID;

	public static string Url { get; private set; }

	/// <summary>Cloud-function calls received: (name, params).</summary>
	public static List<KeyValuePair<string, JsonObject>> FunctionCalls
	{
		get { lock (ms_oLock) { return new List<KeyValuePair<string, JsonObject>>(ms_oCalls); } }
	}

	/// <summary>Starts the server on 127.0.0.1 at a free port (if it isn't running) and returns its URL.
	/// What it keeps lives as long as the process: a stopped server comes back at its URL with its data.
	/// With PARSE_SERVER_DATA naming a file, it also keeps its objects and files there across processes.</summary>
	public static string Start()
	{
		if (ms_oListener != null)
		{
			return Url;
		}

		if (Url == null)
		{
			TcpListener oProbe = new TcpListener(IPAddress.Loopback, 0);
			oProbe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)oProbe.LocalEndpoint).Port + "/";
			oProbe.Stop();
			Load();
		}
		ms_oListener = Listen(Url, OnContext);
		return Url;
	}

	/// <summary>Listens at sUrl and hands each request to oHandle, until the listener is closed.</summary>
	internal static HttpListener Listen(string sUrl, Action<HttpListenerContext> oHandle)
	{
		HttpListener oListener = new HttpListener();
		oListener.Prefixes.Add(sUrl);
		oListener.Start();
		AsyncCallback oNext = null;
		oNext = oAsync =>
		{
			HttpListenerContext oContext;
			try
			{
				oContext = oListener.EndGetContext(oAsync);
				oListener.BeginGetContext(oNext, null);
			}
			catch (Exception)
			{
				return; // closed
			}
			oHandle(oContext);
		};
		oListener.BeginGetContext(oNext, null);
		return oListener;
	}

	public static void Stop()
	{
		if (ms_oListener != null)
		{
			ms_oListener.Close();
			ms_oListener = null;
		}
	}

	/// <summary>The objects of one class as stored (copies).</summary>
	public static List<JsonObject> GetObjects(string sClass)
	{
		lock (ms_oLock)
		{
			return Table(sClass).Select(o => (JsonObject)o.DeepClone()).ToList();
		}
	}

	static void OnContext(HttpListenerContext oContext)
	{
		int nStatus = 200;
		byte[] aBody;
		string sType = "application/json";
		try
		{
			HttpListenerRequest oRequest = oContext.Request;
			string sMethod = oRequest.Headers["X-HTTP-Method-Override"] ?? oRequest.HttpMethod;
			string[] aPath = oRequest.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
			byte[] aData;
			using (MemoryStream oStream = new MemoryStream())
			{
				oRequest.InputStream.CopyTo(oStream);
				aData = oStream.ToArray();
			}

			if (aPath[0] == "files" && sMethod == "GET")
			{
				lock (ms_oLock)
				{
					ms_oFiles.TryGetValue(aPath[1], out aBody);
				}
				sType = "application/octet-stream";
				if (aBody == null)
				{
					nStatus = 404;
					aBody = Encoding.UTF8.GetBytes(Error(101, "file not found").ToJsonString());
				}
			}
			else
			{
				JsonNode oAnswer;
				lock (ms_oLock)
				{
					oAnswer = Handle(sMethod, aPath, oRequest.QueryString, aData, ref nStatus);
					if (sMethod != "GET")
					{
						Save();
					}
				}
				aBody = Encoding.UTF8.GetBytes(oAnswer.ToJsonString());
			}
		}
		catch (Exception e)
		{
			nStatus = 400;
			aBody = Encoding.UTF8.GetBytes(Error(107, e.Message).ToJsonString());
		}

		try
		{
			oContext.Response.StatusCode = nStatus;
			oContext.Response.ContentType = sType;
			oContext.Response.ContentLength64 = aBody.Length;
			oContext.Response.OutputStream.Write(aBody, 0, aBody.Length);
			oContext.Response.Close();
		}
		catch (Exception)
		{
		}
	}

	static string DataFile { get { return Environment.GetEnvironmentVariable("PARSE_SERVER_DATA"); } }

	static void Load()
	{
		if (string.IsNullOrEmpty(DataFile) || !File.Exists(DataFile))
		{
			return;
		}
		JsonObject oData = JsonNode.Parse(File.ReadAllText(DataFile)).AsObject();
		foreach (KeyValuePair<string, JsonNode> oClass in (JsonObject)oData["classes"] ?? new JsonObject())
		{
			Table(oClass.Key).AddRange(oClass.Value.AsArray().Select(o => (JsonObject)o.DeepClone()));
		}
		foreach (KeyValuePair<string, JsonNode> oFile in (JsonObject)oData["files"] ?? new JsonObject())
		{
			ms_oFiles[oFile.Key] = Convert.FromBase64String((string)oFile.Value);
		}
		ms_nNextID = Int(oData["nextId"], 0);
	}

	static void Save()
	{
		if (!string.IsNullOrEmpty(DataFile))
		{
			JsonObject oClasses = new JsonObject();
			foreach (KeyValuePair<string, List<JsonObject>> oClass in ms_oClasses)
			{
				oClasses[oClass.Key] = new JsonArray(oClass.Value.Select(o => (JsonNode)o.DeepClone()).ToArray());
			}
			JsonObject oFiles = new JsonObject();
			foreach (KeyValuePair<string, byte[]> oFile in ms_oFiles)
			{
				oFiles[oFile.Key] = Convert.ToBase64String(oFile.Value);
			}
			File.WriteAllText(DataFile, new JsonObject { ["classes"] = oClasses, ["files"] = oFiles, ["nextId"] = ms_nNextID }.ToJsonString());
		}
	}

	static JsonNode Handle(string sMethod, string[] aPath, System.Collections.Specialized.NameValueCollection oQuery, byte[] aData, ref int nStatus)
	{
		switch (aPath[0])
		{
			case "classes":
				return HandleClass(sMethod, aPath[1], aPath.Length > 2 ? aPath[2] : null, oQuery, Body(aData), ref nStatus);

			case "users":
				if (sMethod == "POST")
				{
					return SignUp(Body(aData), ref nStatus);
				}
				break;

			case "login":
				JsonObject oUser = Table("_User").FirstOrDefault(o => (string)o["username"] == oQuery["username"] && (string)o["password"] == oQuery["password"]);
				if (oUser == null)
				{
					nStatus = 404;
					return Error(101, "invalid login parameters");
				}
				JsonObject oLoggedIn = (JsonObject)oUser.DeepClone();
				oLoggedIn.Remove("password");
				oLoggedIn["sessionToken"] = "r:" + oUser["objectId"];
				return oLoggedIn;

			case "files":
				if (sMethod == "POST")
				{
					string sName = NewID() + "-" + aPath[1];
					ms_oFiles[sName] = aData;
					nStatus = 201;
					return new JsonObject { ["name"] = sName, ["url"] = Url + "files/" + Uri.EscapeDataString(sName) };
				}
				break;

			case "functions":
				JsonObject oParams = Body(aData);
				ms_oCalls.Add(new KeyValuePair<string, JsonObject>(aPath[1], oParams));
				JsonNode oResult = CloudFunction(aPath[1], oParams);
				if (oResult == null)
				{
					nStatus = 400;
					return Error(141, "Invalid function: " + aPath[1]);
				}
				return new JsonObject { ["result"] = oResult };
		}

		nStatus = 404;
		return Error(100, "unknown call: " + sMethod + " " + string.Join("/", aPath));
	}

	static JsonNode HandleClass(string sMethod, string sClass, string sID, System.Collections.Specialized.NameValueCollection oQuery, JsonObject oBody, ref int nStatus)
	{
		List<JsonObject> oTable = Table(sClass);
		if (sID == null && sMethod == "POST")
		{
			JsonObject oNew = Create(sClass, oBody);
			nStatus = 201;
			return new JsonObject { ["objectId"] = oNew["objectId"].DeepClone(), ["createdAt"] = oNew["createdAt"].DeepClone() };
		}
		if (sID == null && sMethod == "GET")
		{
			return new JsonObject { ["results"] = new JsonArray(Query(oTable, oQuery).Select(o => o.DeepClone()).ToArray()) };
		}

		JsonObject oObject = oTable.FirstOrDefault(o => (string)o["objectId"] == sID);
		if (oObject == null)
		{
			nStatus = 404;
			return Error(101, "object not found for " + sMethod.ToLowerInvariant());
		}

		switch (sMethod)
		{
			case "GET":
				return oObject.DeepClone();

			case "PUT":
				foreach (KeyValuePair<string, JsonNode> oField in oBody)
				{
					JsonObject oOp = oField.Value as JsonObject;
					if (oOp != null && (string)oOp["__op"] == "Delete")
					{
						oObject.Remove(oField.Key);
					}
					else if (oField.Key != "objectId" && oField.Key != "createdAt" && oField.Key != "updatedAt")
					{
						oObject[oField.Key] = oField.Value == null ? null : oField.Value.DeepClone();
					}
				}
				oObject["updatedAt"] = Now();
				return new JsonObject { ["updatedAt"] = oObject["updatedAt"].DeepClone() };

			case "DELETE":
				oTable.Remove(oObject);
				return new JsonObject();
		}

		nStatus = 400;
		return Error(100, "unknown method " + sMethod);
	}

	/// <summary>A new user gets the UserData object that keeps its game data, linked by a pointer.</summary>
	static JsonNode SignUp(JsonObject oBody, ref int nStatus)
	{
		string sUsername = (string)oBody["username"];
		if (Table("_User").Any(o => (string)o["username"] == sUsername))
		{
			nStatus = 400;
			return Error(202, "username " + sUsername + " already taken");
		}

		JsonObject oUserData = Create("UserData", new JsonObject());
		oBody["UserData"] = new JsonObject { ["__type"] = "Pointer", ["className"] = "UserData", ["objectId"] = oUserData["objectId"].DeepClone() };
		JsonObject oUser = Create("_User", oBody);

		nStatus = 201;
		return new JsonObject
		{
			["objectId"] = oUser["objectId"].DeepClone(),
			["createdAt"] = oUser["createdAt"].DeepClone(),
			["sessionToken"] = "r:" + oUser["objectId"],
			["UserData"] = oUser["UserData"].DeepClone(),
		};
	}

	/// <summary>The answers the game's callers parse (friends are the UserData objects whose FacebookId was asked for).</summary>
	static JsonNode CloudFunction(string sName, JsonObject oParams)
	{
		List<JsonObject> oFriends = Table("UserData")
			.Where(o => o["FacebookId"] != null && oParams["FacebookIDs"] is JsonArray && ((JsonArray)oParams["FacebookIDs"]).Any(n => n != null && n.ToString() == o["FacebookId"].ToString()))
			.ToList();

		switch (sName)
		{
			case "validateReceipt_GooglePlay":
				// The Play store signs each receipt it hands out: a receipt is valid when its signature matches.
				string sReceipt = (string)oParams["receipt"] ?? "";
				bool bValid = (string)oParams["signature"] == Convert.ToBase64String(System.Security.Cryptography.HMACSHA256.HashData(Encoding.UTF8.GetBytes("play-store-receipts"), Encoding.UTF8.GetBytes(sReceipt)));
				return new JsonObject { ["status"] = bValid ? 0 : 1, ["uniqueID"] = oParams["uniqueID"]?.DeepClone(), ["purchaseToken"] = bValid ? JsonNode.Parse(sReceipt)["purchaseToken"]?.DeepClone() : null };

			case "finishGooglePlayPurchase":
				return new JsonObject();

			case "getRandomFriendsWithHeads_V2":
				return new JsonObject { ["data"] = new JsonArray(oFriends.Take(Int(oParams["Limit"], 100)).Select(o => (JsonNode)o.DeepClone()).ToArray()) };

			case "getFacebookFriendWithHeadTexturePaged":
				int nLimit = Int(oParams["Limit"], 10);
				return new JsonObject
				{
					["Total"] = oFriends.Count,
					["Users"] = new JsonArray(oFriends.Skip(Int(oParams["Page"], 0) * nLimit).Take(nLimit).Select(o => (JsonNode)o.DeepClone()).ToArray()),
				};

			case "getFriendsLevelProgress":
				// each friend at the last level it has a score for; friends at one level share its entry
				return new JsonObject { ["FriendProgress"] = new JsonArray(oFriends.Where(o => o["HighScorePerLevel"] is JsonArray).GroupBy(o => ((JsonArray)o["HighScorePerLevel"]).Count - 1)
					.Select(g => (JsonNode)new JsonObject { ["Level"] = g.Key, ["UnlockedLevelSet"] = Int(g.First()["UnlockedLevelSet"], 0), ["FacebookId"] = g.First()["FacebookId"].ToString(), ["Multiple"] = g.Count() > 1 }).ToArray()) };

			case "getFriendsHighScores_V2":
				JsonArray oLevels = new JsonArray();
				JsonArray oUserScores = oParams["UserHighScores"] as JsonArray ?? new JsonArray();
				for (int nLevel = 0; nLevel < Int(oParams["LevelCount"], 0); ++nLevel)
				{
					int nUserScore = nLevel < oUserScores.Count ? Int(oUserScores[nLevel], 0) : 0;
					var oScores = oFriends
						.Select(o => new { Id = o["FacebookId"].ToString(), Score = HighScore(o, nLevel) })
						.Where(s => s.Score > 0).OrderByDescending(s => s.Score).ToList();
					oLevels.Add(new JsonObject
					{
						["Level"] = nLevel,
						["UserScore"] = nUserScore,
						["UserRank"] = 1 + oScores.Count(s => s.Score > nUserScore),
						["HighScores"] = new JsonArray(oScores.Take(Int(oParams["MaxHighScores"], 3))
							.Select(s => (JsonNode)new JsonObject { ["FacebookId"] = s.Id, ["HighScore"] = s.Score }).ToArray()),
					});
				}
				return oLevels;
		}
		return null;
	}

	static int HighScore(JsonObject oUserData, int nLevel)
	{
		JsonArray oScores = oUserData["HighScorePerLevel"] as JsonArray;
		return oScores != null && nLevel < oScores.Count ? Int(oScores[nLevel], 0) : 0;
	}

	static IEnumerable<JsonObject> Query(List<JsonObject> oTable, System.Collections.Specialized.NameValueCollection oQuery)
	{
		JsonObject oWhere = oQuery["where"] != null ? JsonNode.Parse(oQuery["where"]).AsObject() : new JsonObject();
		IEnumerable<JsonObject> oResults = oTable.Where(o => oWhere.All(c => Matches(o[c.Key], c.Value)));

		if (oQuery["order"] != null)
		{
			IOrderedEnumerable<JsonObject> oOrdered = null;
			foreach (string sOrder in oQuery["order"].Split(','))
			{
				string sKey = sOrder.TrimStart('-');
				Func<JsonObject, string> pfnKey = o => o[sKey] == null ? string.Empty : o[sKey].ToJsonString();
				bool bDescending = sOrder.StartsWith("-");
				oOrdered = oOrdered == null
					? (bDescending ? oResults.OrderByDescending(pfnKey, StringComparer.Ordinal) : oResults.OrderBy(pfnKey, StringComparer.Ordinal))
					: (bDescending ? oOrdered.ThenByDescending(pfnKey, StringComparer.Ordinal) : oOrdered.ThenBy(pfnKey, StringComparer.Ordinal));
			}
			oResults = oOrdered;
		}

		return oResults.Take(Int(oQuery["limit"] == null ? null : JsonValue.Create(oQuery["limit"]), 100)).ToList();
	}

	static bool Matches(JsonNode oValue, JsonNode oConstraint)
	{
		JsonObject oOps = oConstraint as JsonObject;
		if (oOps == null || !oOps.Any(p => p.Key.StartsWith("$")))
		{
			return JsonNode.DeepEquals(Plain(oValue), Plain(oConstraint));
		}

		foreach (KeyValuePair<string, JsonNode> oOp in oOps)
		{
			switch (oOp.Key)
			{
				case "$exists":
					if ((oValue != null) != oOp.Value.GetValue<bool>()) return false;
					break;
				case "$gt":
					if (oValue == null || Compare(oValue, oOp.Value) <= 0) return false;
					break;
				default:
					throw new Exception("unsupported constraint " + oOp.Key);
			}
		}
		return true;
	}

	/// <summary>Dates compare by time whether stored as strings or as {"__type":"Date"}; numbers by value.</summary>
	static int Compare(JsonNode oA, JsonNode oB)
	{
		JsonNode oPlainA = Plain(oA);
		JsonNode oPlainB = Plain(oB);
		if (oPlainA.GetValueKind() == JsonValueKind.Number && oPlainB.GetValueKind() == JsonValueKind.Number)
		{
			return oPlainA.GetValue<double>().CompareTo(oPlainB.GetValue<double>());
		}
		DateTime oDateA, oDateB;
		if (DateTime.TryParse(oPlainA.ToString(), null, System.Globalization.DateTimeStyles.RoundtripKind, out oDateA) &&
			DateTime.TryParse(oPlainB.ToString(), null, System.Globalization.DateTimeStyles.RoundtripKind, out oDateB))
		{
			return oDateA.ToUniversalTime().CompareTo(oDateB.ToUniversalTime());
		}
		return string.CompareOrdinal(oPlainA.ToString(), oPlainB.ToString());
	}

	static JsonNode Plain(JsonNode oNode)
	{
		JsonObject oObject = oNode as JsonObject;
		if (oObject != null && (string)oObject["__type"] == "Date")
		{
			return JsonValue.Create((string)oObject["iso"]);
		}
		return oNode;
	}

	static JsonObject Create(string sClass, JsonObject oFields)
	{
		JsonObject oObject = (JsonObject)oFields.DeepClone();
		oObject["objectId"] = NewID();
		oObject["createdAt"] = Now();
		oObject["updatedAt"] = oObject["createdAt"].DeepClone();
		Table(sClass).Add(oObject);
		return oObject;
	}

	static List<JsonObject> Table(string sClass)
	{
		List<JsonObject> oTable;
		if (!ms_oClasses.TryGetValue(sClass, out oTable))
		{
			oTable = new List<JsonObject>();
			ms_oClasses[sClass] = oTable;
		}
		return oTable;
	}

	static JsonObject Body(byte[] aData)
	{
		return aData.Length == 0 ? new JsonObject() : JsonNode.Parse(aData).AsObject();
	}

	static int Int(JsonNode oNode, int nDefault)
	{
		double dValue;
		return oNode != null && double.TryParse(oNode.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dValue) ? (int)dValue : nDefault;
	}

	static string NewID()
	{
		return "obj" + (++ms_nNextID).ToString("D7");
	}

	static string Now()
	{
		return DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
	}

	static JsonObject Error(int nCode, string sMessage)
	{
		return new JsonObject { ["code"] = nCode, ["error"] = sMessage };
	}
}
