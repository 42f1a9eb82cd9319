using UnityEngine;
using Xunit;

// Issue 17's jobs as the start joins them: boot to the map, then the map's settings pane and the sound.
public class SettingsJobsTests
{
	static void ToMap()
	{
		Scenes.Start();
		Speaker.Heard.Clear();
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "title", 3000), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(60);
		Scenes.Click("play");
		Assert.True(EngineLoop.RunUntil(() => Scenes.GameState() == "map", 600), "state: " + Scenes.GameState());
		EngineLoop.RunFrames(30);
	}

	// as the start does: the click, then 30 frames
	static void Click(string sCommand)
	{
		Scenes.Click(sCommand);
		EngineLoop.RunFrames(30);
	}

	[Fact]
	public void SettingsMusicToggleIsSavedAndShown()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToMap();
		bool bMusic = LocalSaveData.getBool("EnableMusic", true);
		Click("settings_expand");
		Click("MusicControl");
		Assert.Equal(!bMusic, LocalSaveData.getBool("EnableMusic", true));
		Assert.Equal(bMusic ? "#SettingsChange_Music_Off" : "#SettingsChange_Music_On", Object.FindObjectOfType<UISettingsChangeDisplay>().m_TextLabel.text);
		Click("MusicControl");
		Click("settings_collapse");
		Assert.False(GameObject.Find("SettingsPane").transform.Find("Music").gameObject.activeInHierarchy);
		ParseServer.Stop();
	}

	[Fact]
	public void SoundPlaysUnlessMuted()
	{
		if (FreshStart.Elsewhere(this)) return;
		ToMap();
		Assert.Equal(LocalSaveData.getBool("EnableMusic", true), Speaker.Heard.Contains("MapMusic"));
		Click("settings_expand");
		if (!LocalSaveData.getBool("EnableSfx", true))
		{
			Click("SFXControl");
		}
		Speaker.Heard.Clear();
		Click("settings_collapse");
		Assert.Contains("GeneralWhoosh", Speaker.Heard);

		Click("settings_expand");
		Click("SFXControl");
		Speaker.Heard.Clear();
		Click("settings_collapse");
		Assert.False(LocalSaveData.getBool("EnableSfx", true));
		Assert.DoesNotContain("GeneralWhoosh", Speaker.Heard);
		Click("settings_expand");
		Click("SFXControl");
		ParseServer.Stop();
	}
}
