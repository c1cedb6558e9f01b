/*
 * Tests the Garage scene's race-selection panel. It first opens championship 1 and checks the
 * locked state and the unlock dialog. It then writes a finished-race record for championship 0
 * into LocalDB and shows the panel again, to check the race list, the preselected race, the best
 * time and the Race Now button. The LocalDB writes and XGlobal.curBigLv must be set before
 * ui.show, so that the panel reads them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GarageTests
{
	/// <summary>
	/// Reads the label at a path under Garage/SelectMatch.
	/// </summary>
	static string Text (string path)
	{
		return Engine.Find ("Garage/SelectMatch/" + path).GetComponent<Text> ().text;
	}

	[Fact]
	public void RaceSelectionListsTheRacesShowsTheSelectedOneAndTheLockedChampionship ()
	{
		Sim.Load ("Garage", 1);
		UISelectMatch ui = Engine.Find ("Garage/SelectMatch").GetComponent<UISelectMatch> ();
		Button raceNow = Engine.Find ("Garage/SelectMatch/Panel/Btn-RaceNow").GetComponent<Button> ();
		// Championship 1 is locked, so Race Now starts disabled and drawn with the grey shader.
		Assert.False (raceNow.interactable);
		Assert.Equal ("UI/Default Grey", raceNow.GetComponent<Image> ().material.shader.name);
		// The unlock dialog's star and money labels, joined by a space into one string.
		Assert.Equal ("0/6 5000", Text ("Unlock/BG/StarNum") + " " + Text ("Unlock/BG/MoneyNum"));
		Engine.Click (Engine.Find ("Garage/SelectMatch/Unlock/BG/BtnClose"));
		Assert.False (Engine.Find ("Garage/SelectMatch/Unlock").activeSelf);
		Assert.Contains ("[audio] sfx_tap", Sim.Log);
		Engine.Click (Engine.Find ("Garage/SelectMatch/MatchList/Items/UIMatchListItem(Clone)"));
		Assert.Equal ("Volcano", ui.uiFieldName.text);
		Assert.Equal ("Only \"A\" Level Car", ui.limitCarInfo.text);
		// Selecting a race in a locked championship still leaves Race Now disabled.
		Assert.False (raceNow.interactable);

		// back from a finished race 0.3 (as RatingDlg records it), the garage shows championship 0
		LocalDB.updateLevelBestTime (0, 3, 30.5f);
		LocalDB.updateLevelStar (0, 3, 3);
		LocalDB.updateLastPlay (0, 3);
		XGlobal.curBigLv = 0;
		ui.show ();
		// One frame is stepped after show before the list items are collected.
		Engine.Step ();
		UIMatchListItem[] items = ui.uiMatchItemRoot.GetComponentsInChildren<UIMatchListItem> ();
		Assert.Equal ("Rookie Cup 3/12", ui.uiLevelName.text + " " + Text ("Title/BG/Lab-StarCount"));
		Assert.Equal (new[] { "Race Harbor", "Elimination Canyon", "Time Trial Glacier", "Race Downtown" },
			items.Select (i => i.matchType.text + " " + i.fieldName.text));
		// Race 3 is preselected because it was recorded as the last race played.
		Assert.True (items [3].toggle.isOn);
		// The recorded 30.5 s best time is shown as 00:30:50.
		Assert.Equal ("00:30:50 Only \"Rookie\"", ui.bestTime.text + " " + ui.limitCarInfo.text);
		Assert.True (raceNow.interactable);

		Engine.Click (items [0].gameObject);
		// Clicking a list item makes its index the current sub-level.
		Assert.Equal (0, XGlobal.curSubLv);
		Assert.Equal ("Harbor Harbor 00:00:00 Any Car", ui.uiFieldName.text + " " + ui.uiPicture.texture.name + " " + ui.bestTime.text + " " + ui.limitCarInfo.text);
		Assert.Equal (XGlobal.instance.matchModeInfo [0], ui.modeInfo.text);
		Assert.Equal ("UI/Default", raceNow.GetComponent<Image> ().material.shader.name);
		Engine.Run (0.5f);
		// After 0.5 s the picture's alpha has reached 1.
		Assert.Equal (1f, ui.uiPicture.color.a);
		Engine.Click (items [0].gameObject);
		Engine.Step ();
		// Clicking the race that is already selected leaves the picture's alpha at 1.
		Assert.Equal (1f, ui.uiPicture.color.a);
		Assert.True (items [0].toggle.isOn && items [0].Selected && !items [3].Selected);
	}
}
