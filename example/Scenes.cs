// The host's part: builds the scenes Unity would load from the game's scene files (the game ships
// none: objects, fields and button wiring as the editor would hold them; art is blank placeholders).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scenes are built in code and registered with the Engine under the names Program.Main loads. Each
/// builder creates its objects inactive, fills their fields, then activates them.
/// </summary>
public static class Scenes
{
	public static void Register ()
	{
		// Race and Guide share one builder and differ only in the guide trigger gates on the
		// track.
		Engine.RegisterScene ("Race", () => BuildRace (false));
		Engine.RegisterScene ("Guide", () => BuildRace (true));
		Engine.RegisterScene ("Garage", BuildGarage);
	}

	// ---- plain building blocks ----

	static GameObject Node (string name, Transform parent, Vector3 localPos = default(Vector3))
	{
		GameObject go = new GameObject (name);
		// worldPositionStays is false, so localPos is taken relative to the parent.
		go.transform.SetParent (parent, false);
		go.transform.localPosition = localPos;
		return go;
	}

	static GameObject Ui (string name, Transform parent, bool active = true)
	{
		// UI nodes carry a RectTransform from creation, which is why callers can cast their
		// transform to RectTransform.
		GameObject go = new GameObject (name, typeof(RectTransform));
		go.transform.SetParent (parent, false);
		go.SetActive (active);
		return go;
	}

	static Text Label (string name, Transform parent, string text = "", bool active = true)
	{
		Text t = Ui (name, parent, active).AddComponent<Text> ();
		t.text = text;
		return t;
	}

	static Button Btn (string name, Transform parent, UnityAction onClick, bool active = true)
	{
		Button b = Ui (name, parent, active).AddComponent<Button> ();
		// Buttons passed null get no listener. Their input comes from other components added to
		// them, such as XCarButtonInput.
		if (onClick != null) {
			b.onClick.AddListener (onClick);
		}
		return b;
	}

	static GameObject Root (string name)
	{
		GameObject go = new GameObject (name);
		// Roots start inactive, so components added to them do not get Awake until
		// SetActive(true). By then every field set afterwards is already in place.
		go.SetActive (false);
		return go;
	}

	static AudioClip Clip (string name)
	{
		return new AudioClip { name = name };
	}

	static Sprite Art (string name)
	{
		return new Sprite { name = name };
	}

	static GameObject SoundPrefab (string clip)
	{
		GameObject p = Engine.NewPrefab (clip);
		// A prefab named after its clip, carrying an AudioSource that plays a placeholder clip of
		// the same name.
		p.AddComponent<AudioSource> ().clip = Clip (clip);
		return p;
	}

	static AnimationCurve Curve (float v0, float v1)
	{
		// A straight line from v0 at time 0 to v1 at time 1. Curve(1, 0.3f) evaluates to 0.65 at
		// 0.5.
		return new AnimationCurve (new Keyframe (0, v0), new Keyframe (1, v1));
	}

	static MeshRenderer Mesh (string name, Transform parent, Vector3 localPos, Vector3 scale)
	{
		GameObject go = Node (name, parent, localPos);
		go.transform.localScale = scale;
		return go.AddComponent<MeshRenderer> ();
	}

	static BoxCollider Box (GameObject go, Vector3 center, Vector3 size, bool trigger)
	{
		BoxCollider c = go.AddComponent<BoxCollider> ();
		c.center = center;
		c.size = size;
		c.isTrigger = trigger;
		return c;
	}

	static ParticleSystem Fx (string name, Transform parent, bool active = true)
	{
		GameObject go = Node (name, parent);
		go.SetActive (active);
		return go.AddComponent<ParticleSystem> ();
	}

	// ---- shared singletons ----

	static void BuildGlobals ()
	{
		GameObject g = Root ("XGlobal");
		XGlobal global = g.AddComponent<XGlobal> ();
		global.propImgs = new[] { Art ("item_speedup"), Art ("item_magnet"), Art ("item_dynamite"), Art ("item_rocket"), Art ("item_bomb"), Art ("item_empty") };
		global.matchModeInfo = new[] { "Finish first after all laps.", "The last car is out every 20 seconds.", "Beat the clock alone." };
		global.vipSet = new XGlobal.VipSet[4];
		for (int i = 0; i < global.vipSet.Length; ++i) {
			// The four VIP levels get 50, 100, 150 and 200 extra diamonds.
			global.vipSet [i] = new XGlobal.VipSet { extraGetDiamond = 50 * (i + 1) };
		}
		g.SetActive (true);

		GameObject a = Root ("AudioPlayer");
		AudioPlayer audio = a.AddComponent<AudioPlayer> ();
		List<AudioClip> clips = new List<AudioClip> ();
		// One clip per GameSound name in enum order, then "sfx_tap" last, which the garage's
		// UITapSound components name.
		foreach (string n in Enum.GetNames (typeof(XGlobal.GameSound))) {
			clips.Add (Clip (n));
		}
		clips.Add (Clip ("sfx_tap"));
		audio.clips = clips.ToArray ();
		a.SetActive (true);

		GameObject p = Root ("XGamePrefabs");
		XGamePrefabs prefabs = p.AddComponent<XGamePrefabs> ();
		GameObject smoke = Engine.NewPrefab ("DriftSmoke");
		smoke.AddComponent<ParticleSystem> ().loop = true;
		prefabs.fxDriftSmoke = smoke;
		// The match list item prefab is held by the globals, so the garage builds its list rows
		// from it.
		prefabs.uiMatchListItem = MatchListItemPrefab ();
		p.SetActive (true);
	}

	// ---- the race scene ----

	public static readonly Vector3[] PathNodes = {
		new Vector3 (0, 0, 40), new Vector3 (0, 0, 100), new Vector3 (8.79f, 0, 121.21f), new Vector3 (30, 0, 130),
		new Vector3 (130, 0, 130), new Vector3 (151.21f, 0, 121.21f), new Vector3 (160, 0, 100), new Vector3 (160, 0, 0),
		new Vector3 (151.21f, 0, -21.21f), new Vector3 (130, 0, -30), new Vector3 (30, 0, -30), new Vector3 (8.79f, 0, -21.21f),
		new Vector3 (0, 0, 0)
	};

	/// <summary>
	/// Globals and resources come first, then props, track, cameras and HUD. The RaceScene root is
	/// activated last, when everything else in the scene is already active.
	/// </summary>
	static void BuildRace (bool guide)
	{
		BuildGlobals ();
		Engine.AddResource ("CarEffect", CarEffectPrefab ());
		Engine.AddResource ("GameCamera", GameCameraPrefab ());

		GameObject pm = Root ("PropManager");
		PropManager props = pm.AddComponent<PropManager> ();
		props.props = new PropData[5];
		// Per PropType index 0..4: time 3, 1, 1, 2 and 1.5. Every prop gets radiu 10.
		float[] times = { 3, 1, 1, 2, 1.5f };
		for (int i = 0; i < 5; ++i) {
			props.props [i] = new PropData { type = (PropType)i, time = times [i], radiu = 10 };
		}
		props.getClip = Clip ("sfx_box_open");
		props.Rocket = RocketPrefab ();
		props.Bomb = BombPrefab ();
		props.AutoAimRocket = AutoAimRocketPrefab ();
		props.AutoAimMagnet = Engine.NewPrefab ("AutoAimMagnet");
		props.AutoAimMagnet.AddComponent<AIautoAimingMagnet> ();
		props.AimingSound_ = SoundPrefab ("sfx_aiming");
		props.RocketBoSound_ = SoundPrefab ("sfx_rocket_blast");
		props.RocketInSkySound_ = SoundPrefab ("sfx_rocket_fly");
		props.MagnetSound_ = SoundPrefab ("sfx_magnet");
		props.GetPropSound_ = SoundPrefab ("sfx_get_prop");
		props.BomoClockSound_ = SoundPrefab ("sfx_bomb_clock");
		props.BomoBoSound_ = SoundPrefab ("sfx_bombobo_blast");
		props.DynamiteSound_ = SoundPrefab ("sfx_dynamite");
		props.HitSoundEf_ = SoundPrefab ("sfx_hit");
		pm.SetActive (true);

		BuildTrack (guide);

		GameObject cam = Root ("MainCamera");
		// The MainCamera tag makes this the camera Camera.main returns, which HudReader.Status
		// measures against.
		cam.tag = "MainCamera";
		cam.AddComponent<Camera> ();
		XCarCamera carCam = cam.AddComponent<XCarCamera> ();
		GameObject finishFx = Engine.NewPrefab ("FinishFx");
		finishFx.AddComponent<ParticleSystem> ();
		carCam.completeFx = new[] { finishFx.transform };
		cam.SetActive (true);
		GameObject mapCam = Root ("MapCamera");
		mapCam.AddComponent<Camera> ();
		mapCam.SetActive (true);

		BuildGameUI ();

		GameObject rs = Root ("RaceScene");
		RaceScene race = rs.AddComponent<RaceScene> ();
		race.playerCarPrefab = CarPrefab (false);
		race.aiCarPrefab = CarPrefab (true);
		race.cubemaps = new Texture[] { new Texture2D (1, 1) { name = "cubemap" } };
		race.mapCam = mapCam;
		race.startCamPoints = new Transform[3];
		for (int i = 0; i < 3; ++i) {
			// The three start camera points are (-6,4,10), (0,4,22) and (6,4,34), each turned to
			// look at (0,0,30).
			Transform p = Node ("StartCam" + i, rs.transform, new Vector3 (i * 6 - 6, 4, 10 + 12 * i)).transform;
			p.LookAt (new Vector3 (0, 0, 30));
			race.startCamPoints [i] = p;
		}
		rs.SetActive (true);
	}

	static void BuildTrack (bool guide)
	{
		GameObject track = Root ("Track");
		XRoadSystem road = track.AddComponent<XRoadSystem> ();
		Transform nodes = Node ("PathNodes", track.transform).transform;
		// PathNodes form a closed loop spanning x 0..160 and z -30..130, with corners rounded at
		// radius 30. For example, (8.79, 121.21) lies 30 from the corner centre (30, 100) at 45°.
		// The last node, (0,0,0), leads back to the first at (0,0,40).
		road.pathNodes = new Transform[PathNodes.Length];
		for (int i = 0; i < PathNodes.Length; ++i) {
			road.pathNodes [i] = Node ("Node" + i, nodes, PathNodes [i]).transform;
		}
		GameObject roadObj = Node ("Road", track.transform);
		roadObj.tag = "Road";
		GameObject ground = Node ("Ground", roadObj.transform);
		ground.layer = LayerMask.NameToLayer ("Road");
		// The ground box is 400 by 400, centred at (80, -0.5, 50), with its top face at y = 0. It
		// spans x -120..280 and z -150..250, which covers the whole path.
		Box (ground, new Vector3 (80, -0.5f, 50), new Vector3 (400, 1, 400), false);
		ground.AddComponent<MeshRenderer> ();

		// a row of item boxes across the first straight, one per TablePropType but BombBobo
		Transform boxes = Node ("PropBoxes", track.transform).transform;
		for (int i = 0; i < 5; ++i) {
			// The boxes sit at x -8, -4, 0, 4 and 8, at z 70. Box i gets PropType i and
			// TablePropType i, so the two enums are paired by index.
			GameObject box = Node ("InterrogationMark Gold", boxes, new Vector3 (-8 + 4 * i, 0, 70));
			Mesh ("Meshes", box.transform, new Vector3 (0, 1, 0), Vector3.one);
			GameObject effect = Node ("Effect", box.transform);
			effect.AddComponent<ParticleSystem> ();
			GameProp gameProp = box.AddComponent<GameProp> ();
			gameProp.type = (PropType)i;
			gameProp.collider = Box (box, new Vector3 (0, 1, 0), new Vector3 (2, 2, 2), true);
			box.AddComponent<TablePropTrigger> ().proptype = (TablePropType)i;
		}
		// the BombBobo hazard on the second straight
		GameObject bobo = Node ("BombBobo", track.transform, new Vector3 (80, 0, 130));
		GameObject hazard = Node ("BombBoboTrigger", bobo.transform);
		Box (hazard, new Vector3 (0, 1, 0), new Vector3 (3, 2, 3), true);
		TablePropTrigger trigger = hazard.AddComponent<TablePropTrigger> ();
		trigger.proptype = TablePropType.BombBobo;
		// The hazard's visible mesh is SELFITEM, and its effect starts hidden.
		trigger.SELFITEM = Mesh ("Bobo", hazard.transform, new Vector3 (0, 1, 0), Vector3.one).gameObject;
		trigger.Effect = Fx ("Effect", hazard.transform, false).gameObject;

		if (guide) {
			Transform items = Node ("GuideItems", track.transform).transform;
			GuideItem.GuideType[] types = { GuideItem.GuideType.Direction, GuideItem.GuideType.Nitro1, GuideItem.GuideType.Nitro2,
				GuideItem.GuideType.Brake, GuideItem.GuideType.Drift, GuideItem.GuideType.GuideEnd };
			// Direction sits on the first straight, Nitro1 and Nitro2 on the top straight, Brake
			// and Drift on the right straight, and GuideEnd on the bottom straight.
			Vector3[] places = { new Vector3 (0, 0, 85), new Vector3 (50, 0, 130), new Vector3 (100, 0, 130),
				new Vector3 (160, 0, 70), new Vector3 (160, 0, 20), new Vector3 (80, 0, -30) };
			for (int i = 0; i < types.Length; ++i) {
				GameObject item = Node ("Guide" + types [i], items, places [i]);
				// && binds tighter than ||, so items 0, 3 and 4 get boxes 40 wide in x to span
				// straights running along z. Items 1, 2 and 5 get boxes 40 long in z to span
				// straights running along x.
				Box (item, new Vector3 (0, 1, 0), i == 0 || i > 2 && i < 5 ? new Vector3 (40, 4, 2) : new Vector3 (2, 4, 40), true);
				item.AddComponent<GuideItem> ().guideType = types [i];
			}
		}
		track.SetActive (true);
	}

	static GameObject CarPrefab (bool ai)
	{
		GameObject car = Engine.NewPrefab (ai ? "AICar" : "PlayerCar");
		car.tag = "Vehicle";
		Transform t = car.transform;
		car.AddComponent<Rigidbody> ().mass = 1000;
		XCarController ctrl = car.AddComponent<XCarController> ();
		PropOfCar poc = car.AddComponent<PropOfCar> ();
		// The player car carries both XCar and XAICar, the AI car only XAICar, and all of these
		// start disabled.
		if (!ai) {
			car.AddComponent<XCar> ().enabled = false;
		}
		car.AddComponent<XAICar> ().enabled = false;

		ctrl.isAI = ai;
		ctrl.topSpeedKPH = ai ? 140 : 150;
		ctrl.maxAcceleration = 12;
		ctrl.poc = poc;
		ctrl.torqueCurve = Curve (1, 0.3f);
		ctrl.steerLimitCurve = Curve (1, 0.25f);
		ctrl.driftAngularCurve = Curve (1, 1);
		ctrl.driftAngularSpeedCurve = Curve (1, 0.3f);
		ctrl.driftAngularSpeed = 600;	// the body turns into the drift faster than the car's path turns
		ctrl.engineClip = Clip ("car_engine");
		ctrl.skidClip = Clip ("car_skid");
		ctrl.impactClip = Clip ("car_impact");
		ctrl.jet1Clip = Clip ("car_jet1");
		ctrl.jet2Clip = Clip ("car_jet2");
		ctrl.touchGroundClip = Clip ("car_touch_ground");
		ctrl.jetStopClip = Clip ("car_jet_stop");

		// HudReader reads this structure by path: Self's Animator bools, the layer of Self/Meshes,
		// and the "Dynamite Red_vfx" and "Gan_dian_vfx" nodes under Self/rc. Renaming any of them
		// breaks the flag readout.
		GameObject self = Node ("Self", t);
		self.AddComponent<Animator> ();
		self.AddComponent<XcarAniStateMan> ();
		GameObject meshes = Node ("Meshes", self.transform);
		meshes.tag = "Vehicle";
		meshes.layer = LayerMask.NameToLayer ("Vehicle");
		// The car's solid collider is 1.8 wide, 1 high and 4 long, with its centre 0.5 up.
		Box (meshes, new Vector3 (0, 0.5f, 0), new Vector3 (1.8f, 1, 4), false);
		ctrl.bodyRenderer = Mesh ("Body", self.transform, new Vector3 (0, 0.6f, 0), new Vector3 (1.8f, 0.8f, 4));
		ctrl.glassRenderer = Mesh ("Glass", self.transform, new Vector3 (0, 1.1f, -0.3f), new Vector3 (1.5f, 0.4f, 1.6f));
		Transform rc = Node ("rc", self.transform).transform;
		// A PropRsy node nested inside another PropRsy 2 above the rc node; only the inner one
		// gets Aiming.
		Node ("PropRsy", Node ("PropRsy", rc, new Vector3 (0, 2, 0)).transform).AddComponent<Aiming> ();
		GameObject magnet = Node ("Magnet Red_vfx", rc);
		magnet.AddComponent<LineRenderer> ();
		Node ("Magnet Red 02", magnet.transform).AddComponent<LineRenderer> ();
		Node ("Glow01", magnet.transform);
		Node ("Glow02", magnet.transform);
		magnet.SetActive (false);
		Node ("Dynamite Red_vfx", rc).SetActive (false);
		Node ("Gan_dian_vfx", rc).SetActive (false);
		Node ("tianxian_skin", Node ("airwire", self.transform, new Vector3 (0.6f, 1.2f, -1.8f)).transform).AddComponent<Animator> ();

		ctrl.frontRotateCenter = Node ("FrontCenter", t, new Vector3 (0, 0.35f, 1.3f)).transform;
		ctrl.backRotateCenter = Node ("BackCenter", t, new Vector3 (0, 0.35f, -1.3f)).transform;
		ctrl.COM = Node ("COM", t, new Vector3 (0, 0.3f, 0)).transform;
		// The wheels sit at ±0.8 across and ±1.3 along the car, the same fore and aft points as
		// FrontCenter and BackCenter.
		Vector3[] wheelPos = { new Vector3 (-0.8f, 0.35f, 1.3f), new Vector3 (0.8f, 0.35f, 1.3f), new Vector3 (-0.8f, 0.35f, -1.3f), new Vector3 (0.8f, 0.35f, -1.3f) };
		string[] wheelName = { "FL", "FR", "RL", "RR" };
		Transform[] wheels = new Transform[4];
		XWheelSuspension[] suspensions = new XWheelSuspension[4];
		for (int i = 0; i < 4; ++i) {
			wheels [i] = Mesh ("Wheel" + wheelName [i], t, wheelPos [i], new Vector3 (0.3f, 0.7f, 0.7f)).transform;
			suspensions [i] = Node ("Suspension" + wheelName [i], t, wheelPos [i]).AddComponent<XWheelSuspension> ();
		}
		ctrl.wheelFL = wheels [0];
		ctrl.wheelFR = wheels [1];
		ctrl.wheelRL = wheels [2];
		ctrl.wheelRR = wheels [3];
		ctrl.suspensionFL = suspensions [0];
		ctrl.suspensionFR = suspensions [1];
		ctrl.suspensionRL = suspensions [2];
		ctrl.suspensionRR = suspensions [3];
		ctrl.nightLightL = Node ("NightLightL", t).AddComponent<LensFlare> ();
		ctrl.nightLightR = Node ("NightLightR", t).AddComponent<LensFlare> ();
		ctrl.brakeLightL = Node ("BrakeLightL", t).AddComponent<LensFlare> ();
		ctrl.brakeLightR = Node ("BrakeLightR", t).AddComponent<LensFlare> ();
		ctrl.frontLightL = Node ("FrontLightL", t).AddComponent<Light> ();
		ctrl.frontLightR = Node ("FrontLightR", t).AddComponent<Light> ();
		ctrl.fastSpeedFx = Node ("FastSpeedFx", t);
		// The nitro effect points sit at z -2.1, just behind the 4-long body, whose rear is at -2.
		ctrl.fxRunNitro = new[] { Node ("RunNitro", t, new Vector3 (0, 0.4f, -2.1f)).transform };
		ctrl.fxAccNitro1 = new[] { Node ("AccNitro1", t, new Vector3 (0, 0.4f, -2.1f)).transform };
		ctrl.fxAccNitro2 = new[] { Node ("AccNitro2", t, new Vector3 (0, 0.4f, -2.1f)).transform };
		poc.bombClip = Clip ("car_bomb_hit");
		poc.rocketClip = Clip ("car_rocket_hit");
		// Bombs spawn 4 behind the car at ground height. Rockets spawn 2.5 up and 3 ahead.
		poc.bombSpawnLocalPos = Node ("BombSpawn", t, new Vector3 (0, 0.2f, -4)).transform;
		poc.rocketSpawnLocalPos = Node ("RocketSpawn", t, new Vector3 (0, 2.5f, 3)).transform;
		return car;
	}

	static GameObject CarEffectPrefab ()
	{
		GameObject fx = Engine.NewPrefab ("CarEffect");
		Fx ("NitroBlue", fx.transform);
		Fx ("NitroYellow", fx.transform);
		return fx;
	}

	static GameObject GameCameraPrefab ()
	{
		GameObject cam = Engine.NewPrefab ("GameCamera");
		cam.AddComponent<Camera> ();
		// HudReader finds "Countdown" by name and lists its active children. The 3, 2, 1 and GO
		// children are created active.
		Transform countDown = Node ("Countdown", cam.transform).transform;
		foreach (string n in new[] { "3", "2", "1", "GO" }) {
			Node (n, countDown);
		}
		Transform fxPos = Node ("FxPos", cam.transform).transform;
		Node ("FxL", fxPos, new Vector3 (-3, 0, 5));
		Node ("FxR", fxPos, new Vector3 (3, 0, 5));
		fxPos.gameObject.SetActive (false);
		return cam;
	}

	// a rocket body: no gravity, a trigger box, its mesh "Body" and a hidden "Effect" with the blast "fire"
	static GameObject RocketBody (string name)
	{
		GameObject go = Engine.NewPrefab (name);
		// The mesh is named "Body" and the effect "Effect" because RocketPrefab and
		// AutoAimRocketPrefab look both up by those names.
		go.AddComponent<Rigidbody> ().useGravity = false;
		Box (go, Vector3.zero, new Vector3 (0.6f, 0.6f, 1.5f), true);
		Mesh ("Body", go.transform, Vector3.zero, new Vector3 (0.4f, 0.4f, 1.5f));
		GameObject effect = Node ("Effect", go.transform);
		Fx ("fire", effect.transform);
		effect.SetActive (false);
		return go;
	}

	static GameObject RocketPrefab ()
	{
		GameObject go = RocketBody ("Rocket");
		RocketProp rocket = go.AddComponent<RocketProp> ();
		rocket.bodyRender = go.transform.Find ("Body").GetComponent<MeshRenderer> ();
		rocket.Effect = go.transform.Find ("Effect").gameObject;
		return go;
	}

	static GameObject BombPrefab ()
	{
		GameObject go = Engine.NewPrefab ("Bomb");
		go.AddComponent<Rigidbody> ();
		// The inner Body is a solid box on the Prop layer. The outer 2 by 1 by 2 box on the root
		// is the bomb's trigger.
		Box (Node ("Body", go.transform), new Vector3 (0, 0.4f, 0), new Vector3 (0.8f, 0.8f, 0.8f), false).gameObject.layer = LayerMask.NameToLayer ("Prop");
		BombProp bomb = go.AddComponent<BombProp> ();
		bomb.collider = Box (go, new Vector3 (0, 0.5f, 0), new Vector3 (2, 1, 2), true);
		bomb.bodyRender = go.transform.Find ("Body").gameObject.AddComponent<MeshRenderer> ();
		bomb.particle = Fx ("Blast", go.transform);
		return go;
	}

	static GameObject AutoAimRocketPrefab ()
	{
		GameObject go = RocketBody ("AutoAimRocket");
		AIAutoAiming aim = go.AddComponent<AIAutoAiming> ();
		// The auto-aim rocket's self is a new empty child, and its Body mesh starts hidden.
		aim.self = Node ("Rocket", go.transform);
		aim.bodyRender = go.transform.Find ("Body").GetComponent<MeshRenderer> ();
		aim.bodyRender.enabled = false;
		aim.Effect = go.transform.Find ("Effect").gameObject;
		return go;
	}

	// ---- the race HUD ----

	static void BuildGameUI ()
	{
		GameObject root = Root ("GameUI");
		// The HUD canvas is sized 1280 by 720.
		root.AddComponent<RectTransform> ().sizeDelta = new Vector2 (1280, 720);
		root.AddComponent<Canvas> ();
		GameUI ui = root.AddComponent<GameUI> ();
		Transform r = root.transform;
		Ui ("BgMask", r).AddComponent<Image> ();

		// HudReader reports BaseUI's active state as "HUD". Its child names must match the
		// BaseUI/... paths in HudReader.RaceShown.
		Transform b = Ui ("BaseUI", r).transform;
		ui.baseUI = b;
		Ui ("BG", b);
		Ui ("Nos1_BG", b, false);
		Ui ("Nos2_BG", b, false);
		Transform dyn = Ui ("DynamicUI", b).transform;
		Transform title = Ui ("TitleCenter", dyn).transform;
		ui.lap = Label ("Lap", title);
		ui.rank = Label ("Rank", title);
		ui.rankIdx = Label ("RankIdx", dyn);
		ui.speed = Label ("Speed", dyn);
		ui.totalTime = Label ("TotalTime", dyn);
		ui.bestTime = Label ("BestTime", dyn);
		ui.nitroBar = Ui ("NitroBar", dyn).AddComponent<Slider> ();
		ui.rankTip = Label ("RankTip", b, "", false);
		ui.reverseDirTip = Ui ("ReverseDirTip", b, false).transform;
		ui.frontCarTip = (RectTransform)Ui ("FrontCarTip", b, false).transform;
		Label ("Name", ui.frontCarTip);
		ui.frontCarDis = Label ("Dis", ui.frontCarTip);
		ui.vsCarTip = Ui ("VsCarTip", b, false).transform;
		ui.vsCarDis = Label ("Dis", ui.vsCarTip);
		ui.driftTip = (RectTransform)Ui ("DriftTip", b, false).transform;
		ui.driftTip.anchoredPosition = new Vector2 (0, 200);
		Label ("Lab", ui.driftTip);
		ui.flyTimeTip = (RectTransform)Ui ("FlyTimeTip", b, false).transform;
		ui.flyTimeTip.anchoredPosition = new Vector2 (0, 200);
		Label ("Lab", ui.flyTimeTip);
		foreach (string n in new[] { "PerfectNitroTip", "CityBreakTip", "SafeDriveTip", "BrushPastTip" }) {
			Ui (n, b, false);
		}

		Transform touch = Ui ("Control-Touch", b).transform;
		foreach (string n in new[] { "BtnL", "BtnR", "BtnBrakeL", "BtnNitroL" }) {
			Btn (n, touch, null).gameObject.AddComponent<XCarButtonInput> ();
		}
		// the right-hand brake and nitro press their left-hand twin, whose input the car reads
		foreach (string n in new[] { "BtnBrakeR", "BtnNitroR" }) {
			// The twin is found by name: "BtnBrakeR".TrimEnd('R') + "L" gives "BtnBrakeL". The L
			// buttons must therefore already exist, which the loop above ensures.
			Btn (n, touch, null).gameObject.AddComponent<TwinButton> ().twin = touch.Find (n.TrimEnd ('R') + "L").GetComponent<XCarButtonInput> ();
		}
		Transform tilt = Ui ("Control-Tilt", b).transform;
		// Tilt steering halves are plain UI nodes with XCarInput, -1 for left and 1 for right, and
		// no Button.
		Ui ("BtnL", tilt).AddComponent<XCarInput> ().tiltSide = -1;
		Ui ("BtnR", tilt).AddComponent<XCarInput> ().tiltSide = 1;
		foreach (string n in new[] { "BtnBrakeR", "BtnNitroL" }) {
			Btn (n, tilt, null).gameObject.AddComponent<XCarButtonInput> ();
		}
		Transform option = Ui ("Control-Option", b, false).transform;
		foreach (string n in new[] { "Tilt", "Touch", }) {
			Button btn = Btn (n, option, null);
			// btn is declared inside the loop, so each listener passes its own button's object to
			// GameUI.onClick.
			btn.onClick.AddListener (() => ui.onClick (btn.gameObject));
		}
		foreach (string n in new[] { "BtnPause", "BtnCamera", "BtnControl" }) {
			Button btn = Btn (n, b, null);
			btn.onClick.AddListener (() => ui.onClick (btn.gameObject));
		}
		Ui ("GuideHandL", b);
		Ui ("GuideHandR", b);
		Transform guideTips = Ui ("GuideTips", b).transform;
		// the tip of each step, naming the button(s) it highlights
		string[][] tipTexts = {
			new[] { "steer: BtnL/BtnR", "nitro: BtnNitroL/R", "nitro again: BtnNitroL/R", "brake: BtnBrakeL/R", "drift: BtnL + BtnBrakeR" },
			new[] { "steer: tilt", "nitro: BtnNitroL", "nitro again: BtnNitroL", "brake: BtnBrakeR", "drift: tilt + BtnBrakeR" }
		};
		foreach (string mode in new[] { "Touch", "Tilt" }) {
			Transform m = Ui (mode, guideTips).transform;
			string[] names = { "Direction", "Nitro1", "Nitro2", "Brake", "Drift" };
			for (int i = 0; i < names.Length; ++i) {
				Label (names [i], m, tipTexts [mode == "Touch" ? 0 : 1] [i]);
			}
		}
		// The elimination timer label starts at "20", matching the 20 seconds in the elimination
		// mode's description.
		Label ("Time", Ui ("EliminationTimer", b).transform, "20");
		Label ("Lab", Ui ("Tip", Ui ("EliminationTip", b).transform).transform);
		Transform timeTrial = Ui ("TimeTrial", b).transform;
		foreach (string n in new[] { "Lab-1st", "Lab-2nd", "Lab-3rd" }) {
			Label (n, timeTrial);
		}
		Transform propBtn = Ui ("PropBtn", b).transform;
		ui.PropBtn = propBtn.gameObject;
		// The five prop buttons start hidden and call the matching GameUI handlers when clicked.
		Btn ("Rocket", propBtn, ui.Btn_Rocket, false);
		Btn ("Magnet", propBtn, ui.Btn_Magnet, false);
		Btn ("SpeedUp", propBtn, ui.Btn_SpeedUp, false);
		Btn ("Dynamite", propBtn, ui.Btn_Dynamite, false);
		Btn ("Bomb", propBtn, ui.Btn_Bomb, false);
		ui.AimingTip = (RectTransform)Ui ("AimingTip", b, false).transform;

		ui.moneyPanel = Ui ("MoneyPanel", r, false).transform;
		Transform diamond = Ui ("BG-diamond", ui.moneyPanel).transform;
		Label ("Lab-Money", diamond);
		Label ("Lab-Diamond", diamond);
		ui.waitMask = Ui ("WaitMask", r, false);
		ui.UI_PropGet = Ui ("UI_PropGet", r, false);
		ui.UI_PropGet.AddComponent<Animator> ();
		Ui ("Getitem", Ui ("Plane", ui.UI_PropGet.transform).transform).AddComponent<Image> ();

		// PauseDlg, RatingDlg, RaceOverDlg and MaintainDlg are created active. The dialogs after
		// them start inactive. All are added while the GameUI root is still inactive.
		ui.pauseDlg = Ui ("PauseDlg", r).AddComponent<PauseDlg> ();
		Btn ("BtnResume", ui.pauseDlg.transform, ui.pauseDlg.onResume);
		Btn ("BtnRestart", ui.pauseDlg.transform, ui.pauseDlg.onRestart);
		Btn ("BtnGarage", ui.pauseDlg.transform, ui.pauseDlg.onGarage);
		ui.ratingDlg = Ui ("RatingDlg", r).AddComponent<RatingDlg> ();
		ui.ratingDlg.rankText = Label ("Rank", ui.ratingDlg.transform);
		ui.ratingDlg.timeText = Label ("Time", ui.ratingDlg.transform);
		Btn ("BtnGarage", ui.ratingDlg.transform, ui.ratingDlg.onGarage);
		ui.raceOverDlg = Ui ("RaceOverDlg", r).AddComponent<RaceOverDlg> ();
		ui.maintainDlg = Ui ("MaintainDlg", r).AddComponent<MaintainDlg> ();
		ui.upgradeCarDlg = Ui ("UpgradeCarDlg", r, false).AddComponent<UpgradeCarDlg> ();
		ui.innerShop = Ui ("InnerShop", r, false).AddComponent<InnerShop> ();
		ui.rankDlg = Ui ("RankDlg", r, false).AddComponent<RankDlg> ();
		ui.rankDlg.rankInfo = Label ("Info", ui.rankDlg.transform);
		ui.changeNameDlg = Ui ("ChangeNameDlg", r, false).AddComponent<ChangeNameDlg> ();
		// Activating the root last wakes GameUI and every dialog with their references already
		// assigned.
		root.SetActive (true);
	}

	// ---- the garage's race selection screen ----

	static GameObject MatchListItemPrefab ()
	{
		GameObject go = Engine.NewPrefab ("UIMatchListItem");
		go.AddComponent<RectTransform> ();
		UIMatchListItem item = go.AddComponent<UIMatchListItem> ();
		item.toggle = go.AddComponent<Toggle> ();
		item.matchType = Label ("MatchType", go.transform);
		item.fieldName = Label ("FieldName", go.transform);
		item.lockObj = Ui ("Lock", go.transform);
		item.lockStarNum = Label ("StarNum", item.lockObj.transform);
		// The "Selected" marker of each list item starts hidden.
		item.selectedObj = Ui ("Selected", go.transform, false);
		return go;
	}

	static void BuildGarage ()
	{
		BuildGlobals ();
		foreach (XGameConfigs.MatchLevel level in XGameConfigs.instance.matchLevels) {
			foreach (XGameConfigs.Match match in level.matches) {
				// Each match in the configs gets a placeholder texture under "RaceFieldTextures/"
				// plus its showSceneName, registered before the selection screen is built.
				Engine.AddResource ("RaceFieldTextures/" + match.showSceneName, new Texture2D (1, 1) { name = match.showSceneName });
			}
		}
		GameObject root = Root ("Garage");
		root.AddComponent<RectTransform> ().sizeDelta = new Vector2 (1280, 720);
		root.AddComponent<Canvas> ();
		Transform select = Ui ("SelectMatch", root.transform).transform;
		UISelectMatch ui = select.gameObject.AddComponent<UISelectMatch> ();

		Transform title = Ui ("Title", select).transform;
		ui.uiLevelName = Label ("Name", title);
		Label ("Lab-StarCount", Ui ("BG", title).transform);
		Transform panel = Ui ("Panel", select).transform;
		panel.gameObject.AddComponent<Animator> ();
		// Btn-RaceNow gets an Image, whose material shader HudReader reports alongside the
		// button's interactable state.
		GameObject raceNow = Btn ("Btn-RaceNow", panel, null).gameObject;
		raceNow.AddComponent<Image> ();
		raceNow.AddComponent<Animator> ();
		raceNow.AddComponent<UITapSound> ().tapSoundName = "sfx_tap";
		ui.uiFieldName = Label ("FieldName", panel);
		ui.modeInfo = Label ("ModeInfo", panel);
		ui.bestTime = Label ("BestTime", panel);
		ui.limitCarInfo = Label ("LimitCar", panel);
		ui.uiPicture = Ui ("Picture", panel).AddComponent<RawImage> ();
		// The picture's fade component starts disabled.
		ui.uiPicture.gameObject.AddComponent<UIFadeImage> ().enabled = false;
		ui.uiBG = Ui ("BG", panel).AddComponent<RawImage> ();

		GameObject list = Ui ("MatchList", select);
		ui.uiMatchListScrollView = list.AddComponent<ScrollRect> ();
		ui.uiMatchItemRoot = (RectTransform)Ui ("Items", list.transform).transform;
		ui.uiMatchItemRoot.sizeDelta = new Vector2 (400, 600);
		ui.uiMatchItemRoot.gameObject.AddComponent<ToggleGroup> ();
		Transform pages = Ui ("Pages", select).transform;
		ui.pageIcons = new[] { Ui ("Page0", pages).AddComponent<Image> (), Ui ("Page1", pages).AddComponent<Image> () };

		Transform unlockBG = Ui ("BG", Ui ("Unlock", select).transform).transform;
		Label ("StarNum", unlockBG);
		Label ("MoneyNum", unlockBG);
		// The Unlock panel's close button calls UISelectMatch.onClose and plays "sfx_tap", the
		// clip added last to the AudioPlayer.
		Btn ("BtnClose", unlockBG, ui.onClose).gameObject.AddComponent<UITapSound> ().tapSoundName = "sfx_tap";
		root.SetActive (true);
		// show is called only after the root is active, so UISelectMatch has already woken with
		// all its fields set.
		ui.show ();
	}
}

// Scene wiring: a press on this button is a press on its twin, which it makes pressable when this one is.
public class TwinButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	/// <summary>
	/// The left-hand button whose input this one drives.
	/// </summary>
	public XCarButtonInput twin;

	public void OnPointerDown (PointerEventData eventData)
	{
		// The down is forwarded only while this button is interactable. The twin is made
		// interactable first so it accepts the press.
		if (GetComponent<Button> ().interactable) {
			twin.GetComponent<Button> ().interactable = true;
			twin.OnPointerDown (eventData);
		}
	}

	public void OnPointerUp (PointerEventData eventData)
	{
		// The release is forwarded unconditionally, so the twin sees the up even if this button
		// stopped being interactable while held.
		twin.OnPointerUp (eventData);
	}
}
