using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// The map's jobs through the start: boot → title → map, then the map's own buttons.
public class MapJobsTests
{
	readonly ITestOutputHelper m_Out;
	public MapJobsTests(ITestOutputHelper o) { m_Out = o; }

	static void ToMap()
	{
		Scenes.Start();
		EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000);
		EngineLoop.RunFrames(60);
		Scenes.Click("play");
		if (Scenes.GameState() != "title") { UnityEngine.Object.FindObjectOfType<Game>(); }
		EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600);
	}

	[Fact]
	public void Dev()
	{
		Scenes.Start();
		EngineLoop.RunFrames(600);
		m_Out.WriteLine("state " + Scenes.GameState());
		ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.map, Game.eStates.map));
		EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600);
		EngineLoop.RunFrames(60);
		m_Out.WriteLine("state " + Scenes.GameState());
		foreach (MapNode n in UnityEngine.Object.FindObjectsOfType<MapNode>())
			m_Out.WriteLine(n.name + " lvl " + n.levelIndex + " lock " + n.m_Lock.activeSelf + " btn " + n.m_ButtonZ.gameObject.activeInHierarchy + " stars " + n.m_Stars.Count(s => s.activeSelf));
		Scenes.Click("mapnode");
		EngineLoop.RunFrames(120);
		m_Out.WriteLine("state " + Scenes.GameState() + " sel " + Game.Get.selectedLevelIndex);
		ParseServer.Stop();
	}
}
