// Stands in for the game's Google Play Games plug-in (com.renrobexplugin.gpg.core.ClientManager) and the Play Games
// service on the device, a sign-in service: nobody is signed in, so a sign-in answers that the player cancelled,
// unless a test's own call signs an account in. It records and prints each call.
using System.Collections.Generic;
using UnityEngine;

public class PlayGamesClientManager : AndroidJavaObject
{
	static readonly PlayGamesClientManager ms_oPlugin = new PlayGamesClientManager();
	static bool ms_bAccount;
	static bool ms_bConnected;

	/// <summary>The calls the game made to the plug-in, in order, with their arguments.</summary>
	public static readonly List<string> Calls = new List<string>();

	/// <summary>Puts the plug-in on the device, with no account signed in.</summary>
	public static void Install()
	{
		Plugins["com.renrobexplugin.gpg.core.ClientManager"] = ms_oPlugin;
		ms_bAccount = ms_bConnected = false;
		Calls.Clear();
	}

	/// <summary>A test's own call: a Play Games account is on the device, so the game's next sign-in connects.</summary>
	internal static void TestSignIn()
	{
		ms_bAccount = true;
	}

	public override void Call(string method, params object[] args)
	{
		Call<object>(method, args);
	}

	public override T Call<T>(string method, params object[] args)
	{
		Calls.Add(method + "(" + string.Join(", ", args) + ")");
		Debug.Log("play games: " + Calls[Calls.Count - 1]);
		switch (method)
		{
			case "GetInstance": return (T)(object)this;
			case "isConnected": return (T)(object)ms_bConnected;
			case "disconnectService": ms_bConnected = false; break;
			case "signIn":
				ms_bConnected = ms_bAccount;
				// the plug-in answers through UnitySendMessage to the client's object
				GameObject oClient = GameObject.Find("ZGooglePlayGamesClient");
				if (oClient != null)
				{
					oClient.SendMessage(ms_bConnected ? "ServiceConnected" : "ServiceConnectionResolutionFailed", ms_bConnected ? "" : "true");
				}
				break;
		}
		return default(T);
	}
}
