using System.Collections;
using UnityEngine;
using Xunit;

public class GameConfigTests
{
	[Fact]
	public void AQualificationHoldsOnlyForThePlayersItsExpressionDescribes()
	{
		if (FreshStart.Elsewhere(this)) return;
		Scenes.Start();
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000));
		GameConfig.BuildQualificationData("{\"spend\": 25, \"country\": \"us\"}");

		Hashtable oSpender = new Hashtable { { "Name", "Spender" }, { "QExpression", "spend >= 20 && (country == 'us' || country == 'ca')" } };
		Hashtable oBigSpender = new Hashtable { { "Name", "BigSpender" }, { "QExpression", "spend > 100 && country == 'us'" } };
		// InstallOnly holds for the launch that installed the game (this one), as GameConfig gives it
		Hashtable oNewInstall = new Hashtable { { "Name", "NewInstall" }, { "QExpression", "spend > 100 || InstallOnly" } };

		Assert.True(new GameConfig.Qualification(oSpender).isQualified);
		Assert.False(new GameConfig.Qualification(oBigSpender).isQualified);
		Assert.True(new GameConfig.Qualification(oNewInstall).isQualified);
		Assert.Contains("NewInstall", GameConfig.Get.installQualifications);
		ParseServer.Stop();
	}
}
