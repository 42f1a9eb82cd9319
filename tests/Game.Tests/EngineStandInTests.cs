using UnityEngine;
using Xunit;

public class EngineStandInTests
{
	[Fact]
	public void SpawnedFxTurnsItselfOffAfterItsDelayThroughItsCoroutine()
	{
		if (FreshStart.Elsewhere(this)) return;
		EngineLoop.Reset();
		EngineLoop.RegisterResource("FX/Spark", () =>
		{
			GameObject oPrefab = new GameObject("Spark");
			oPrefab.AddComponent<FxDisableAfterDelay>().delay = 0.5f;
			return oPrefab;
		});
		GameObject oPrefab = (GameObject)Resources.Load("FX/Spark");
		GameObject oFx = (GameObject)Object.Instantiate(oPrefab);

		EngineLoop.RunFrames(14);
		Assert.True(oFx.activeSelf);
		Assert.True(EngineLoop.RunUntil(() => !oFx.activeSelf, 3));
		Assert.Equal(0.5f, Time.time, 1);
		Assert.True(oPrefab.activeSelf);
	}
}
