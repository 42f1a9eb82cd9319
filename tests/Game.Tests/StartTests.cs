using UnityEngine;
using Xunit;

// The start as play/ joins it: the first scene's boot chain brings the game to the title state,
// and the title's play button moves on as the title stage says.
public class StartTests
{
	[Fact]
	public void BootReachesTitleAndPlayMovesOn()
	{
		if (FreshStart.Elsewhere(this)) return;
		Scenes.Start();

		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);

		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		ParseServer.Stop();
	}
}
