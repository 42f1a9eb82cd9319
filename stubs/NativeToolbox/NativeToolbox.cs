// Stand-in for the NativeToolbox plug-in (native share and SMS): records each call; an SMS answers as failed (no device here).
using System;
using System.Collections.Generic;

namespace NativeToolboxLib
{
	public static class NativeToolboxAgent
	{
		public static event Action OnSmsSent;
		public static event Action<string> OnFailedToSendSms;

		internal static void FailedToSendSms(string sError) { if (OnFailedToSendSms != null) OnFailedToSendSms(sError); }
	}
}

namespace NativeToolbox
{
	public static class MediaKit
	{
		public static readonly List<string> Calls = new List<string>();

		public static void ShareScreenShot() { Calls.Add("ShareScreenShot()"); }
	}

	public static class MessagingKit
	{
		public static readonly List<string> Calls = new List<string>();

		public static void ShowSMSComposer(string to, string body)
		{
			Calls.Add("ShowSMSComposer(" + to + ", " + body + ")");
			NativeToolboxLib.NativeToolboxAgent.FailedToSendSms("unavailable");
		}
	}
}
