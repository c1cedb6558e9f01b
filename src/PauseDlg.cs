/*
 * Pause menu: opening it pauses the game, resume hides it and carries on, and restart and garage
 * are broadcast through MsgFacade.
 */
using System;

public class PauseDlg : BaseUI
{
	public override void show (Action showCompleteEvent = null)
	{
		base.show (showCompleteEvent);
		GameUI.instance.pauseGame (0f);
	}

	public void onResume ()
	{
		hide ();
		GameUI.instance.resumeGame ();
	}

	public void onRestart ()
	{
		MsgFacade.sendMsg (MsgFacade.MsgType.RestartGame, null, null);
	}

	public void onGarage ()
	{
		MsgFacade.sendMsg (MsgFacade.MsgType.BackToGarage, null, null);
	}
}
