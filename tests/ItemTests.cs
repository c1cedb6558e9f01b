using System.Linq;
using UnityEngine;
using Xunit;

// Item boxes, the player's items, AI items and PropManager/GameProp.
public class ItemTests
{
	static readonly string[] Items = { "Rocket", "Magnet", "SpeedUp", "Dynamite", "Bomb" };

	static string Buttons ()
	{
		return string.Join (" ", Items.Where (n => Sim.Showing ("BaseUI/PropBtn/" + n)));
	}

	static bool Flipped (XCarController car)
	{
		return Shows (car, "turnover");
	}

	static bool Shows (XCarController car, string animatorFlag)
	{
		return car.trans.Find ("Self").GetComponent<Animator> ().GetBool (animatorFlag);
	}

	// Puts a car at pos heading +Z (or along fwd) at speed m/s, as if it had driven there.
	static void Place (XCarController car, Vector3 pos, float speed, Vector3 fwd = default(Vector3))
	{
		fwd = fwd == Vector3.zero ? Vector3.forward : fwd;
		car.trans.position = pos;
		car.trans.rotation = Quaternion.LookRotation (fwd);
		car.runningForward = fwd;
		car.rigid.velocity = fwd * speed;
	}

	// Released from the grid, the player is held 3 s (until its rank counts) in the lane of the box
	// at x, the AI cars too just behind it when it leads, or going on ahead of it.
	static void StartInLane (int race, float x, bool leads)
	{
		Sim.StartRace ("Race", 0, race);
		Sim.RunUntil (() => {
			Place (Sim.Player, new Vector3 (x, 0, 14), 0);
			for (int i = 0; leads && i < RaceScene.instance.aiCarList.Count; i++) {
				Place (RaceScene.instance.aiCarList [i], new Vector3 (4 * i - 6, 0, 4), 0);
			}
			return false;
		}, 3);
	}

	[Fact]
	public void ABoxGivesThePickupSoundASecondOfRevealThenOneButtonAndNothingWhileItShows ()
	{
		Sim.StartRace ();
		Assert.True (Sim.RunUntil (() => Sim.Showing ("UI_PropGet"), 6), "the player's car never reaches a box");
		Assert.Contains ("[audio] sfx_get_prop", Sim.Log);
		Assert.Equal ("", Buttons ());
		Engine.Run (0.96f);
		Assert.True (Sim.Showing ("UI_PropGet"));
		Assert.True (Sim.RunUntil (() => !Sim.Showing ("UI_PropGet"), 0.1f));
		string held = Buttons ();
		Assert.Single (held.Split (' '), n => Items.Contains (n));

		// the SpeedUp box while the button shows: the box is used, but no reveal and no new button
		Sim.Log.Clear ();
		Place (Sim.Player, new Vector3 (-8, 0, 62), 20);
		Assert.True (Sim.RunUntil (() => Sim.Log.Contains ("[audio] sfx_get_prop"), 2), "the second box is never reached");
		Assert.False (Sim.Showing ("UI_PropGet"));
		Engine.Run (1.2f);
		Assert.Equal (held, Buttons ());
	}

	[Theory]
	[InlineData (0, 8, 4, "Magnet SpeedUp")]	// last through the Bomb box: rank 4 draws Magnet or SpeedUp, never the box's Bomb
	[InlineData (3, 8, 1, "Rocket")]			// Rocket_set: the Bomb box gives Rocket
	[InlineData (3, -4, 1, "Rocket")]			// a Magnet box too: the button is the item drawn, as the reveal shows
	public void TheItemFollowsTheRankOrTheRacesFixedItem (int race, float boxX, int rank, string allowed)
	{
		StartInLane (race, boxX, rank == 1);
		Assert.True (Sim.RunUntil (() => Sim.Showing ("UI_PropGet"), 8), "the box is never reached");
		Assert.Equal (rank, Sim.Player.rankIdx);
		Sprite revealed = Sim.Ui ("UI_PropGet/Plane/Getitem").GetComponent<UnityEngine.UI.Image> ().sprite;
		Assert.True (Sim.RunUntil (() => Buttons () != "", 1.1f));
		Assert.True (allowed.Split (' ').Contains (Buttons ()), Buttons ());
		Assert.Same (XGlobal.instance.propImgs [(int)System.Enum.Parse<PropType> (Buttons ())], revealed);
	}

	[Fact]
	public void TheRocketFliesToTheLockedCarAheadAndFlipsIt ()
	{
		StartInLane (3, 4, true);
		Assert.True (Sim.RunUntil (() => Sim.Showing ("BaseUI/PropBtn/Rocket"), 6));
		XCarController target = RaceScene.instance.aiCarList [0], player = Sim.Player;
		// three cars ahead in the cone: the nearest is locked
		float[] ahead = { 50, 70, 60 };
		for (int i = 0; i < 3; i++) {
			Place (RaceScene.instance.aiCarList [i], player.trans.position + player.trans.forward * ahead [i], player.currentSpeed, player.trans.forward);
		}
		Assert.True (Sim.RunUntil (() => Sim.Showing ("BaseUI/AimingTip"), 0.2f), "no lock on the car ahead");
		Assert.Equal (target.gameObject, player.trans.Find ("Self/rc/PropRsy/PropRsy").GetComponent<Aiming> ().Target);

		Engine.PressKey (KeyCode.S);
		Assert.True (Sim.RunUntil (() => Flipped (target), 2), "the locked car is never flipped");
		Assert.Contains ("[audio] sfx_rocket_blast", Sim.Log);
		Assert.Equal ("", Buttons ());
		Assert.False (Sim.Showing ("BaseUI/AimingTip"));
	}

	[Fact]
	public void WithNobodyAheadTheRocketFliesOnAndEndsAfterFourSeconds ()
	{
		StartInLane (3, 4, true);
		Assert.True (Sim.RunUntil (() => Sim.Showing ("BaseUI/PropBtn/Rocket"), 6));
		// fired past the first corner straight on north, the rocket's flight leaves the road before
		// it dips (on the road it would end on hitting it)
		Assert.True (Sim.RunUntil (() => Sim.Player.trans.position.z > 120, 3));
		Assert.False (Sim.Showing ("BaseUI/AimingTip"));
		Engine.PressKey (KeyCode.S);
		Engine.Step ();
		RocketProp rocket = Object.FindObjectOfType<RocketProp> ();
		Assert.True (rocket.active);
		Vector3 from = rocket.transform.position;
		Engine.Run (3.9f);
		Assert.True (rocket.active, "the rocket ends before 4 s");
		Assert.True (Vector3.Distance (from, rocket.transform.position) > 100);
		Assert.True (Sim.RunUntil (() => !rocket.active, 0.2f), "the rocket flies past 4 s");
		Assert.Contains ("[audio] sfx_rocket_blast", Sim.Log);
		Assert.DoesNotContain (RaceScene.instance.getAllRankedRacers (), Flipped);
	}

	[Fact]
	public void AnAiCarThroughABoxInARocketRaceLaunchesTheAutoAimedRocketThatFlipsTheCarAhead ()
	{
		Sim.StartRace ("Race", 0, 3);
		AIAutoAiming rocket = null;
		Assert.True (Sim.RunUntil (() => (rocket = Object.FindObjectOfType<AIAutoAiming> ()) != null, 6), "no AI car takes a rocket");
		XCarController owner = rocket.MainSelfCar.GetComponent<XCarController> (), player = Sim.Player;
		Assert.True (owner.isAI);
		Assert.True (owner.GetComponent<XAICar> ().InProp);
		Engine.Run (1.9f);
		Assert.True (rocket.StopAim);
		Engine.Run (0.2f);
		Assert.False (rocket.StopAim);	// aiming from 2 s, riding over its owner
		Assert.Equal (6, rocket.transform.position.y - owner.trans.position.y, 1);

		// the player's car keeps 35 m ahead of the owner, in the cone, and another AI car 45 m, until the
		// launch at 5 s: the nearest, the player, is the target; then it stops 12 m ahead (the rocket
		// flies 10 m a step: whether a step meets a car depends on the distance)
		XCarController other = RaceScene.instance.aiCarList.First (c => c != owner && c != RaceScene.instance.aiCarList [0]);
		Assert.True (Sim.RunUntil (() => {
			Place (player, owner.trans.position + owner.trans.forward * 35, owner.currentSpeed, owner.trans.forward);
			Place (other, owner.trans.position + owner.trans.forward * 45, owner.currentSpeed, owner.trans.forward);
			return rocket.NowFire;
		}, 3), "the rocket is never launched");
		Assert.False (owner.GetComponent<XAICar> ().InProp);
		Vector3 ahead = Vector3.Scale (owner.trans.forward, new Vector3 (1, 0, 1)).normalized;
		Vector3 stop = rocket.transform.position + ahead * 12 - Vector3.up * (rocket.transform.position.y - owner.trans.position.y);
		Assert.True (Sim.RunUntil (() => {
			Place (player, stop, 0, ahead);
			return Flipped (player);
		}, 1), "the car ahead is never flipped");
		Assert.Contains ("[audio] sfx_rocket_blast", Sim.Log);
		Sim.Log.Clear ();
		Engine.Run (0.5f);
		Assert.DoesNotContain ("[audio] sfx_rocket_blast", Sim.Log);	// once exploded it flies and blasts no more
	}

	// AI car 0 drives through the middle box in 3rd place (2nd: car 1 behind it, not ahead), the engine's
	// draws seeded each frame until it takes the box with the first seed whose first ten Random.Range (0, 10) draws suit
	static void ThroughTheMiddleBox (int rank, System.Func<int[], bool> suit)
	{
		Sim.StartRace ();
		XCarController owner = RaceScene.instance.aiCarList [0], far = RaceScene.instance.aiCarList [1], player = Sim.Player;
		int seed = 0;
		do {
			Random.InitState (++seed);
		} while (!suit (Enumerable.Range (0, 10).Select (i => Random.Range (0, 10)).ToArray ()));
		float z = 60;
		Assert.True (Sim.RunUntil (() => {
			Random.InitState (seed);
			Place (owner, new Vector3 (0, 0, z += 0.2f), 10);
			Place (player, new Vector3 (4, 0, 80), 0);
			Place (far, new Vector3 (-8, 0, rank == 3 ? 90 : 30), 0);
			Place (RaceScene.instance.aiCarList [2], new Vector3 (8, 0, 40), 0);
			return owner.GetComponent<XAICar> ().GetItProp;
		}, 4), "the AI car never takes the box");
		Assert.Equal (rank, owner.rankIdx);
	}

	[Fact]
	public void AnAiCarThroughABoxUsesTheItemOfItsOneDraw ()
	{
		// in 3rd place the draw is Rocket when its second Range is 3 or less; draws made again for
		// each item (the 5th to 8th Range) would give neither SpeedUp nor Rocket
		ThroughTheMiddleBox (3, d => d [1] <= 3 && (d [4] > 3 || d [5] <= 3) && d [7] > 3);
		AIAutoAiming rocket = Object.FindObjectOfType<AIAutoAiming> ();
		Assert.NotNull (rocket);
		Assert.Same (RaceScene.instance.aiCarList [0].trans, rocket.MainSelfCar);
	}

	[Fact]
	public void TheAiMagnetPullsItsOwnerToTheNearestCarInTheConeAndFlipsIt ()
	{
		// in 2nd place the draw is Magnet when its second Range is 3 or less
		ThroughTheMiddleBox (2, d => d [1] <= 3);
		XCarController owner = RaceScene.instance.aiCarList [0], other = RaceScene.instance.aiCarList [1], player = Sim.Player;
		AIautoAimingMagnet magnet = Object.FindObjectOfType<AIautoAimingMagnet> ();
		Assert.Same (owner.trans, magnet.MainSelfCar);
		// the player 35 m ahead of the owner and another AI car 45 m, in the cone while it aims (2 s to 2.5 s)
		Assert.True (Sim.RunUntil (() => {
			Place (player, owner.trans.position + owner.trans.forward * 35, owner.currentSpeed, owner.trans.forward);
			Place (other, owner.trans.position + owner.trans.forward * 45, owner.currentSpeed, owner.trans.forward);
			return magnet.NowFire;
		}, 3), "the magnet never pulls");
		Assert.True (Sim.RunUntil (() => Flipped (player), 1), "the nearest car is never flipped");
		Assert.False (Flipped (other));
	}

	[Fact]
	public void AiDynamiteSpinsTheCarsInRangeAndShowsThePlayersGanDianEffect ()
	{
		// a 3rd-placed AI car gets Dynamite from a box when RandomIdx keeps its first choice twice
		// (a draw over 3)
		ThroughTheMiddleBox (3, d => d [0] > 3 && d [1] > 3);
		XCarController owner = RaceScene.instance.aiCarList [0], far = RaceScene.instance.aiCarList [1], player = Sim.Player;
		GameObject vfx = owner.trans.Find ("Self/rc/Dynamite Red_vfx").gameObject;
		Assert.True (Sim.RunUntil (() => {
			Place (owner, new Vector3 (0, 0, 60), 0);
			Place (player, new Vector3 (4, 0, 64), 0);
			Place (far, new Vector3 (-8, 0, 90), 0);
			Place (RaceScene.instance.aiCarList [2], new Vector3 (8, 0, 100), 0);
			return vfx.activeSelf;
		}, 10), "the dynamite never goes off");
		Assert.True (Shows (player, "Rotate"));
		Assert.True (player.trans.Find ("Self/rc/Gan_dian_vfx").gameObject.activeSelf);
		Assert.False (Shows (far, "Rotate"));
		Assert.False (Shows (owner, "Rotate"));
	}

	[Fact]
	public void GamePropAndPropManagerCallsWorkOnTheScene ()
	{
		Sim.Load ("Race");
		Transform box = Engine.Find ("Track/PropBoxes").transform.GetChild (3);
		GameProp prop = box.GetComponent<GameProp> ();
		prop.effectParent = box.Find ("Effect");	// as set in the Inspector, before Start
		Engine.Step ();
		Assert.Equal (box.position, prop.originPos);
		prop.Disappear ();
		Assert.False (box.Find ("Meshes").gameObject.activeSelf);
		prop.Bomb ();
		Assert.Contains ("[audio] sfx_box_open", Sim.Log);
		Assert.True (box.Find ("Effect").gameObject.activeSelf);
		Engine.Run (1.2f);
		Assert.False (box.gameObject.activeSelf);
		box.position += Vector3.up;
		box.localScale = Vector3.one * 2;
		prop.Reset ();
		Assert.True (box.gameObject.activeSelf && box.Find ("Meshes").gameObject.activeSelf);
		Assert.False (box.Find ("Effect").gameObject.activeSelf);
		Assert.Equal (prop.originPos, box.position);
		Assert.Equal (Vector3.one, box.localScale);

		PropManager pm = PropManager.Instance;
		Assert.Same (pm.props [3], pm.GetPropByType (PropType.Rocket));
		Assert.Contains (pm.GetPropByType (PropType.Random), pm.props);
		XCarController player = Sim.Player;
		Assert.Same (player.poc, pm.GetPropOfCarFromCollider (player.trans.Find ("Self/Meshes")));
		Assert.Null (pm.GetPropOfCarFromCollider (box));
		// on the grid the player is at the back right: the car straight ahead is the nearest in a 30° cone
		XCarController ahead = RaceScene.instance.aiCarList.Single (c => c.trans.position.x > 0);
		Assert.True (pm.isFront (player.trans, ahead.trans));
		Assert.False (pm.isFront (ahead.trans, player.trans));
		Assert.Same (ahead, pm.GetFrontCar (player, 30));
		Assert.Null (pm.GetFrontCar (player, 0));
		// a car 20° off the player's heading is in a 60° cone, not in a 30° one
		ahead.trans.position = player.trans.position + Quaternion.Euler (0, 20, 0) * player.trans.forward * 10;
		Assert.Null (pm.GetFrontCar (player, 30));
		Assert.Same (ahead, pm.GetFrontCar (player, 60));
		Assert.Null (pm.GetFrontCar (ahead, 30));
	}
}
