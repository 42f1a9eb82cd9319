using System.Collections;
using Xunit;

public class GameConfigTests
{
	// InstallOnly holds for the launch that installed the game (this one), as GameConfig gives it
	[Fact]
	public void InstallOnlyHoldsForTheLaunchThatInstalled()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToTitle();
		Hashtable oNewInstall = new Hashtable { { "Name", "NewInstall" }, { "QExpression", "InstallOnly" } };
		Assert.True(new GameConfig.Qualification(oNewInstall).isQualified);
		Assert.Contains("NewInstall", GameConfig.Get.installQualifications);
		ParseServer.Stop();
	}
}
