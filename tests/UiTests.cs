/*
 * Tests the race HUD and the tutorial through clicks and pointer presses on GameUI. The HUD test
 * covers pause, camera, tilt or touch controls, restart and leaving for the garage. The tutorial
 * test covers its forced pauses at each step and that it does not repeat after a restart. The
 * message test sends MsgFacade messages directly and checks the dialogs, the diamond label, the
 * logged billing events and the scene change.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiTests
{
	static void Click (string path)
	{
		Engine.Click (Sim.Ui (path));
	}

	/// <summary>
	/// Uses only the horizontal distance, so camera height does not count.
	/// </summary>
	static float CameraDistance ()
	{
		Vector3 d = Camera.main.transform.position - Sim.Player.trans.position;
		return new Vector2 (d.x, d.z).magnitude;
	}

	[Fact]
	public void HudButtonsPauseResumeSwitchCameraAndControlsRestartAndLeave ()
	{
		Sim.StartRace ();
		Assert.True (Sim.RunUntil (() => Sim.Showing ("BaseUI"), 2));
		Click ("BaseUI/BtnPause");
		float time = Sim.Player.totalRunTime;
		Engine.Run (1);
		Assert.True (Sim.Showing ("PauseDlg"));
		Assert.Equal (0, Time.timeScale);
		// While paused, the time scale is 0 and the run time does not advance.
		Assert.Equal (time, Sim.Player.totalRunTime);
		Click ("PauseDlg/BtnResume");
		Engine.Run (0.5f);
		Assert.False (Sim.Showing ("PauseDlg"));
		Assert.True (Sim.Player.totalRunTime > time);

		float distance = CameraDistance ();
		Click ("BaseUI/BtnCamera");
		Engine.Step ();
		// The other camera view sits more than 2 m farther from the car.
		Assert.True (CameraDistance () > distance + 2);

		Click ("BaseUI/BtnControl");
		Assert.True (Sim.Showing ("BaseUI/Control-Tilt"));
		Assert.False (Sim.Showing ("BaseUI/Control-Touch"));
		float yaw = Sim.Player.trans.eulerAngles.y;
		// A rightward tilt of 0.5 should turn the car's yaw by over 10 degrees in 0.3 s.
		Engine.acceleration = new Vector3 (0.5f, 0, 0);
		Engine.Run (0.3f);
		Assert.True (Mathf.DeltaAngle (yaw, Sim.Player.trans.eulerAngles.y) > 10, "tilt right does not steer right");
		Click ("BaseUI/BtnControl");
		Assert.True (Sim.Showing ("BaseUI/Control-Touch"));
		// Switching back to touch binds the right steer button to the player's car again.
		Assert.Same (Sim.Ui ("BaseUI/Control-Touch/BtnR").GetComponent<XCarInput> (), Sim.Player.inputSteerR);

		RaceScene race = RaceScene.instance;
		Click ("BaseUI/BtnPause");
		Click ("PauseDlg/BtnRestart");
		Engine.Step ();
		// A restart builds a new RaceScene, resets the time scale to 1 and leaves GameUI not ready
		// until the countdown ends.
		Assert.NotSame (race, RaceScene.instance);
		Assert.Equal (1, Time.timeScale);
		Assert.False (GameUI.isReady);
		Assert.True (Sim.RunUntil (() => Sim.Player.car.enabled && Sim.Showing ("BaseUI"), 9), "the restarted race never starts");
		Click ("BaseUI/BtnPause");
		Click ("PauseDlg/BtnGarage");
		Engine.Step ();
		Assert.Equal ("Garage", Application.loadedLevelName);
		Assert.Equal (1, Time.timeScale);
		Assert.DoesNotContain (Sim.Log, l => l.StartsWith ("[exception]"));
	}

	[Fact]
	public void TutorialPausesAtEachStepUntilItsButtonThenEndsTheRaceAndIsNotRepeated ()
	{
		Sim.Load ("Guide");
		Assert.True (GuideItem.forceGuiding);
		// In the tutorial, GO pauses the game until a control scheme is chosen.
		Assert.True (Sim.RunUntil (() => GameUI.gamePause, 8), "no control choice at GO");
		Assert.True (Sim.Showing ("BaseUI/Control-Option"));
		Click ("BaseUI/Control-Option/Touch");
		Assert.Equal (1, Time.timeScale);
		Assert.True (Sim.Showing ("BaseUI/Control-Touch"));
		Click ("BaseUI/BtnPause");
		// The pause button opens no dialog during the tutorial.
		Assert.False (Sim.Showing ("PauseDlg"));
		string[] steps = { "Direction", "Nitro1", "Nitro2", "Brake", "Drift" };
		string[] buttons = { "BtnL", "BtnNitroL", "BtnNitroL", "BtnBrakeL", "BtnBrakeR" };
		for (int i = 0; i < steps.Length; ++i) {
			Assert.True (Sim.Drive (() => GameUI.gamePause, 20), steps [i] + " never shows");
			Assert.Equal (steps [i], GuideItem.curGuideType.ToString ());
			Engine.Run (0.5f);
			Assert.Equal (0, Time.timeScale);
			Assert.True (Sim.Showing ("BaseUI/GuideTips/Touch/" + steps [i]));
			// At the first nitro step, pressing the wrong button (the left brake) keeps the game
			// paused.
			if (i == 1) {
				Engine.PointerDown (Sim.Ui ("BaseUI/Control-Touch/BtnBrakeL"));
				Assert.Equal (0, Time.timeScale);
			}
			GameObject button = Sim.Ui ("BaseUI/Control-Touch/" + buttons [i]);
			Engine.PointerDown (button);
			if (i == 4) {
				// steering with the right-hand brake held: a drift
				Sim.Press ("BtnL");
				Assert.Equal (XCarController.CarState.Drift, Sim.Player.state);
			}
			Engine.PointerUp (button);
			Assert.Equal (1, Time.timeScale);
			Assert.False (Sim.Showing ("BaseUI/GuideTips"));
		}
		Assert.True (Sim.Drive (() => GameUI.levelComplete, 20), "the end step never comes");
		Assert.False (LocalDB.hasForceGuide);
		Assert.True (Sim.RunUntil (() => Sim.Showing ("RatingDlg"), 2));

		// what the pause dialog's restart sends
		MsgFacade.sendMsg (MsgFacade.MsgType.RestartGame, null, null);
		Assert.True (Sim.RunUntil (() => Sim.Player.car.enabled, 8));
		// The restarted race is driven past z 90 without any pause, so the tutorial does not run
		// again.
		Assert.True (Sim.Drive (() => Sim.Player.trans.position.z > 90 || GameUI.gamePause, 8));
		Assert.False (GameUI.gamePause);
		Assert.False (GuideItem.forceGuiding);
	}

	[Fact]
	public void MessagesOpenTheMaintainDialogPayDiamondsTrackFailuresAndLeaveForTheShop ()
	{
		Sim.Load ("Race");
		Engine.Step ();
		MsgFacade.sendMsg (MsgFacade.MsgType.ShowMaintainDlg, null, null);
		Assert.True (Sim.Showing ("MaintainDlg"));
		Text diamonds = Sim.Ui ("MoneyPanel/BG-diamond/Lab-Diamond").GetComponent<Text> ();
		Assert.Equal ("0", diamonds.text);
		// The payload 4 is the billing id that shows up in the logged success event.
		MsgFacade.sendMsg (MsgFacade.MsgType.PaySuccess, 4, null);
		Assert.Equal ("350", diamonds.text);
		Assert.Contains ("[RiseSdk] TrackEvent SuccessBilling BillingId 4 0", Sim.Log);
		XGlobal.beforeBillingDiamond = 350;
		MsgFacade.sendMsg (MsgFacade.MsgType.PayFailed, 6, null);
		Engine.Run (0.3f);
		XGlobal.beforeBillingDiamond = 0;
		Assert.Contains ("[RiseSdk] TrackEvent FailedBilling BillingId 6 0", Sim.Log);
		// The shop message loads the Garage scene.
		MsgFacade.sendMsg (MsgFacade.MsgType.ShowShopDlg, null, null);
		Engine.Step ();
		Assert.Equal ("Garage", Application.loadedLevelName);
	}
}
