using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The current user's data goes to the Parse server stand-in through the game's own CParseWrapper
// (login, sign-up, save) over real HTTP; a fresh login of the same account reads it back, and a
// save to a stopped server ends in the callers' failure path.
public class ParseTests
{
	const string USERNAME = "100001"; // the Facebook id that zCurrentUser hands CParseWrapper as the Parse login

	List<CParseOperationEvent> m_oEvents = new List<CParseOperationEvent>();

	// the start as play/ does it, then the Parse login that zCurrentUser queues once Facebook gave the user's id
	void BootAndLogin()
	{
		FromTheStart.ToTitle();
		ZEventSystem.AddListener<CParseOperationEvent>(e => m_oEvents.Add(e));

		CParseWrapper.Username = USERNAME;
		CParseWrapper.QueueOperationIfNecessary(CParseWrapper.EOperation.Login);
		CParseOperationEvent oLogin = WaitFor(CParseWrapper.EOperation.Login);
		Assert.True(oLogin.Result);
		Assert.True(zCurrentUser.instance.isLoggedIn());
	}

	// a level result, which the game saves locally and to the server
	void PlayLevel(int nLevel, int nScore)
	{
		zCurrentUser.SetIgnoresTimeBetweenSaves();
		new ProgressTracking().SetLevelResult(nLevel, nScore, 3, true);
	}

	[Fact]
	public void SavedUserDataComesBackThroughAFreshLogin()
	{
		if (FreshStart.Elsewhere(this)) return;
		BootAndLogin();

		// two saves: the second one syncs the server's copy down first
		PlayLevel(0, 23456);
		Assert.True(WaitFor(CParseWrapper.EOperation.SaveData).Result);
		m_oEvents.Clear();
		PlayLevel(1, 34567);
		Assert.True(WaitFor(CParseWrapper.EOperation.SaveData).Result);

		// a fresh user: the same account logged in again, its UserData read from the server
		ZParseOperation oLogin = ZParseUser.LoginAsync(USERNAME, USERNAME);
		Assert.True(EngineLoop.RunUntil(() => oLogin.IsDone));
		Assert.Null(oLogin.Error);
		object oPointer;
		Assert.True(ZParseUser.CurrentUser.TryGetObject("UserData", out oPointer));

		ZParseQuery oQuery = new ZParseQuery("UserData");
		oQuery.WhereEqualTo("objectId", (string)((Hashtable)oPointer)["objectId"]);
		ZParseOperation oFetch = oQuery.RunAsync();
		Assert.True(EngineLoop.RunUntil(() => oFetch.IsDone));
		zUser oFresh = new zUser(ZParseUser.CurrentUser, new ParseUserData((Hashtable)oFetch.Results[0]), "fresh");

		Assert.Equal(zCurrentUser.instance.getListInt("HighScorePerLevel", UserDataStore.Local), oFresh.getListInt("HighScorePerLevel", UserDataStore.Server));
		Assert.Equal(zCurrentUser.instance.getListInt("StarCountPerLevel", UserDataStore.Local), oFresh.getListInt("StarCountPerLevel", UserDataStore.Server));
		Assert.Equal(34567, oFresh.getListInt("HighScorePerLevel", UserDataStore.Server)[1]);
	}

	[Fact]
	public void ASaveToAStoppedServerFails()
	{
		if (FreshStart.Elsewhere(this)) return;
		BootAndLogin();
		ParseServer.Stop();

		PlayLevel(0, 34567);
		Assert.False(WaitFor(CParseWrapper.EOperation.SaveData).Result);
	}

	// a login that can't reach the server fails and leaves no Parse user behind, as if it were signed in
	[Fact]
	public void ALoginToAStoppedServerLeavesNoUser()
	{
		if (FreshStart.Elsewhere(this)) return;
		FromTheStart.ToTitle();
		ZEventSystem.AddListener<CParseOperationEvent>(e => m_oEvents.Add(e));
		ParseServer.Stop();

		CParseWrapper.Username = USERNAME;
		CParseWrapper.QueueOperationIfNecessary(CParseWrapper.EOperation.Login);
		Assert.False(WaitFor(CParseWrapper.EOperation.Login).Result);
		Assert.Null(ZParseUser.CurrentUser);
	}

	CParseOperationEvent WaitFor(CParseWrapper.EOperation eOperation)
	{
		Func<CParseOperationEvent> pfnFind = () => m_oEvents.Find(e => e.Operation == eOperation);
		Assert.True(EngineLoop.RunUntil(() => pfnFind() != null), "no " + eOperation + " result");
		return pfnFind();
	}
}
