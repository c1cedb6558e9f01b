// Test harness: loads the example's scenes on the engine stand-in and plays the user's part.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

public static class Sim
{
	public static readonly List<string> Log = new List<string> ();

	public static XCarController Player { get { return RaceScene.instance.playerCarEngine; } }

	// A fresh start of the game on the given scene and race.
	public static void Load (string scene, int big = 0, int sub = 0)
	{
		if (GameUI.instance != null) {
			MsgFacade.removeMediator (GameUI.instance);
		}
		Engine.Reset ();
		Scenes.Register ();
		Log.Clear ();
		Engine.Log = Log.Add;
		GameUI.gamePause = false;
		GuideItem.forceGuiding = false;
		GuideItem.curGuideType = GuideItem.GuideType.Null;
		XGlobal.curBigLv = big;
		XGlobal.curSubLv = sub;
		Engine.LoadScene (scene);
		Engine.Step ();
	}

	// Loads the race and runs the countdown until the cars are released.
	public static void StartRace (string scene = "Race", int big = 0, int sub = 0)
	{
		Load (scene, big, sub);
		Assert.True (RunUntil (() => Player.car.enabled, 8), "the cars are never released");
	}

	public static bool RunUntil (Func<bool> done, float seconds)
	{
		for (int i = (int)(seconds / Engine.FrameStep); i > 0; --i) {
			Engine.Step ();
			if (done ()) {
				return true;
			}
		}
		return false;
	}

	public static GameObject Ui (string path)
	{
		return Engine.Find ("GameUI/" + path);
	}

	public static bool Showing (string path)
	{
		return Ui (path).activeInHierarchy;
	}

	// A touch button held for one frame.
	public static void Press (string button)
	{
		GameObject b = Ui ("BaseUI/Control-Touch/" + button);
		Engine.PointerDown (b);
		Engine.Step ();
		Engine.PointerUp (b);
	}

	// Plays the user holding BtnL/BtnR to steer the player's car toward its next path node,
	// until done() or the time runs out.
	public static bool Drive (Func<bool> done, float seconds)
	{
		GameObject left = Ui ("BaseUI/Control-Touch/BtnL"), right = Ui ("BaseUI/Control-Touch/BtnR");
		bool l = false, r = false;
		bool result = RunUntil (() => {
			// done is seen before any press: a press could end what it waits for (a tutorial step)
			if (done ()) {
				return true;
			}
			Vector3 to = XRoadSystem.instance.pathNodes [Player.curTargetIdx].position - Player.trans.position;
			float side = Vector3.Cross (Player.trans.forward, to.normalized).y;
			if (side > 0.1f != r) {
				r = !r;
				(r ? (Action<GameObject>)Engine.PointerDown : Engine.PointerUp) (right);
			}
			if (side < -0.1f != l) {
				l = !l;
				(l ? (Action<GameObject>)Engine.PointerDown : Engine.PointerUp) (left);
			}
			return false;
		}, seconds);
		Engine.PointerUp (left);
		Engine.PointerUp (right);
		return result;
	}
}
