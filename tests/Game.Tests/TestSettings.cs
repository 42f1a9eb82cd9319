using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Sdk;

// The engine stand-in and the game keep static state (one scene, one Game): tests run one at a time,
// and each one starts as a fresh install would: no scene, no saved data, nobody logged in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: FreshInstall]

public class FreshInstallAttribute : BeforeAfterTestAttribute
{
	public override void Before(MethodInfo methodUnderTest)
	{
		EngineLoop.Reset();
		System.Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName()));
		Facebook.Unity.FB.LogOut();
		// no listeners left over from an earlier test's objects
		((System.Collections.IDictionary)typeof(ZEventSystem).GetField("ms_oListeners", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
	}
}
