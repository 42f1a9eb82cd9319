using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The powerups as play/ joins them: the HUD's powerup buttons in a puzzle, bought with coins, used on the board.
public class PowerupTests
{
	// the first level's puzzle, its tutorial skipped
	static void ToPuzzle()
	{
		PuzzleTests.ToPuzzle(1, () => TestSetup.get.m_SkipPresentations = true);
	}

	// gifted powerups (a mixer pair, two give-away extra moves of +3) are saved as "Powerups_V2" and
	// "GiveAwayPowerupQueue" (locally: the server's copy goes with a signed-in user), and the inventory that the next start loads has them;
	// a saved entry of a gift that is no give-away (the mixer) is left out, and the inventory saves again
	[Fact]
	public void TheInventorySurvivesARestart()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToTitle();
		zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.PowerupMixer, 2, false, "test");
		zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.PowerupExtraMoves, 2, false, "test", 3);
		Assert.Equal("2,True,False,2,2,0,0,0", zCurrentUser.instance.getDictionary("Powerups_V2", UserDataStore.Local)["#Powerup_Mixer_Title"]);
		Assert.Equal(2, zCurrentUser.instance.getListInt("GiveAwayPowerupQueue", UserDataStore.Local).Count);
		zCurrentUser.instance.setListInt("GiveAwayPowerupQueue", new List<int> { 3 << 16 | (int)zFriendFlixUser.GiftTypes.PowerupExtraMoves,
			3 << 16 | (int)zFriendFlixUser.GiftTypes.PowerupMixer, 3 << 16 | (int)zFriendFlixUser.GiftTypes.PowerupExtraMoves }, UserDataStore.Local);
		zCurrentUser.instance.save(UserDataStore.Local);
		ParseServer.Stop();

		FromTheStart.ToTitle();
		Assert.Equal(2, Available("Mixer"));
		Assert.Equal(new[] { 3, 3 }, Game.Get.powerupInventory.m_GiveAwayQueue.Select(e => e.m_GiftParameter));
		Assert.Equal(zFriendFlixUser.GiftTypes.PowerupExtraMoves, Game.Get.powerupInventory.PeekGiveAwayPowerup().m_Powerup.m_GiftType);
		Game.Get.powerupInventory.Save();
		ParseServer.Stop();
	}

	// a level node opens the map's pregame: the give-away (+3 moves) is on and toggles off and on; the booster is
	// bought with coins, a tap on it then toggles it off and on; play sets both up on the board and uses them up
	[Fact]
	public void PregamePowerupsAreBoughtAndSetUpOnPlay()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToMap();
		TestSetup.get.m_SkipPresentations = true;
		zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.PowerupExtraMoves, 1, false, "test", 3);
		LocalSaveData.setBool("HasSeenGiveAwayFTUE", true); // the give-aways' explanation (a tutorial dialog) was seen before
		Scenes.Click("mapnode");
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIPrePostGame>() != null, 600), "no pregame");
		EngineLoop.RunFrames(60);
		TogglesOffAndOn("toggleGiveAway", Game.Get.powerupInventory.getInv(zFriendFlixUser.GiftTypes.PowerupExtraMoves));

		zFriendFlixUser.EarnCoinsFromGrind("test", 0, zCurrentUser.instance, 100);
		Scenes.Click("buypowerup");
		EngineLoop.RunFrames(30);
		Scenes.Click("confirmBuyPowerup");
		EngineLoop.RunFrames(60);
		Assert.Equal(3, Available("Booster"));
		Assert.Equal(70, zFriendFlixUser.coins(zCurrentUser.instance));
		TogglesOffAndOn("buypowerup", Game.Get.powerupInventory.getInv("#Powerup_Booster_Title"));

		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Puzzle.get != null && Puzzle.get.movesEvent != null && Puzzle.get.movesEvent.movesLeft == 13, 1200), "no extra moves");
		EngineLoop.RunFrames(100);
		Assert.Equal(2, Available("Booster"));
		Assert.Equal(0, Game.Get.powerupInventory.NumQueuedGiveAwayPowerups());
		Assert.Contains(Object.FindObjectsOfType<PuzzlePieceMod>(), m => m.m_Type == PuzzlePieceMod.eTypes.ChainBoost4Line);
		ParseServer.Stop();
	}

	// the pregame's button turns the powerup off for the level, and on again
	static void TogglesOffAndOn(string sCommand, PowerupInventoryEvent.Inventory oInventory)
	{
		Assert.True(oInventory.enabled);
		Scenes.Click(sCommand);
		EngineLoop.RunFrames(60);
		Assert.False(oInventory.enabled);
		Scenes.Click(sCommand);
		EngineLoop.RunFrames(60);
		Assert.True(oInventory.enabled);
	}

	// the second level is the booster's unlock level: its pregame presents the booster (particle, the unlock text in
	// the tutorial dialog) and grants its three free ones, a tap on the tray under that dialog is ignored; play places
	// one on the board (two left); the retry's pregame presents it no more, and a tap there toggles it
	[Fact]
	public void TheUnlockLevelPresentsThePowerupOnceAndGrantsItsFreeOnes()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToTitle();
		Game.Get.progressTracking.SetLevelResult(0, 500, 2, true);
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(100);
		Scenes.Click("cancelsystemdialog");
		TestSetup.get.m_SkipPresentations = true;
		Assert.Equal(0, Available("Booster"));
		Scenes.Click("2:mapnode");
		Assert.True(EngineLoop.RunUntil(() => Available("Booster") == 3, 300), "no free boosters");
		Assert.True(Object.FindObjectOfType<UIPowerupUnlock>().m_UnlockParticle.activeSelf);
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UITutorialDialog>() != null, 120), "no unlock text");
		Assert.Equal(Localization.Get("#Powerup_Booster_Unlock"), Object.FindObjectOfType<UITutorialDialog>().m_InstructionLabel.text);
		string sSaved = Saved("Booster");
		Scenes.Click("buypowerup"); // the tray under the tutorial dialog takes no tap: no toggle saved
		EngineLoop.RunFrames(30);
		Assert.Equal(sSaved, Saved("Booster"));
		Scenes.Click("play"); // the presentation holds the play button
		EngineLoop.RunFrames(30);
		Assert.Equal("map", Scenes.GameState());
		FromTheStart.Play();
		Assert.False(UIGlobal.instance.isInFTUE());
		Assert.True(EngineLoop.RunUntil(() => Available("Booster") == 2, 600), "booster not used");
		EngineLoop.RunFrames(100);
		Assert.Contains(Object.FindObjectsOfType<PuzzlePieceMod>(), m => m.m_Type == PuzzlePieceMod.eTypes.ChainBoost4Line);

		Retry();
		EngineLoop.RunFrames(120);
		Assert.Null(Object.FindObjectOfType<UITutorialDialog>());
		sSaved = Saved("Booster");
		Scenes.Click("buypowerup"); // the retry pregame's tray answers: the booster in hand toggles, saved
		EngineLoop.RunFrames(30);
		Assert.NotEqual(sSaved, Saved("Booster"));
		ParseServer.Stop();
	}

	// the pause menu's retry, to the pregame
	static void Retry()
	{
		Scenes.Click("pause");
		EngineLoop.RunFrames(30);
		Scenes.Click("pause retry");
		EngineLoop.RunFrames(30);
		Scenes.Click("quit confirm");
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<UIPrePostGame>() != null, 600), "no pregame");
		EngineLoop.RunFrames(30);
	}

	static string Saved(string sName)
	{
		object oSaved = null;
		zCurrentUser.instance.getDictionary("Powerups_V2", UserDataStore.Local)?.TryGetValue("#Powerup_" + sName + "_Title", out oSaved);
		return (string)oSaved;
	}

	static int Available(string sName)
	{
		return Game.Get.powerupInventory.getInv("#Powerup_" + sName + "_Title").available;
	}

	static void Tap(PuzzlePiece pp)
	{
		Input.SimulateTouch(Camera.main.WorldToScreenPoint(pp.transform.position));
		EngineLoop.RunFrames(2);
		Input.SimulateRelease();
	}

	// with coins the mixer is bought (three), used on the board (the pieces
	// move, one is used up); the hammer bought and cancelled keeps its three, and used it smashes the piece;
	// the spatula clears the tapped piece's row and column
	[Fact]
	public void InGamePowerupsAreBoughtUsedAndCancelled()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToPuzzle();
		Puzzle oPuzzle = Puzzle.get;
		zFriendFlixUser.EarnCoinsFromGrind("test", 0, zCurrentUser.instance, 100 - zFriendFlixUser.coins(zCurrentUser.instance));
		var before = oPuzzle.inViewPieces.ToDictionary(pp => pp, pp => pp.coordinates);
		Scenes.Click("PowerupSlot0:InGamePowerup");
		EngineLoop.RunFrames(30);
		Scenes.Click("confirmBuyPowerup");
		EngineLoop.RunFrames(60);
		Assert.Equal(70, zFriendFlixUser.coins(zCurrentUser.instance));
		Assert.Equal(3, Available("Mixer"));
		Tap(oPuzzle.inViewPieces.First());
		Assert.True(EngineLoop.RunUntil(() => Available("Mixer") == 2, 600), "mixer not used");
		EngineLoop.RunFrames(200);
		Assert.Contains(oPuzzle.inViewPieces, pp => before.ContainsKey(pp) && before[pp] != pp.coordinates);

		Scenes.Click("PowerupSlot1:InGamePowerup");
		EngineLoop.RunFrames(30);
		Scenes.Click("confirmBuyPowerup");
		EngineLoop.RunFrames(60);
		Scenes.Click("powerup cancel");
		EngineLoop.RunFrames(90);
		Assert.Equal(3, Available("SinglePieceHammer"));

		Scenes.Click("PowerupSlot1:InGamePowerup");
		EngineLoop.RunFrames(60);
		PuzzlePiece ppTarget = oPuzzle.inViewPieces.First();
		Tap(ppTarget);
		Assert.True(EngineLoop.RunUntil(() => Available("SinglePieceHammer") == 2, 600), "hammer not used");
		EngineLoop.RunFrames(200);
		Assert.True(ppTarget == null || ppTarget.IsDying, "the hammered piece is still on the board");
		Assert.Equal(15, oPuzzle.inViewPieces.Count);

		// the spatula, bought, clears the tapped piece's row and column
		Scenes.Click("PowerupSlot3:InGamePowerup");
		EngineLoop.RunFrames(30);
		Scenes.Click("confirmBuyPowerup");
		EngineLoop.RunFrames(60);
		Assert.Equal(10, zFriendFlixUser.coins(zCurrentUser.instance));
		PowerupInventoryEvent.Inventory oSpatula = Game.Get.powerupInventory.getInv("#Powerup_Double_Spatula");
		ppTarget = oPuzzle.inViewPieces.First();
		var aLine = oPuzzle.inViewPieces.Where(pp => pp.coordinates.row == ppTarget.coordinates.row || pp.coordinates.col == ppTarget.coordinates.col).ToList();
		Tap(ppTarget);
		Assert.True(EngineLoop.RunUntil(() => oSpatula.available == 2, 600), "spatula not used");
		EngineLoop.RunFrames(200);
		Assert.All(aLine, pp => Assert.True(pp == null || pp.IsDying, "a piece of the spatula's row or column is still on the board"));
		ParseServer.Stop();
	}
}
