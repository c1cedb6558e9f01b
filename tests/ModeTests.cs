/*
 * Runs the race modes picked by sub-levels 1 and 2 of championship 0. Elimination is run twice,
 * once with the player steered by Sim.Drive and once with the player left idle. Time trial is run
 * once and its rating is checked against the level's star times.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ModeTests
{
	[Fact]
	public void EliminationRemovesTheLastCarEachTimerRoundUntilThePlayerIsAlone ()
	{
		Sim.StartRace ("Race", 0, 1);
		Assert.False (Sim.Showing ("BaseUI/DynamicUI/TitleCenter/Lap"));
		Text tip = Sim.Ui ("BaseUI/EliminationTip/Tip/Lab").GetComponent<Text> ();
		List<string> tips = new List<string> (), ranks = new List<string> ();
		// A tip stays shown for several frames, so only each new non-empty tip is recorded, along
		// with the rank text at that moment.
		Assert.True (Sim.Drive (() => {
			if (tip.text != "" && !tips.Contains (tip.text)) {
				tips.Add (tip.text);
				ranks.Add (GameUI.instance.rankIdx.text);
			}
			return GameUI.levelComplete;
		}, 85), "the race never ends");
		Assert.Equal (new[] { "4th  Eliminated", "3rd  Eliminated", "2nd  Eliminated" }, tips);
		// the driven player leads: the rank text's total falls until the player is alone
		Assert.Equal (new[] { "1/3", "1/2", "1/1" }, ranks);
		Assert.True (RaceScene.instance.aiCarList.All (c => c.eliminated && !c.gameObject.activeSelf));
		Assert.True (Sim.RunUntil (() => Sim.Showing ("RatingDlg"), 2));
		Assert.Contains ("[audio] sfx_finish_win", Sim.Log);
	}

	[Fact]
	public void ThePlayerRankedLastIsEliminatedAndTheRaceEnds ()
	{
		Sim.StartRace ("Race", 0, 1);
		// The player is never steered here, so it stays last and is the car eliminated.
		Assert.True (Sim.RunUntil (() => GameUI.levelComplete, 42));
		Assert.True (Sim.Player.eliminated);
		Assert.Equal (3, RaceScene.instance.getRacerCount ());
		Assert.Contains ("[audio] sfx_finish_lose", Sim.Log);
		Assert.True (Sim.RunUntil (() => Sim.Showing ("RatingDlg"), 2));
	}

	[Fact]
	public void TimeTrialShowsTheStarTimesAndRatesTheTimeAgainstThem ()
	{
		Sim.StartRace ("Race", 0, 2);
		Assert.Equal (new[] { "00:33:00", "00:38:00", "00:45:00" },
			new[] { "Lab-1st", "Lab-2nd", "Lab-3rd" }.Select (n => Sim.Ui ("BaseUI/TimeTrial/" + n).GetComponent<Text> ().text));
		Assert.True (Sim.Drive (() => GameUI.levelComplete, 45), "the laps never end");
		Assert.Equal ("1/1", GameUI.instance.rankIdx.text);
		float time = Sim.Player.totalRunTime;
		// Stars are the star times the run is within. For example, 36 s against 33, 38 and 45
		// gives 2.
		int stars = XGlobal.instance.curCfgMatch.timeStar.Count (s => time <= s);
		Assert.True (Sim.RunUntil (() => Sim.Showing ("RatingDlg"), 2));
		// The run time stops counting once the race is complete.
		Assert.Equal (time, Sim.Player.totalRunTime);
		// The rating dialog's rank is 4 minus the stars, so 2 stars shows "2".
		Assert.Equal ((4 - stars).ToString (), GameUI.instance.ratingDlg.rankText.text);
		Assert.Equal (stars, LocalDB.getBigLevelStar (0));
		Assert.Contains (stars > 0 ? "[audio] sfx_finish_win" : "[audio] sfx_finish_lose", Sim.Log);
	}
}
