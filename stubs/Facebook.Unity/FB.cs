// Stand-in for the Facebook SDK for Unity: Init completes; no one is logged in unless a test calls FB.TestLogIn;
// login (after the dialog's few frames), app requests (unless a test puts in FB.AppRequestAnswer) and feed shares
// answer "cancelled"; Graph calls answer an error while logged out, and while logged in answer what a test
// registered in FB.GraphAnswers (else an error). Contacts no one; records each call.
// A test's login also answers the Graph API over HTTP on 127.0.0.1 (FACEBOOK_GRAPH_URL), from the same answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace Facebook.Unity
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	class Result : IGraphResult, ILoginResult
	{
		public Result(string sError, string sRaw, AccessToken oToken = null)
		{
			Error = sError;
			RawResult = sRaw;
			ResultDictionary = MiniJSON.Json.Deserialize(sRaw) as IDictionary<string, object>;
			AccessToken = oToken;
		}

		public string Error { get; private set; }
		public string RawResult { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public AccessToken AccessToken { get; private set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; internal set; }
		public string UserId { get; internal set; }
		public IEnumerable<string> Permissions { get; internal set; }
	}

	public static class FacebookSettings
	{
		public static string AppId { get; set; }
	}

	public static class FB
	{
		const string CANCELLED = "{\"cancelled\":true}";

		public static readonly List<string> Calls = new List<string>();
		public static readonly Dictionary<string, string> GraphAnswers = new Dictionary<string, string>();
		// what the request dialog answers while logged in, when a test puts an answer here (the player's choice of friends)
		public static string AppRequestAnswer;

		public static string AppId { get { return FacebookSettings.AppId; } }
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		internal static void TestLogIn(string sUserId, string sToken, params string[] aPermissions)
		{
			AccessToken.CurrentAccessToken = new AccessToken { UserId = sUserId, TokenString = sToken, Permissions = aPermissions };
			if (ms_oGraph == null)
			{
				TcpListener oProbe = new TcpListener(IPAddress.Loopback, 0);
				oProbe.Start();
				string sUrl = "http://127.0.0.1:" + ((IPEndPoint)oProbe.LocalEndpoint).Port + "/";
				oProbe.Stop();
				ms_oGraph = new HttpListener();
				ms_oGraph.Prefixes.Add(sUrl);
				ms_oGraph.Start();
				ms_oGraph.BeginGetContext(OnGraphRequest, ms_oGraph);
				Environment.SetEnvironmentVariable("FACEBOOK_GRAPH_URL", sUrl);
			}
		}

		static HttpListener ms_oGraph;

		// a Graph request over HTTP ("/v2.2/me/friends?...") answered as FB.API answers "/me/friends"
		static void OnGraphRequest(IAsyncResult oAsync)
		{
			HttpListenerContext oContext;
			try
			{
				oContext = ms_oGraph.EndGetContext(oAsync);
				ms_oGraph.BeginGetContext(OnGraphRequest, ms_oGraph);
			}
			catch (Exception)
			{
				return;
			}
			string sPath = oContext.Request.Url.AbsolutePath;
			Result oResult = GraphAnswer(sPath.StartsWith("/v2.") ? sPath.Substring(sPath.IndexOf('/', 1)) : sPath);
			byte[] aBody = System.Text.Encoding.UTF8.GetBytes(oResult.Error == null ? oResult.RawResult : "{\"error\":{\"message\":\"" + oResult.Error + "\"}}");
			oContext.Response.StatusCode = oResult.Error == null ? 200 : 400;
			oContext.Response.OutputStream.Write(aBody, 0, aBody.Length);
			oContext.Response.Close();
		}

		static void Record(string sCall, params object[] args)
		{
			Calls.Add(sCall + "(" + string.Join(", ", args) + ")");
		}

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
		{
			Record("Init");
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn("LogInWithReadPermissions", permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn("LogInWithPublishPermissions", permissions, callback);
		}

		static void LogIn(string sCall, IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Record(sCall, string.Join(",", permissions ?? new string[0]));
			AccessToken oToken = AccessToken.CurrentAccessToken;
			Result oResult = oToken == null ? new Result(null, CANCELLED) : new Result(null, MiniJSON.Json.Serialize(new Dictionary<string, object>
			{
				{ "user_id", oToken.UserId },
				{ "access_token", oToken.TokenString },
				{ "granted_permissions", oToken.Permissions.ToList() },
			}), oToken);
			if (callback == null)
				return;
			GameObject oDialog = new GameObject("UnityFacebookSDKPlugin");
			GameObject.DontDestroyOnLoad(oDialog);
			oDialog.AddComponent<LoginDialog>().m_Answer = () => callback(oResult);
		}

		// the login dialog is up for a moment (a few frames) before it answers
		class LoginDialog : MonoBehaviour
		{
			internal Action m_Answer;
			int m_nFrames = 30;

			void Update()
			{
				if (--m_nFrames == 0)
				{
					Destroy(gameObject);
					m_Answer();
				}
			}
		}

		public static void LogOut()
		{
			Record("LogOut");
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
		{
			Record("API", method, query);
			if (callback != null)
				callback(GraphAnswer(query));
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
		{
			API(query, method, callback);
		}

		static Result GraphAnswer(string sQuery)
		{
			if (!IsLoggedIn)
				return new Result("Not logged in", null);
			string sPath = "/" + sQuery.Split('?')[0].TrimStart('/');
			string sJson;
			if (GraphAnswers.TryGetValue(sQuery, out sJson) || GraphAnswers.TryGetValue(sPath, out sJson))
				return new Result(null, sJson);
			return new Result("No network connection", null);
		}

		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IResult> callback)
		{
			Record("AppRequest", message, title);
			if (callback != null)
				callback(new Result(null, IsLoggedIn && AppRequestAnswer != null ? AppRequestAnswer : CANCELLED));
		}

		public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource, FacebookDelegate<IResult> callback)
		{
			Record("FeedShare", linkName, linkDescription);
			if (callback != null)
				callback(new Result(null, CANCELLED));
		}

		public static void ActivateApp()
		{
			Record("ActivateApp");
		}

		public static void LogAppEvent(string logEvent)
		{
			Record("LogAppEvent", logEvent);
		}

		public static void LogPurchase(float logPurchase, string currency)
		{
			Record("LogPurchase", logPurchase, currency);
		}
	}
}
