// Stand-in for the TwitterSNS plug-in: records each post and answers it as failed (no network, no Twitter account here).
using System;
using System.Collections.Generic;

public static class TwitterSNSAgent
{
	public static event Action OnMessagePosted;
	public static event Action OnImagePosted;
	public static event Action<string> OnUserFailedToLogIn;
	public static event Action<string> OnFailedToPostMessage;
	public static event Action<string> OnFailedToPostImage;

	internal static void FailedToPostMessage(string sError) { if (OnFailedToPostMessage != null) OnFailedToPostMessage(sError); }
	internal static void FailedToPostImage(string sError) { if (OnFailedToPostImage != null) OnFailedToPostImage(sError); }
}

public class TwitterSNS
{
	public static readonly List<string> Calls = new List<string>();
	static readonly TwitterSNS ms_Instance = new TwitterSNS();

	public static TwitterSNS Instance() { return ms_Instance; }

	public void PostMessage(string message)
	{
		Calls.Add("PostMessage(" + message + ")");
		TwitterSNSAgent.FailedToPostMessage("offline");
	}

	public void PostImage(byte[] image, string message)
	{
		Calls.Add("PostImage(" + message + ")");
		TwitterSNSAgent.FailedToPostImage("offline");
	}
}
