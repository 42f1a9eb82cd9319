using System;
using System.Collections.Generic;
using UnityEngine;

// The powerups as the game's Powerups asset and prefabs hold them: this build's own powerup list (the game's is in
// an asset that isn't here) (their coin products are in CoinScenes' one list), the HUD's powerup slots and buttons, the buy confirmation, the
// presentations (an animation whose events say "on target" and "done"), the hammer's and booster's piece mods, the
// pregame's powerup slot, give-away and unlock presentation, and the booster's unlock level (the second). No art.
public static class PowerupScenes
{
	public static readonly string[] InGame = { "Mixer", "SinglePieceHammer", "PieceSwap", "DoubleSpatula" };

	public static void Register()
	{
		EngineLoop.AddToScene("init", Powerups);
		EngineLoop.AddToScene("puzzle", () =>
		{
			GameObject oPuzzle = UnityEngine.Object.FindObjectOfType<Puzzle>().gameObject;
			Scenes.Set(oPuzzle, "Puzzle", "m_UI.m_PowerupConfirm", "PowerupConfirm");
		});
		EngineLoop.AddToResource("GameHUD", o =>
		{
			UIGameHUD oHud = o.GetComponent<UIGameHUD>();
			oHud.m_Powerups = new List<Transform>();
			for (int i = 0; i < InGame.Length; i++)
			{
				oHud.m_Powerups.Add(Scenes.Obj(oHud.transform, "PowerupSlot" + i).transform);
			}
			oHud.m_PowerupPrefab = PowerupSlot();
			oHud.m_MovesAddTarget = Scenes.Obj(oHud.transform, "MovesAddTarget");
		});
		EngineLoop.AddToResource<PuzzleLevelGameRes>("PuzzleLevelGameRes", oRes =>
		{
			oRes.m_SinglePieceHammerMod = Scenes.Obj("SinglePieceHammer", "PuzzlePieceMod m_Type=SinglePieceHammer").GetComponent<PuzzlePieceMod>();
			oRes.m_DoubleSpatulaMod = Scenes.Obj("DoubleSpatula", "PuzzlePieceMod m_Type=DoubleSpatula").GetComponent<PuzzlePieceMod>();
			foreach (PuzzlePieceMod.eTypes e in new[] { PuzzlePieceMod.eTypes.SinglePieceHammer, PuzzlePieceMod.eTypes.DoubleSpatula, PuzzlePieceMod.eTypes.ChainBoost4Line })
			{
				GlobalLogic.SpecialPieceLogic oLogic = new GlobalLogic.SpecialPieceLogic();
				Scenes.Set(oLogic, "m_ID", e.ToString());
				Scenes.Set(oLogic, "m_Types", new List<PuzzlePieceMod.eTypes> { e });
				Scenes.Set(oLogic, "m_PieceScore", 10);
				oRes.m_GlobalLogic.m_SpecialPieceLogic.Add(oLogic);
			}
		});
		for (int i = 1; i <= 3; i++)
		{
			EngineLoop.AddToResource<CommonLevelSetRes>("PuzzleSets/Chapter" + i + "/CommonLevelSetRes", oCommon =>
			{
				oCommon.m_Prefabs[(int)CommonLevelSetRes.ePrefabTypes.ChainBooster4] = Scenes.Obj("ChainBooster4", "PuzzlePieceMod m_Type=ChainBoost4Line");
			});
		}
		Pregame();
		// the booster's unlock level: the second level places it on the board when it's on
		EngineLoop.AddToResource<PuzzleLevel>("PuzzleSets/Chapter1/Puzzles/Puzzle_02", oLevel =>
		{
			PuzzleFTUESteps oStep = new PuzzleFTUESteps { m_Step = PuzzleFTUESteps.eSteps.placePowerup, m_Powerup = "#Powerup_Booster_Title", m_BoardCoords = "b1" };
			oLevel.m_FTUESteps.Add(oStep);
		});
		EngineLoop.RegisterResource("PowerupConfirm", Confirm);
		EngineLoop.RegisterResource("PowerupActivationScreen", ActivationScreen);
		foreach (string sName in InGame)
		{
			string s = sName;
			EngineLoop.RegisterResource("Powerups/" + s + "Button", () => Button(s, null));
			EngineLoop.RegisterResource("Powerups/" + s + "Activation", () => Presentation(s + "Activation", null));
		}
	}

	// the Game's powerup list (CoinScenes' product list sells them: three for 30 coins)
	static void Powerups()
	{
		GameObject oGame = GameObject.Find("Game");
		Powerups oDB = oGame.GetComponent<Game>().m_PowewrupsDB;
		foreach (string sName in InGame)
		{
			Powerup oPowerup = new Powerup();
			Scenes.Set(oPowerup, "m_DisplayName", sName == "DoubleSpatula" ? "#Powerup_Double_Spatula" : "#Powerup_" + sName + "_Title");
			Scenes.Set(oPowerup, "m_Description", "#Powerup_" + sName + "_Desc");
			Scenes.Set(oPowerup, "m_UnlockDesc", "#Powerup_" + sName + "_Unlock");
			Scenes.Set(oPowerup, "m_Icon", sName);
			Scenes.Set(oPowerup, "m_CoinProductID", "powerup_" + sName);
			Scenes.Set(oPowerup, "m_GiftType", "Powerup" + sName);
			Scenes.Set(oPowerup, "m_Purchaseable", true);
			Scenes.Set(oPowerup, "m_UnlockCount", 3);
			Scenes.Set(oPowerup, "m_ButtonPrefab", Resources.Load("Powerups/" + sName + "Button"));
			Scenes.Set(oPowerup, "m_PresActivation", Resources.Load("Powerups/" + sName + "Activation"));
			Scenes.Set(oPowerup, "m_PresActivationScreen", Resources.Load("PowerupActivationScreen"));
			oDB.m_Powerups.Add(oPowerup);
		}
		Powerup oBooster = new Powerup();
		Scenes.Set(oBooster, "m_DisplayName", "#Powerup_Booster_Title");
		Scenes.Set(oBooster, "m_Description", "#Powerup_Booster_Desc");
		Scenes.Set(oBooster, "m_UnlockDesc", "#Powerup_Booster_Unlock");
		Scenes.Set(oBooster, "m_CoinProductID", "powerup_Booster");
		Scenes.Set(oBooster, "m_GiftType", "PowerupRocket");
		Scenes.Set(oBooster, "m_PreGame", true);
		Scenes.Set(oBooster, "m_Purchaseable", true);
		Scenes.Set(oBooster, "m_UnlockCount", 3);
		Scenes.Set(oBooster, "m_ButtonPrefab", Resources.Load("Powerups/BoosterButton"));
		Scenes.Set(oBooster, "m_PresPregame", Resources.Load("Powerups/BoosterPregame"));
		oDB.m_Powerups.Add(oBooster);
		Powerup oGiveAway = new Powerup();
		Scenes.Set(oGiveAway, "m_DisplayName", "#Powerup_ExtraMoves_Title");
		Scenes.Set(oGiveAway, "m_CoinProductID", "powerup_ExtraMoves");
		Scenes.Set(oGiveAway, "m_GiftType", "PowerupExtraMoves");
		Scenes.Set(oGiveAway, "m_PreGame", true);
		Scenes.Set(oGiveAway, "m_IsGiveAway", true);
		Scenes.Set(oGiveAway, "m_Prefab", Resources.Load("Powerups/ExtraMovesIcon"));
		Scenes.Set(oGiveAway, "m_PresPregame", Resources.Load("Powerups/ExtraMovesPregame"));
		oDB.m_Powerups.Add(oGiveAway);
	}

	// the pregame's powerups: the booster's button and setup, the give-away's icon and setup; the pregame popup's
	// powerup slots, give-away marker and check box
	static void Pregame()
	{
		EngineLoop.RegisterResource("Powerups/BoosterButton", () => Button("Booster", "buypowerup"));
		EngineLoop.RegisterResource("Powerups/BoosterPregame", () => Presentation("BoosterPregame", "PowerupSetupSingleBooster"));
		EngineLoop.RegisterResource("Powerups/ExtraMovesIcon", () =>
		{
			GameObject oIcon = Scenes.Obj("ExtraMovesIcon", "GiveAwayIcon m_eGiftType=PowerupExtraMoves", "GiveAwayExtraMoves");
			oIcon.GetComponent<GiveAwayExtraMoves>().m_NumberOfMovesLabel = Scenes.Label(oIcon.transform, "Moves");
			return oIcon;
		});
		EngineLoop.RegisterResource("Powerups/ExtraMovesPregame", () =>
		{
			GameObject oPres = Presentation("ExtraMovesPregame", "PowerupSetupExtraMoves");
			PowerupSetupExtraMoves oSetup = oPres.GetComponent<PowerupSetupExtraMoves>();
			oSetup.m_MainDisplayGroup = Scenes.Obj(oPres.transform, "Display");
			oSetup.m_ExtraMovesLabel = Scenes.Label(oSetup.m_MainDisplayGroup.transform, "ExtraMoves");
			oSetup.m_ImpactPrefab = Scenes.Obj("Impact");
			oSetup.m_PopPrefab = Scenes.Obj("Pop", "UIExtraMovesPop");
			oSetup.m_PopPrefab.GetComponent<UIExtraMovesPop>().m_Label = Scenes.Label(oSetup.m_PopPrefab.transform, "Label");
			return oPres;
		});
		EngineLoop.AddToResource("UIPrePostGame", o =>
		{
			UIPrePostGame oUI = o.GetComponent<UIPrePostGame>();
			Transform t = oUI.m_PreGame.transform;
			oUI.m_Powerups = new[] { Scenes.Obj(t, "PowerupSlot0").transform };
			oUI.m_PowerupButton = Scenes.Obj("PregamePowerup", "UIPowerup");
			UIPowerup oPowerup = oUI.m_PowerupButton.GetComponent<UIPowerup>();
			oPowerup.m_PowerupName = Scenes.Label(oUI.m_PowerupButton.transform, "Name");
			oPowerup.m_UnlockPresentation = Scenes.Obj(oUI.m_PowerupButton.transform, "Unlock", "UIPowerupUnlock");
			oPowerup.m_UnlockPresentation.GetComponent<UIPowerupUnlock>().m_UnlockParticle = Scenes.Obj(oPowerup.m_UnlockPresentation.transform, "UnlockParticle");
			oPowerup.m_UnlockPresentation.GetComponent<UIPowerupUnlock>().m_UnlockParticle.SetActive(false);
			oPowerup.m_UnlockPresentation.SetActive(false);
			oUI.m_ConfirmPowerupPrefab = (GameObject)Resources.Load("PowerupConfirm");
			oUI.m_GiveAwayPowerupMarker = Scenes.Obj(t, "GiveAway").transform;
			oUI.m_GiveAwayPowerupCheckBox = Scenes.Obj(t, "GiveAwayCheckBox", "UIButtonZ m_ClickCommand=toggleGiveAway");
			oUI.m_GiveAwayPowerupCheckMark = Scenes.Obj(oUI.m_GiveAwayPowerupCheckBox.transform, "CheckMark");
		});
	}

	// a powerup's button: its count, lock, plus and check mark; its click command
	static GameObject Button(string sName, string sCommand)
	{
		GameObject oButton = Scenes.Obj(sName, sCommand != null ? "UIButtonZ m_ClickCommand=" + sCommand : "UIPowerupButton", "UIPowerupButton");
		UIPowerupButton oUI = oButton.GetComponent<UIPowerupButton>();
		oUI.m_CountParent = Scenes.Obj(oButton.transform, "CountParent");
		oUI.m_CountLabel = Scenes.Label(oUI.m_CountParent.transform, "Count");
		oUI.m_ExtraInfoParent = Scenes.Obj(oButton.transform, "ExtraInfo");
		oUI.m_Locked = Scenes.Obj(oUI.m_ExtraInfoParent.transform, "Locked");
		oUI.m_Plus = Scenes.Obj(oUI.m_ExtraInfoParent.transform, "Plus");
		oUI.m_Checkmark = Scenes.Obj(oButton.transform, "Checkmark");
		return oButton;
	}

	// a HUD slot's powerup: its name, price and button (the powerup's own button beside it shows the count)
	static GameObject PowerupSlot()
	{
		GameObject oSlot = Scenes.Obj("HUDPowerup", "UIPowerup");
		Scenes.Obj(oSlot.transform, "Use", "UIButtonZ m_ClickCommand=InGamePowerup");
		UIPowerup oUI = oSlot.GetComponent<UIPowerup>();
		oUI.m_PowerupName = Scenes.Label(oSlot.transform, "Name");
		oUI.priceLabel = Scenes.Label(oSlot.transform, "Price");
		return oSlot;
	}

	// the buy confirmation: the powerup, its price, buy and cancel
	static GameObject Confirm()
	{
		GameObject oConfirm = Scenes.Obj("PowerupConfirm", "UIPowerup m_DontSpawnButtonInstance=true");
		UIPowerup oUI = oConfirm.GetComponent<UIPowerup>();
		oUI.m_PowerupName = Scenes.Label(oConfirm.transform, "Name");
		oUI.m_Desc = Scenes.Label(oConfirm.transform, "Desc");
		oUI.priceLabel = Scenes.Label(oConfirm.transform, "Price");
		Scenes.Obj(oConfirm.transform, "Buy", "UIButtonZ m_ClickCommand=confirmBuyPowerup");
		Scenes.Obj(oConfirm.transform, "Cancel", "UIButtonZ m_ClickCommand=cancelbuypowerup");
		return oConfirm;
	}

	// a presentation: its animation ("on target" halfway; done at the end when it has no setup to wait for), its setup
	static GameObject Presentation(string sName, string sSetup)
	{
		GameObject oPres = Scenes.Obj(sName, "Animation", sSetup ?? "Animation");
		AnimationClip oClip = new AnimationClip { name = "Use", length = 1f };
		oClip.AddEvent(new AnimationEvent { functionName = "SendEvent", stringParameter = "OnTarget", time = 0.5f });
		if (sSetup == null)
		{
			oClip.AddEvent(new AnimationEvent { functionName = "KillSelf", time = 1f });
		}
		oPres.GetComponent<Animation>().clip = oClip;
		AnimationConnector oConnector = oPres.AddComponent<AnimationConnector>();
		oConnector.m_Path = new List<Transform>();
		oConnector.m_Clip = sSetup != null ? "Use" : "";
		return oPres;
	}

	// the activation screen: what to pick, and the cancel button; the hammer's hint dialog
	static GameObject ActivationScreen()
	{
		GameObject oScreen = Scenes.Obj("PowerupActivationScreen", "UIPowerupActivationScreen", "UIHammerDialog");
		UIPowerupActivationScreen oUI = oScreen.GetComponent<UIPowerupActivationScreen>();
		oUI.m_Label = Scenes.Label(oScreen.transform, "Hint");
		oUI.m_CancelButton = Scenes.Obj(oScreen.transform, "Cancel", "UIButtonZ");
		oUI.m_CancelButton.GetComponent<UIButtonZ>().m_ClickCommand = "powerup cancel";
		oScreen.GetComponent<UIHammerDialog>().m_Dialog = Scenes.Obj(oScreen.transform, "HammerDialog");
		return oScreen;
	}
}
