/*
 * Loads the race and checks that the countdown shows 3, 2, 1 and GO in order, and that every
 * ranked car is then released to run under physics.
 */
using UnityEngine;
using Xunit;

public class RaceStartTests
{
	[Fact]
	public void CountdownRunsThreeTwoOneGoThenReleasesEveryCar ()
	{
		Sim.Load ("Race");
		Transform countDown = Engine.Find ("GameCamera(Clone)/Countdown").transform;
		string seen = "";
		Sim.RunUntil (() => {
			foreach (string n in new[] { "3", "2", "1", "GO" }) {
				// A digit stays active for several frames, so the EndsWith check appends it only
				// once.
				if (countDown.Find (n).gameObject.activeSelf && !seen.EndsWith (n)) {
					seen += n;
				}
			}
			return Sim.Player.car.enabled;
		}, 8);
		Assert.Equal ("321GO", seen);
		Assert.Equal (4, RaceScene.instance.getAllRankedRacers ().Length);
		foreach (XCarController car in RaceScene.instance.getAllRankedRacers ()) {
			Assert.True (car.car.enabled);
			Assert.False (car.rigid.isKinematic);
			Assert.Equal (XCarController.CarState.Run, car.state);
		}
		Assert.True (Sim.RunUntil (() => Sim.Showing ("BaseUI"), 2), "the HUD never shows");
		Engine.Run (2);
		Assert.True (Sim.Player.currentSpeedKPH > 0);
		Assert.DoesNotContain (Sim.Log, l => l.StartsWith ("[exception]"));
	}
}
