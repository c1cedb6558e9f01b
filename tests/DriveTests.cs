/*
 * Drives the player's car with the touch buttons and checks lap counting, the rating dialog and
 * the saved results. It also checks that a stuck, sunk or airborne car is put back on the road
 * path, and covers the drift states, the two nitro stages and the steering limit. Helpers start a
 * right drift at the first corner and check the car's place and heading against XRoadSystem's
 * spline. Time advances only through Engine.Step, Engine.Run and Sim.RunUntil, and results are
 * read from XCarController, GameUI and the "[audio]" log lines.
 */
using System;
using UnityEngine;
using Xunit;
using State = XCarController.CarState;
using Nos = XCarController.NosState;

// A race driven with the touch buttons, drift and nitro, and the car put back on the track.
public class DriveTests
{
	static GameObject Btn (string name)
	{
		return Sim.Ui ("BaseUI/Control-Touch/" + name);
	}

	// The player's car on the first straight at the first corner, well over driftMinSpeed, then a right drift begun.
	static XCarController DriftIntoTheFirstCorner ()
	{
		Sim.StartRace ();
		XCarController p = Sim.Player;
		// z above 95 is taken as the end of the first straight; if it is not reached within 6 the
		// helper fails.
		Assert.True (Sim.RunUntil (() => p.trans.position.z > 95, 6));
		// The steer is held and stepped once before the brake tap, and the drift state is expected
		// right after that tap.
		Engine.PointerDown (Btn ("BtnR"));
		Engine.Step ();
		Sim.Press ("BtnBrakeL");
		Assert.Equal (State.Drift, p.state);
		return p;
	}

	// on the path (within a metre, on the road) and heading along it in the race direction
	static void AssertOnThePathFacingTheRace (XCarController p)
	{
		XRoadSystem road = XRoadSystem.instance;
		float t = road.getPassedTimeOnSpline (p.trans.position);
		Vector3 off = p.trans.position - road.getPositionOnSpline (t);
		Assert.InRange (off.y, -0.5f, 0.5f);
		off.y = 0;
		// Only the horizontal offset from the spline point at t counts here; the height was
		// checked separately just above.
		Assert.True (off.magnitude < 1, "off the path by " + off.magnitude);
		// A dot product above 0.99 keeps the heading within about 8 degrees of the spline's
		// forward direction.
		Assert.True (Vector3.Dot (p.trans.forward, road.getRotationOnSpline (t) * Vector3.forward) > 0.99f, "not facing the race direction");
	}

	[Fact]
	public void ARaceDrivenWithTheButtonsCountsTheLapsAndEndsInTheRating ()
	{
		Sim.StartRace ();
		XCarController p = Sim.Player;
		string laps = "";
		Assert.True (Sim.Drive (() => {
			// A lap label is added only when it differs from the last one recorded, so a full race
			// gives exactly " 1/2 2/2".
			if (Sim.Showing ("BaseUI") && !laps.EndsWith (GameUI.instance.lap.text)) {
				laps += " " + GameUI.instance.lap.text;
			}
			// Driving stops on the lap-1 stretch heading for node 0 with lap-detect entries
			// recorded, which the test treats as the last straight; Drive gives false if this is
			// not reached within 40.
			return p.getCurLap () == 1 && p.curTargetIdx == 0 && p.curLapDetectList.Count > 0;
		}, 40), "the last straight is never reached");
		// the buttons let go on the last straight: the car runs on to the line
		Assert.True (Sim.RunUntil (() => GameUI.levelComplete, 3), "the race never ends");
		Assert.Equal (" 1/2 2/2", laps);
		Assert.Equal (2, p.getCurLap ());
		Assert.Contains (Sim.Log, l => l == "[audio] sfx_finish_win" || l == "[audio] sfx_finish_lose");
		float time = p.totalRunTime;
		Assert.True (Sim.RunUntil (() => Sim.Showing ("RatingDlg"), 2), "no rating dialog");
		Assert.Equal (p.rankIdx.ToString (), GameUI.instance.ratingDlg.rankText.text);
		// The time is passed in whole milliseconds; for example, 65.4321 s becomes 65432.
		Assert.Equal (XUtils.Tools.convertToMinuteTime ((int)(time * 1000)), GameUI.instance.ratingDlg.timeText.text);
		// the car drives on under its XAICar; the race time has stopped
		Assert.IsType<XAICar> (p.car);
		Assert.True (p.car.enabled);
		Vector3 at = p.trans.position;
		Engine.Run (1);
		// After the finish the car must still cover more than 10 m in a second under its AI
		// controller, while totalRunTime stays frozen.
		Assert.True (Vector3.Distance (at, p.trans.position) > 10);
		Assert.Equal (time, p.totalRunTime);
		Assert.Equal (time, LocalDB.getLevelBestTime (0, 0));
		// Stars are 4 minus the place for places 1 to 3, so first gives 3 and third gives 1;
		// fourth gives 0.
		Assert.Equal (p.rankIdx <= 3 ? 4 - p.rankIdx : 0, LocalDB.getBigLevelStar (0));
		Assert.Equal ("00", LocalDB.lastPlaySubLv);
		Assert.DoesNotContain (Sim.Log, l => l.StartsWith ("[exception]"));
	}

	[Fact]
	public void ACarStuckBelowTheRoadOrTooLongInTheAirIsPutBackOnThePathAndFlashes ()
	{
		Sim.StartRace ();
		XCarController p = Sim.Player;
		GameObject meshes = p.trans.Find ("Self/Meshes").gameObject;
		Func<bool> flashing = () => meshes.layer == LayerMask.NameToLayer ("Flash");

		// stuck against a wall across its grid slot for over 1.2 s
		GameObject wall = new GameObject ("Wall");
		wall.transform.position = p.trans.position + new Vector3 (0, 1, 3);
		// The box is 3 wide, 2 high and 1 deep, centred 3 m ahead and 1 m up, so it spans from the
		// car's height to 2 m above it.
		wall.AddComponent<BoxCollider> ().size = new Vector3 (3, 2, 1);
		float start = Time.time;
		Assert.True (Sim.RunUntil (flashing, 3), "a stuck car is not reset");
		// The reset may come only after at least 1.2 s stuck against the wall.
		Assert.True (Time.time - start >= 1.2f);
		AssertOnThePathFacingTheRace (p);

		// below the road: back on the second straight at once
		Assert.True (Sim.RunUntil (() => !flashing (), 3), "the flash never ends");
		// This point is 3 m below the road on the second straight; one step should set the car
		// back at x near 60 with node 4 as its target.
		p.trans.position = new Vector3 (60, -3, 150);
		Engine.Step ();
		Assert.True (flashing ());
		AssertOnThePathFacingTheRace (p);
		Assert.InRange (p.trans.position.x, 59, 61);
		Assert.Equal (4, p.curTargetIdx);
		Assert.Contains (p.GetComponentsInChildren<Renderer> (), r => !r.enabled);

		// in the air over 3 s: the fly-time tip counts, then the car is put back
		Assert.True (Sim.RunUntil (() => !flashing (), 3), "the flash never ends");
		// Lifting the car 60 m keeps it airborne long enough for the fly-time tip at 1.5 s and a
		// reset only after more than 3 s.
		p.trans.position += Vector3.up * 60;
		start = Time.time;
		Engine.Run (1.5f);
		Assert.True (Sim.Showing ("BaseUI/FlyTimeTip"));
		Assert.EndsWith ("s", Sim.Ui ("BaseUI/FlyTimeTip/Lab").GetComponent<UnityEngine.UI.Text> ().text);
		Assert.True (Sim.RunUntil (flashing, 2), "a flying car is not reset");
		Assert.True (Time.time - start > 3);
		AssertOnThePathFacingTheRace (p);
	}

	[Fact]
	public void ADriftFillsTheNitroBarAndNitroBoostsAbovePlainTopSpeed ()
	{
		XCarController p = DriftIntoTheFirstCorner ();
		Assert.Contains ("[audio] car_skid", Sim.Log);
		Engine.Run (0.4f);
		Assert.Equal (State.Drift, p.state);
		Assert.InRange (p.carAngle, 20, 31);
		Assert.True (Sim.Showing ("BaseUI/DriftTip"));
		Assert.True (int.Parse (Sim.Ui ("BaseUI/DriftTip/Lab").GetComponent<UnityEngine.UI.Text> ().text) > 5);
		// The bar starts at 30 of 100, so a value above 0.305 shows the drift has filled it.
		Assert.True (GameUI.instance.nitroBar.value > 0.305f, "the bar stays at the 30 it starts with");
		Engine.PointerUp (Btn ("BtnR"));
		Engine.Step ();
		// Releasing the steer ends the drift in one step as DriftOver; plain Run follows, and the
		// drift tip stays for about a second more.
		Assert.Equal (State.DriftOver, p.state);
		Assert.True (Sim.RunUntil (() => p.state == State.Run, 2));
		Assert.True (Sim.Showing ("BaseUI/DriftTip"));
		Engine.Run (1.1f);
		Assert.False (Sim.Showing ("BaseUI/DriftTip"));

		Sim.Press ("BtnNitroL");
		Assert.Equal (Nos.Step1, p.nitroState);
		Assert.Contains ("[audio] car_jet1", Sim.Log);
		Assert.True (Sim.Showing ("BaseUI/Nos1_BG"));
		// A 5 km/h margin over topSpeedKPH shows the boost itself is pushing the car past plain
		// top speed.
		Assert.True (Sim.RunUntil (() => p.currentSpeedKPH > p.topSpeedKPH + 5, 3), "the boost never passes the plain top speed");
		Sim.Press ("BtnNitroR");
		Assert.Equal (Nos.Step2, p.nitroState);
		Assert.True (Sim.Showing ("BaseUI/PerfectNitroTip") && Sim.Showing ("BaseUI/Nos2_BG"));
		Assert.True (Sim.RunUntil (() => p.nitroState == Nos.None, 3), "the boost never runs out");
		Assert.True (GameUI.instance.nitroBar.value < 0.01f);
		Assert.Contains ("[audio] car_jet_stop", Sim.Log);
		Assert.False (Sim.Showing ("BaseUI/Nos2_BG"));
	}

	[Fact]
	public void ADriftUnderTheMinimumSpeedEndsAtOnce ()
	{
		Sim.StartRace ();
		XCarController p = Sim.Player;
		Assert.True (Sim.RunUntil (() => Sim.Showing ("BaseUI/Control-Touch"), 2));
		Engine.PointerDown (Btn ("BtnBrakeL"));
		Assert.True (Sim.RunUntil (() => p.currentSpeedKPH < 20, 2));
		Engine.PointerUp (Btn ("BtnBrakeL"));
		Engine.PointerDown (Btn ("BtnR"));
		Engine.Step ();
		Sim.Press ("BtnBrakeL");
		Assert.Equal (State.Drift, p.state);
		Engine.Step ();
		// The drift ends one step after it starts because the speed is under 20 km/h; the steer is
		// still held, so the release is not what ends it.
		Assert.Equal (State.DriftOver, p.state);
		Assert.True (Btn ("BtnR").GetComponent<XCarButtonInput> ().pressed);
	}

	[Fact]
	public void CounterSteeringReDriftsOnlyAboveHalfTheDriftAngle ()
	{
		XCarController p = DriftIntoTheFirstCorner ();
		Engine.Run (0.3f);
		// released: once the angle is under half, a counter-steer does not drift again
		Engine.PointerUp (Btn ("BtnR"));
		// The test uses 12 degrees as the point below half the drift angle, where a counter-steer
		// must not start a new drift.
		Assert.True (Sim.RunUntil (() => p.state == State.DriftOver && p.carAngleABS < 12, 1));
		Sim.Press ("BtnL");
		Assert.Equal (State.DriftOver, p.state);
		Assert.True (Sim.RunUntil (() => p.state == State.Run, 2));
		// a new drift, counter-steered at its full angle: a drift the other way
		Engine.PointerDown (Btn ("BtnR"));
		Engine.Step ();
		Sim.Press ("BtnBrakeL");
		Engine.Run (0.3f);
		Assert.Equal (State.Drift, p.state);
		Engine.PointerUp (Btn ("BtnR"));
		Engine.PointerDown (Btn ("BtnL"));
		Engine.Step ();
		// Counter-steering at the full angle first gives DriftOver for one step, then a drift to
		// the left.
		Assert.Equal (State.DriftOver, p.state);
		Engine.Step ();
		Assert.Equal (State.Drift, p.state);
		Assert.Equal (XCarController.SteerDirection.Left, p.driftDirection);
	}

	[Fact]
	public void ASteerAngleSetByResetPropertyLimitsTheSteering ()
	{
		Sim.StartRace ();
		XCarController p = Sim.Player;
		Assert.True (Sim.RunUntil (() => Sim.Showing ("BaseUI/Control-Touch"), 2));
		// A steer angle of 0 should stop any turning while the right button is held; less than 0.5
		// degrees of heading change is allowed.
		p.resetProperty (p.topSpeedKPH, p.maxAcceleration, 0);
		Engine.PointerDown (Btn ("BtnR"));
		Engine.Run (0.5f);
		Assert.True (Vector3.Angle (Vector3.forward, p.trans.forward) < 0.5f, "the car turns");
	}

	[Fact]
	public void BrakingCancelsTheBoostAtOnce ()
	{
		Sim.StartRace ();
		XCarController p = Sim.Player;
		Assert.True (Sim.RunUntil (() => Sim.Showing ("BaseUI/Control-Touch"), 2));
		Sim.Press ("BtnNitroL");
		Engine.Run (0.5f);
		Assert.Equal (Nos.Step1, p.nitroState);
		Engine.PointerDown (Btn ("BtnBrakeL"));
		// A single step with the brake held must cancel the boost, hide its background and keep
		// what is left of the bar.
		Engine.Step ();
		Assert.Equal (Nos.None, p.nitroState);
		Assert.False (p.nitroAccelerating);
		Assert.False (Sim.Showing ("BaseUI/Nos1_BG"));
		Assert.True (GameUI.instance.nitroBar.value > 0.2f);
	}
}
