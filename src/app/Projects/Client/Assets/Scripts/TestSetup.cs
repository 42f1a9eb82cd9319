using System.Collections.Generic;
using UnityEngine;

// The test settings of the boot scene: each field overrides one piece of the game for a test run.
public class TestSetup : MonoBehaviour
{
	public static TestSetup get { get; private set; }

	// Start
	public Game.eStates m_StartupStageIndex = Game.eStates.none;
	public string m_AssetBundleFetcher;

	// Server and user
	public bool m_ParseDisabled;
	public bool m_VerboseUserDebug;
	public bool m_OverrideParseLogin;
	public string m_FacebookID;
	public string m_Email;

	// Config
	public TextAsset m_GameConfigAndQualifications;
	public List<string> m_Qualifications;
	public List<string> m_DeviceGroups;
	public string m_X10_Buckets;
	public string m_ScreenWipe;
	public string m_MainMenu;
	public string m_TreasurePopup;
	public string m_TreasurePopupNoCoins;
	public string m_PlayerChefTitleStage;
	public string m_GiftBox;
	public bool m_TestChapters;
	public List<zCrazyKitchenCredits.Credit> m_Credits;

	// Puzzle
	public bool m_Simulate;
	public float m_SimulateTimeScale = 1f;
	public float m_SimTimeOutMinutes;
	public bool m_DemoMode;
	public bool m_SkipPresentations;
	public bool m_AutoWinLevel;
	public bool m_AutoFailLevel;
	public bool m_UnlimitedMoves;
	public bool m_FreeChaining;
	public int m_AssistanceFailCountBoost;

	// Powerups
	public bool m_AllPowerups;
	public bool m_UseTestPowerupsOnly;

	// Cutscenes and shares
	public bool m_ForceCutsceneVersion;
	public int m_CutsceneVersion;
	public string m_PostGameAnimPrefab;
	public int m_ForceIntermittentShareIndex = -1;
	public bool m_AlwaysShowIntermittentShare;

	void Awake()
	{
		get = this;
	}
}
