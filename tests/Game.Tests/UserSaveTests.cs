using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The current user's coins and level progress go through the game's own save: WelmeRa.PlayerPrefs
// writes its double-buffered file in the newest SaveGame format and reads it back.
public class UserSaveTests
{
    static zCurrentUser Boot()
    {
        EngineLoop.Reset();

        GameObject oBoot = new GameObject("Startup");
        oBoot.SetActive(false);
        oBoot.AddComponent<TestSetup>();
        Startup oStartup = oBoot.AddComponent<Startup>();
        oStartup.m_SaveGameEncryptionKey = new byte[32];
        oStartup.m_SaveGameEncryptionIV = new byte[16];
        oBoot.AddComponent<zFriendFlixUser>();
        oBoot.SetActive(true);

        WelmeRa.PlayerPrefs.Load();
        return zCurrentUser.instance;
    }

    // writes the save file now, forgets everything in memory, and loads the file again
    static void SaveAndReload()
    {
        EngineLoop.RunFrames(2);
        WelmeRa.PlayerPrefs.immediateFlush();
        WelmeRa.PlayerPrefs.GetProperties().Clear();
        typeof(WelmeRa.PlayerPrefs).GetMethod("LoadAndDeserialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
    }

    [Fact]
    public void CoinsEarnedAndSpentSurviveASaveAndALoad()
    {
        if (FreshStart.Elsewhere(this)) return;
        zCurrentUser oUser = Boot();
        int nCoins = zFriendFlixUser.coins(oUser);

        zFriendFlixUser.EarnCoinsFromGrind("ShareReward", 1, oUser, 50);
        zFriendFlixUser.SpendCoins("extramoves", 1, oUser, 20);
        Assert.Equal(nCoins + 30, zFriendFlixUser.coins(oUser));

        SaveAndReload();

        Assert.Equal(nCoins + 30, zFriendFlixUser.coins(oUser));
        string sFile1 = Path.Combine(Application.persistentDataPath, "PlayerPrefs1.dat");
        string sFile2 = Path.Combine(Application.persistentDataPath, "PlayerPrefs2.dat");
        string sFile = File.GetLastWriteTimeUtc(sFile2) > File.GetLastWriteTimeUtc(sFile1) ? sFile2 : sFile1;
        Assert.Equal(new byte[] { 0, 0, 0, 58 }, File.ReadAllBytes(sFile)[0..4]);
    }

    [Fact]
    public void ALevelsScoreAndStarsSurviveASaveAndALoad()
    {
        if (FreshStart.Elsewhere(this)) return;
        Boot();
        ProgressTracking oProgress = new ProgressTracking();
        int nLevel = oProgress.maxLevel.index;

        Assert.True(oProgress.SetLevelResult(nLevel, 12345, 2, true));
        SaveAndReload();

        ProgressTracking oReloaded = new ProgressTracking();
        Assert.Equal(12345, oReloaded.GetLevel(nLevel).highScore);
        Assert.Equal(2, oReloaded.GetLevel(nLevel).stars);
        Assert.True(oReloaded.GetLevel(nLevel).mainPassed);
        Assert.Equal(nLevel + 1, oReloaded.maxLevel.index);
    }
}
