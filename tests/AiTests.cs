/*
 * Checks the race ranking: AI cars lap and use nitro on their own, the ranked list puts no one
 * behind a car with fewer laps or less progress, and the reverse-direction and front-car tips
 * follow the player's heading and place. Each test loads or starts a race through Sim, advances
 * simulated time with Engine.Run, Engine.Step or Sim.RunUntil, and presses touch buttons with
 * Engine.PointerDown and PointerUp.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AiTests
{
	[Fact]
	public void AiCarsBoostAndLapOnTheirOwnAndTheRankingFollowsProgress ()
	{
		Sim.Load ("Race");
		HashSet<string> boosted = new HashSet<string> ();
		foreach (XCarController car in RaceScene.instance.aiCarList) {
			XCarController c = car;
			// Each handler adds its own car's name, and the set keeps one entry per car, so a car
			// that changes nitro state many times still counts once.
			c.OnNosStateChanged += st => boosted.Add (c.carName);
		}
		Assert.True (Sim.RunUntil (() => RaceScene.instance.aiCarList.All (c => c.getCurLap () >= 1), 45), "an AI car never completes a lap");
		// Three distinct names means every AI car boosted at least once; with the player that
		// makes the four racers shown as "/4".
		Assert.Equal (3, boosted.Count);
		XCarController[] ranked = RaceScene.instance.getAllRankedRacers ();
		float[] progress = RaceScene.instance.rankedCarsTargetDis;
		for (int i = 1; i < ranked.Length; ++i) {
			// Down the ranked list neither progress value nor lap count may rise, so a car with
			// more laps or more progress is never ranked behind another.
			Assert.True (progress [i - 1] >= progress [i]);
			Assert.True (ranked [i - 1].getCurLap () >= ranked [i].getCurLap ());
		}
		foreach (XCarController car in RaceScene.instance.aiCarList) {
			// rankIdx is the 1-based place in the ranked list, so the leader at index 0 has
			// rankIdx 1.
			Assert.Equal (System.Array.IndexOf (ranked, car) + 1, car.rankIdx);
		}
		// The rank label is the player's 1-based place over four; for example, third place reads
		// "3/4".
		Assert.Equal (System.Array.IndexOf (ranked, Sim.Player) + 1 + "/4", GameUI.instance.rankIdx.text);
	}
}

public class RankingRulesTests
{
	[Fact]
	public void TurningRoundShowsTheReverseTipAndTurningBackHidesIt ()
	{
		Sim.StartRace ();
		Engine.Run (2);
		Assert.False (Sim.Showing ("BaseUI/ReverseDirTip"));
		GameObject right = Sim.Ui ("BaseUI/Control-Touch/BtnR");
		// Holding right keeps the car turning: it comes round far enough to show the tip, then
		// keeps turning until it faces the race again and the tip hides.
		Engine.PointerDown (right);
		Assert.True (Sim.RunUntil (() => Sim.Showing ("BaseUI/ReverseDirTip"), 3), "no reverse tip while heading back");
		Assert.True (Sim.RunUntil (() => !Sim.Showing ("BaseUI/ReverseDirTip"), 3), "the reverse tip stays after turning back");
		Engine.PointerUp (right);
		Assert.False (RaceScene.instance.reverseDir);
	}

	[Fact]
	public void ACarBackingOverTheLastNodeBeforeTheStartLineRanksBehindTheGrid ()
	{
		Sim.StartRace ();
		// The point (3, 0, -5) lies just behind the start; the car should then target node 12 and
		// rank last, at index 3 of the four.
		Sim.Player.trans.position = new Vector3 (3, 0, -5);
		Engine.Run (0.1f);
		Assert.Equal (12, Sim.Player.curTargetIdx);
		Assert.Same (Sim.Player, RaceScene.instance.getAllRankedRacers () [3]);
	}

	[Fact]
	public void TheFrontCarTipNamesTheCarJustAheadWithItsDistance ()
	{
		Sim.StartRace ();
		Engine.Run (1);
		XCarController[] ranked = RaceScene.instance.getAllRankedRacers ();
		int idx = System.Array.IndexOf (ranked, Sim.Player);
		Assert.True (idx > 0);
		Assert.True (Sim.Showing ("BaseUI/FrontCarTip"));
		Assert.Equal (ranked [idx - 1].carName, Sim.Ui ("BaseUI/FrontCarTip/Name").GetComponent<UnityEngine.UI.Text> ().text);
		// The distance is cut to a whole number before display, so 7.8 m shows as "7".
		Assert.Equal (((int)Vector3.Distance (ranked [idx - 1].trans.position, Sim.Player.trans.position)).ToString (), GameUI.instance.frontCarDis.text);
	}
}
