/*
 * Shows the player's rank and time when opened, then saves the best time, stars and last race to
 * LocalDB.
 */
using System;
using UnityEngine.UI;

// The race result: shows the player's rank and time and saves them.
public class RatingDlg : BaseUI
{
	public Text rankText;
	public Text timeText;

	public override void show (Action showCompleteEvent = null)
	{
		base.show (showCompleteEvent);
		XCarController player = RaceScene.instance.playerCarEngine;
		XGameConfigs.Match match = XGlobal.instance.curCfgMatch;
		float time = player.totalRunTime;
		int rank = player.rankIdx;
		if (match.type == XGameConfigs.MatchType.TimeTrail) {
			// As GameUI.gameOver: timeStar[2] is the 1st-place bound.
			rank = 4;
			for (int i = match.timeStar.Length - 1; i >= 0; --i) {
				if (time <= match.timeStar [i]) {
					// Rank counts from the tightest bound: with three bounds, meeting timeStar[2]
					// gives 1, meeting only timeStar[0] gives 3, and meeting none gives 4.
					rank = match.timeStar.Length - i;
					break;
				}
			}
		}
		rankText.text = rank.ToString ();
		timeText.text = XUtils.Tools.convertToMinuteTime ((int)(time * 1000));
		LocalDB.updateLevelBestTime (XGlobal.curBigLv, XGlobal.curSubLv, time);
		if (rank >= 1 && rank <= 3) {
			// 1st place earns 3 stars and 3rd earns 1; rank 4 earns none.
			LocalDB.updateLevelStar (XGlobal.curBigLv, XGlobal.curSubLv, 4 - rank);
		}
		LocalDB.updateLastPlay (XGlobal.curBigLv, XGlobal.curSubLv);
	}

	public void onGarage ()
	{
		MsgFacade.sendMsg (MsgFacade.MsgType.BackToGarage, null, null);
	}
}
