using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The engine stand-in and the game keep static state (one scene, one Game): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSettings
{
	// each test run starts as a fresh install: its own folder for the saved data
	[ModuleInitializer]
	internal static void FreshInstall()
	{
		System.Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName()));
	}
}
