// The example: does the host's part (loads a scene, runs the frame loop, delivers the user's
// touches and keys) and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the game's scenes headless. It parses the mode and options, loads one scene, steps the
/// engine a fixed number of frames and delivers scripted input on its frame. A HudReader reports
/// what changes on screen each frame and prints a status line once per simulated second.
/// </summary>
public static class Program
{
	const string Usage = "usage: race|guide|garage [--match B.S] [--championship B] [--seconds N] [--input \"TIME ACTION [PATH]; ...\"]";

	/// <summary>
	/// Returns 1 for a missing or unknown mode, an unknown option or a malformed input event, and 0
	/// once every frame has run. Options are read as name/value pairs, so each option consumes the
	/// argument after it.
	/// </summary>
	public static int Main (string[] args)
	{
		if (args.Length == 0 || !new[] { "race", "guide", "garage" }.Contains (args [0])) {
			Console.WriteLine (Usage);
			return 1;
		}
		string mode = args [0];
		// The default run is 60 simulated seconds for the race modes and 1 second for the garage.
		float seconds = mode == "garage" ? 1 : 60;
		List<Tuple<int, string, string>> events = new List<Tuple<int, string, string>> ();
		for (int i = 1; i + 1 < args.Length; i += 2) {
			string value = args [i + 1];
			switch (args [i]) {
			case "--match":
				// "--match 3.2" sets curBigLv 3 and curSubLv 2. "--match 3" sets curBigLv 3 and
				// resets curSubLv to 0.
				string[] parts = value.Split ('.');
				XGlobal.curBigLv = int.Parse (parts [0]);
				XGlobal.curSubLv = parts.Length > 1 ? int.Parse (parts [1]) : 0;
				break;
			case "--championship":
				// Unlike --match, this leaves curSubLv as it was.
				XGlobal.curBigLv = int.Parse (value);
				break;
			case "--seconds":
				seconds = float.Parse (value, CultureInfo.InvariantCulture);
				break;
			case "--input":
				foreach (string e in value.Split (new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
					// The split is capped at three words, so a path may itself contain spaces.
					// "1.5 click BaseUI/BtnPause" gives the time "1.5", the action "click" and the
					// path "BaseUI/BtnPause".
					string[] w = e.Trim ().Split (new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
					if (w.Length < 2) {
						Console.WriteLine ("bad event: " + e);
						return 1;
					}
					// The event time is converted to the nearest frame index. The loop below only
					// runs frames 1 through frames, so an event that rounds to frame 0 or falls
					// past the end never fires.
					int frame = (int)Math.Round (float.Parse (w [0], CultureInfo.InvariantCulture) / Engine.FrameStep);
					events.Add (Tuple.Create (frame, w [1], w.Length > 2 ? w [2] : ""));
				}
				break;
			default:
				Console.WriteLine (Usage);
				return 1;
			}
		}

		Scenes.Register ();
		// The log callback stamps each line with the shared now, which the loop advances before
		// each Step. Lines logged during a frame therefore carry that frame's time.
		Engine.Log = line => Console.WriteLine (Stamp (now) + line);
		Engine.LoadScene (mode == "race" ? "Race" : mode == "guide" ? "Guide" : "Garage");
		// This first Step runs at time 0, before any scripted frame, so the loaded scene can start
		// before input is delivered.
		Engine.Step ();
		HudReader screen = new HudReader ();
		int frames = (int)Math.Round (seconds / Engine.FrameStep);
		for (int f = 1; f <= frames; ++f) {
			float t = now = f * Engine.FrameStep;
			// Events due on the same frame are delivered in the order they were given, before the
			// frame is stepped.
			foreach (Tuple<int, string, string> e in events.Where (e => e.Item1 == f)) {
				Console.WriteLine (Stamp (t) + "> " + e.Item2 + " " + e.Item3 + Deliver (e.Item2, e.Item3));
			}
			Engine.Step ();
			// The screen is read after Step, so it shows the result of this frame's input.
			screen.Watch (t);
			// The status line is printed every round(1 / FrameStep) frames, which is once per
			// simulated second.
			if (f % Mathf.RoundToInt (1 / Engine.FrameStep) == 0) {
				Console.WriteLine (Stamp (t) + screen.Status ());
			}
		}
		return 0;
	}

	/// <summary>
	/// The current simulated time. It is shared with the Engine.Log callback and with the car event
	/// handlers in HudReader, which fire during Step where no time is passed in.
	/// </summary>
	public static float now;

	public static string Stamp (float t)
	{
		// For example, 3.5 becomes "   3.50s ": two decimals, right-aligned to seven characters,
		// then "s ".
		return t.ToString ("0.00", CultureInfo.InvariantCulture).PadLeft (7) + "s ";
	}

	/// <summary>
	/// Performs one scripted action. It returns a suffix for the echoed event line: empty when the
	/// action went through, or a parenthesised reason when it did not.
	/// </summary>
	static string Deliver (string action, string arg)
	{
		switch (action) {
		case "key":
			// The key name is matched case-insensitively against KeyCode.
			Engine.PressKey ((KeyCode)Enum.Parse (typeof(KeyCode), arg, true));
			return "";
		case "tilt":
			// Only the x axis of the accelerometer is set; y and z are zero.
			Engine.acceleration = new Vector3 (float.Parse (arg, CultureInfo.InvariantCulture), 0, 0);
			return "";
		}
		// PATH#N: the N-th (from 1) of the objects of that name under the same parent
		string[] pathAndIndex = arg.Split ('#');
		// With "BaseUI/PropBtn/Rocket#2", Find resolves the path alone. The #2 then selects the
		// second sibling with that same name under the found object's parent.
		GameObject go = Engine.Find (pathAndIndex [0]);
		if (go != null && pathAndIndex.Length > 1) {
			Transform[] same = go.transform.parent.Cast<Transform> ().Where (c => c.name == go.name).ToArray ();
			int n = int.Parse (pathAndIndex [1]);
			// An index below 1 or past the number of same-named siblings leaves no object, which
			// is reported as "nothing there".
			go = n >= 1 && n <= same.Length ? same [n - 1].gameObject : null;
		}
		if (go == null) {
			return " (nothing there)";
		}
		// An object that is not active in the hierarchy is reported and never pressed.
		if (!go.activeInHierarchy) {
			return " (not showing)";
		}
		switch (action) {
		case "down":
			Engine.PointerDown (go);
			break;
		case "up":
			Engine.PointerUp (go);
			break;
		case "click":
			Engine.Click (go);
			break;
		// Unknown actions are only reported once the path resolves to a showing object. Before
		// that, the lookup messages take precedence.
		default:
			return " (unknown action)";
		}
		return "";
	}
}

/// <summary>
/// Reads what the screen shows: the HUD's texts, the tips, dialogs and buttons that are up, and
/// what happens to the cars.
/// </summary>
public class HudReader
{
	/// <summary>
	/// Paths under the GameUI root that are checked for visibility, in this order. The order fixes
	/// the order of names in each "showing" line.
	/// </summary>
	static readonly string[] RaceShown = {
		"BaseUI/Control-Option", "BaseUI/GuideTips", "BaseUI/RankTip", "BaseUI/ReverseDirTip", "BaseUI/FrontCarTip",
		"BaseUI/DriftTip", "BaseUI/FlyTimeTip", "BaseUI/PerfectNitroTip", "BaseUI/SafeDriveTip", "BaseUI/CityBreakTip",
		"BaseUI/BrushPastTip", "BaseUI/EliminationTimer", "BaseUI/EliminationTip", "BaseUI/TimeTrial", "BaseUI/Nos1_BG",
		"BaseUI/Nos2_BG", "BaseUI/AimingTip", "BaseUI/PropBtn/Rocket", "BaseUI/PropBtn/Magnet", "BaseUI/PropBtn/SpeedUp",
		"BaseUI/PropBtn/Dynamite", "BaseUI/PropBtn/Bomb", "BaseUI/Control-Tilt", "UI_PropGet", "MoneyPanel", "PauseDlg",
		"RatingDlg", "RaceOverDlg", "MaintainDlg", "UpgradeCarDlg", "InnerShop", "RankDlg", "ChangeNameDlg"
	};
	/// <summary>
	/// The last textless screen summary. Comparing only names keeps changing texts, such as timers
	/// or speed, from printing a new "showing" line every frame.
	/// </summary>
	string shown = "";
	string scene = "";
	RaceScene race;
	/// <summary>
	/// The last flag string seen for each car. It is cleared on each scene change, so cars from a
	/// previous scene are dropped.
	/// </summary>
	Dictionary<XCarController, string> carFlags = new Dictionary<XCarController, string> ();

	// a scene loaded at the end of this frame has not started yet (Start runs before its first
	// frame): what it shows is read from the next frame on
	bool starting;

	/// <summary>
	/// Called once per frame after Engine.Step. A scene change is handled first and ends the call.
	/// Otherwise it prints a changed screen summary and any new per-car flags.
	/// </summary>
	public void Watch (float t)
	{
		starting = false;
		// A change counts when the scene name differs or when RaceScene.instance is not the
		// instance last seen. This also catches the same scene being loaded again.
		if (Application.loadedLevelName != scene || (race == null) != (RaceScene.instance == null) || race != RaceScene.instance) {
			scene = Application.loadedLevelName;
			race = RaceScene.instance;
			Console.WriteLine (Program.Stamp (t) + "[scene] " + scene);
			carFlags.Clear ();
			if (race != null && scene != "Garage") {
				foreach (XCarController car in race.getAllRankedRacers ()) {
					// Each handler captures its own local copy of the car. The handlers fire
					// during Step, so they stamp with Program.now rather than t.
					XCarController c = car;
					c.OnStateChanged += st => Console.WriteLine (Program.Stamp (Program.now) + "[car] " + c.carName + " " + st);
					c.OnNosStateChanged += st => Console.WriteLine (Program.Stamp (Program.now) + "[car] " + c.carName + " nitro " + st);
				}
			}
			starting = true;
			return;
		}
		// Only the names are compared. The longer form with texts is built only when a change is
		// printed.
		string now = Shown (false);
		if (now != shown) {
			shown = now;
			Console.WriteLine (Program.Stamp (t) + "showing: " + (now == "" ? "nothing" : Shown (true)));
		}
		if (race == null || scene == "Garage") {
			return;
		}
		// Flags are read from fixed child paths built by CarPrefab: Self's Animator, Self/Meshes'
		// layer and the two effect nodes under Self/rc.
		foreach (XCarController car in race.getAllRankedRacers ()) {
			Animator ani = car.trans.Find ("Self").GetComponent<Animator> ();
			string flags = (ani.GetBool ("turnover") ? " turnover" : "") + (ani.GetBool ("Rotate") ? " spin" : "")
				+ (car.trans.Find ("Self/Meshes").gameObject.layer == LayerMask.NameToLayer ("Flash") ? " reset-flashing" : "")
				+ (car.eliminated ? " eliminated" : "") + (car.car is XAICar && ((XAICar)car.car).GetItProp ? " took-item" : "")
				+ (car.nitro1Consume == 0 ? " speed-up-item" : "")
				+ (car.trans.Find ("Self/rc/Dynamite Red_vfx").gameObject.activeSelf ? " dynamite" : "")
				+ (car.trans.Find ("Self/rc/Gan_dian_vfx").gameObject.activeSelf ? " gan-dian" : "");
			string was;
			carFlags.TryGetValue (car, out was);
			// A car's first sighting only records its flags. After that, a line is printed only
			// when the flags change to a non-empty set, so a car whose flags all clear prints
			// nothing.
			if (was != null && flags != was && flags != "") {
				Console.WriteLine (Program.Stamp (t) + "[car] " + car.carName + flags);
			}
			carFlags [car] = flags;
		}
	}

	/// <summary>
	/// Lists what is up, in a fixed order: pause, then countdown digits, HUD and the RaceShown
	/// paths, then the garage's selection screen. withTexts appends each element's visible texts in
	/// parentheses.
	/// </summary>
	string Shown (bool withTexts)
	{
		List<string> parts = new List<string> ();
		// A time scale of 0 is reported as PAUSED, whichever scene is loaded.
		if (Time.timeScale == 0) {
			parts.Add ("PAUSED");
		}
		if (GameUI.instance != null) {
			Transform ui = GameUI.instance.transform;
			// The countdown lives under the GameCamera object, not under GameUI, so it is found by
			// name scene-wide. Each active child (3, 2, 1, GO) is listed.
			GameObject countDown = GameObject.Find ("Countdown");
			if (countDown != null) {
				foreach (Transform c in countDown.transform.Cast<Transform> ().Where (c => c.gameObject.activeSelf)) {
					parts.Add ("countdown " + c.name);
				}
			}
			if (GameUI.instance.baseUI.gameObject.activeSelf) {
				parts.Add ("HUD");
			}
			foreach (string path in RaceShown) {
				Transform t = ui.Find (path);
				if (t != null && t.gameObject.activeInHierarchy) {
					parts.Add (t.name + (withTexts ? Texts (t) : ""));
				}
			}
		}
		UISelectMatch select = UnityEngine.Object.FindObjectOfType<UISelectMatch> ();
		if (select != null) {
			Transform s = select.transform;
			parts.Add ("championship \"" + select.uiLevelName.text + "\" stars " + s.Find ("Title/BG/Lab-StarCount").GetComponent<Text> ().text);
			foreach (UIMatchListItem item in select.uiMatchItemRoot.GetComponentsInChildren<UIMatchListItem> ()) {
				// A locked item also lists the texts under its lock object, for example its star
				// requirement.
				parts.Add ("item " + item.index + " [" + item.matchType.text + " | " + item.fieldName.text + (item.unlockedState ? "" : " | locked" + Texts (item.lockObj.transform))
					+ (item.toggle.isOn ? " | selected" : "") + "]");
			}
			// The field details are listed only once a field name has been filled in.
			if (select.uiFieldName.text != "") {
				parts.Add ("field \"" + select.uiFieldName.text + "\" picture " + (select.uiPicture.texture != null ? select.uiPicture.texture.name : "-")
					+ " best " + select.bestTime.text + " limit " + select.limitCarInfo.text + " mode \"" + select.modeInfo.text + "\"");
			}
			// The RaceNow button is reported by its interactable state and by the name of its
			// material's shader.
			parts.Add ("RaceNow " + (s.Find ("Panel/Btn-RaceNow").GetComponent<Button> ().interactable ? "enabled" : "disabled")
				+ " (" + s.Find ("Panel/Btn-RaceNow").GetComponent<Image> ().material.shader.name + ")");
			Transform unlock = s.Find ("Unlock");
			if (unlock.gameObject.activeSelf) {
				parts.Add ("Unlock" + Texts (unlock));
			}
		}
		return string.Join (", ", parts);
	}

	/// <summary>
	/// Gathers the non-empty texts of every Text on t and its children, joined with spaces in
	/// parentheses. It returns "" when there are none.
	/// </summary>
	static string Texts (Transform t)
	{
		string[] texts = t.GetComponentsInChildren<Text> ().Select (x => x.text).Where (x => !string.IsNullOrEmpty (x)).ToArray ();
		return texts.Length == 0 ? "" : "(" + string.Join (" ", texts) + ")";
	}

	/// <summary>
	/// The once-per-second line. Outside a race it is just the screen summary. In a race it adds
	/// lap, rank, speed, time, nitro, the player car's states, the ranked order and the camera
	/// distance.
	/// </summary>
	public string Status ()
	{
		if (starting) {
			return "loading " + scene;
		}
		if (GameUI.instance == null || RaceScene.instance == null) {
			return Shown (true);
		}
		GameUI ui = GameUI.instance;
		XCarController car = RaceScene.instance.playerCarEngine;
		// For example "P1(lap 1) AI2(lap 1)", in the order getAllRankedRacers returns.
		string order = string.Join (" ", RaceScene.instance.getAllRankedRacers ().Select (c => c.carName + "(lap " + c.getCurLap () + ")"));
		// Placeholders 9 and 10 appear out of order. Heading is the car's yaw in degrees. The
		// nitro bar value 0..1 is shown as a percentage. Cam is the horizontal distance with y
		// zeroed, so a camera at (0,5,0) and a car at (3,0,4) give 5.0m.
		return string.Format (CultureInfo.InvariantCulture, "lap {0} rank {1} speed {2} time {3} nitro {4:0} | {5} nos {6} heading {9:0} cam {10:0.0}m | order {7} | {8}",
			ui.lap.gameObject.activeInHierarchy ? ui.lap.text : "-", ui.rankIdx.text, ui.speed.text, ui.totalTime.text,
			ui.nitroBar.value * 100, car.state, car.nitroState, order, Shown (true), car.trans.eulerAngles.y,
			Vector3.Distance (Vector3.Scale (Camera.main.transform.position, new Vector3 (1, 0, 1)), Vector3.Scale (car.trans.position, new Vector3 (1, 0, 1))));
	}
}
