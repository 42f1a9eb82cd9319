// Stand-in for the Helpshift support SDK: records each call, shows nothing, contacts no one. Opening the
// FAQ or a conversation asks the game's receiver (the "zHelpshift" object) for the user's meta data, as the SDK does.
using System.Collections.Generic;
using System.Linq;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		public static readonly List<string> Calls = new List<string>();
		static readonly HelpshiftSdk ms_Instance = new HelpshiftSdk();

		public static HelpshiftSdk getInstance() { return ms_Instance; }

		void Record(string sCall, params object[] args)
		{
			Calls.Add(sCall + "(" + string.Join(", ", args) + ")");
		}

		public void registerSessionDelegates() { Record("registerSessionDelegates"); }
		public void install() { Record("install"); }
		public int getNotificationCount(bool isAsync) { Record("getNotificationCount", isAsync); return 0; }
		public void showFAQs() { Record("showFAQs"); AskMetaData(); }
		public void showConversation() { Record("showConversation"); AskMetaData(); }
		public void leaveBreadCrumb(string breadCrumb) { Record("leaveBreadCrumb", breadCrumb); }
		public void showAlertToRateAppWithURL(string url) { Record("showAlertToRateAppWithURL", url); }
		public void setUserIdentifier(string userIdentifier) { Record("setUserIdentifier", userIdentifier); }
		public void updateMetaData(Dictionary<string, object> metaData)
		{
			Record("updateMetaData", string.Join(", ", metaData.Select(p => p.Key + "=" + (p.Value is string[] a ? string.Join("|", a) : p.Value))));
		}

		static void AskMetaData()
		{
			UnityEngine.GameObject oReceiver = UnityEngine.GameObject.Find("zHelpshift");
			if (oReceiver != null)
			{
				oReceiver.SendMessage("updateMetaData", string.Empty);
			}
		}
	}
}
