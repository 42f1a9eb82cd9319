using UnityEngine;
using Xunit;

// A tap that the UI camera delivers to a first-commit UIButtonZ reaches the game as its UIMessageEvent.
public class NguiStandInTests
{
	[Fact]
	public void ClickOnButtonZRaisesUIMessageEvent()
	{
		if (FreshStart.Elsewhere(this)) return;
		EngineLoop.Reset();
		GameObject oCamera = new GameObject("UICamera", typeof(Camera), typeof(UICamera));
		GameObject oButton = new GameObject("PlayButton", typeof(UIButton), typeof(UIButtonZ));
		oButton.transform.parent = oCamera.transform;
		oButton.GetComponent<UIButtonZ>().m_ClickCommand = "play";
		UIMessageEvent oArrived = null;
		ZEventSystem.EventDelegate<UIMessageEvent> pListener = e => oArrived = e;
		ZEventSystem.AddListener(pListener);
		try
		{
			EngineLoop.RunFrames(60);	// past the button's re-click time since the start
			Assert.True(UICamera.Click(oButton));
			Assert.Equal("play", oArrived?.buttonZ.m_ClickCommand);
		}
		finally
		{
			ZEventSystem.RemoveListener(pListener);
		}
	}
}
