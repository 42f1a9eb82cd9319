using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;
using Xunit.Sdk;

// The engine stand-in and the game keep static state (one scene, one Game): tests run one at a time,
// and each one starts as a fresh install would: no saved data, and (through FreshStart) every static
// of the game and the stand-ins as a new process has it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: FreshInstall]

public class FreshInstallAttribute : BeforeAfterTestAttribute
{
	public override void Before(MethodInfo methodUnderTest)
	{
		System.Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName()));
	}
}

public class FreshStart : AssemblyLoadContext
{
	readonly string m_sFolder = Path.GetDirectoryName(typeof(FreshStart).Assembly.Location);

	FreshStart() : base("fresh start") { }

	// the game's, the stand-ins' and the tests' own assemblies load anew here; the framework is shared
	protected override Assembly Load(AssemblyName oName)
	{
		string sPath = Path.Combine(m_sFolder, oName.Name + ".dll");
		return File.Exists(sPath) ? LoadFromAssemblyPath(sPath) : null;
	}

	// Runs the calling test again in a load context of its own, as the program would start in a new
	// process; answers true when it has run there, false when this already is that run.
	public static bool Elsewhere(object oTest, [CallerMemberName] string sTest = null)
	{
		if (GetLoadContext(typeof(FreshStart).Assembly) != Default)
		{
			return false;
		}
		Assembly oTests = new FreshStart().LoadFromAssemblyPath(typeof(FreshStart).Assembly.Location);
		System.Type tTest = oTests.GetType(oTest.GetType().FullName);
		try
		{
			tTest.GetMethod(sTest).Invoke(System.Activator.CreateInstance(tTest), null);
		}
		catch (TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		return true;
	}
}

// the start as play/ joins it: the boot chain to the title, and on through the title's play button to the map
public static class FromTheStart
{
	public static void ToTitle()
	{
		Scenes.Start();
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
	}

	public static void ToMap(int nFrames = 60)
	{
		ToTitle();
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(nFrames);
	}

	// a level node's pregame popup, once up: its powerup unlock's tutorial dismissed (the device's back button), its play
	public static void Play()
	{
		EngineLoop.RunFrames(20);
		if (UIGlobal.instance.isInFTUE() && EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<UITutorialDialog>() != null, 90))
		{
			ZEventSystem.Raise(new DismissFTUE());
			EngineLoop.RunFrames(10);
		}
		Scenes.Click("play");
	}
}
