/*
 * Spawns the AI cars and then the player's car on a two-wide grid, and starts them all when the
 * countdown ends. Every frame from GameUI ready until level complete, it scores each racer's
 * progress along the path nodes and sorts them by it. That order then drives the car shown ahead
 * of the player, and eliminateCar uses it to knock out the rearmost running car.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The race's start and referee: spawns the cars on the grid, starts the countdown, ranks the
/// racers every frame and runs the eliminations.
/// </summary>
public class RaceScene : MonoBehaviour
{
	public static RaceScene instance;
	public GameObject playerCarPrefab;
	public GameObject aiCarPrefab;
	public Texture[] cubemaps;
	public Transform[] startCamPoints;
	public GameObject mapCam;
	public XCarController[] obstacleCars;
	public float gridRowSpace = 8;
	public float gridSideSpace = 3;

	[HideInInspector]
	public XCarController playerCarEngine;
	[HideInInspector]
	public List<XCarController> aiCarList = new List<XCarController> ();
	/// <summary>
	/// Progress scores sorted together with rankedRacers, so index i in both belongs to the same
	/// car, highest first.
	/// </summary>
	[HideInInspector]
	public float[] rankedCarsTargetDis;
	[HideInInspector]
	public bool reverseDir;

	/// <summary>
	/// The AI cars in spawn order, then the player. It is re-sorted into race order every ranked
	/// frame, and getAllRankedRacers hands out this same array.
	/// </summary>
	XCarController[] rankedRacers;
	XCarController frontCar;
	Vector3[] obstacleStartPos;
	Quaternion[] obstacleStartRot;

	void Awake ()
	{
		instance = this;
		string[] racers = XGlobal.instance.curCfgMatch.racers;
		for (int i = 0; i < racers.Length; ++i) {
			XCarController ai = spawnCar (aiCarPrefab, i);
			ai.carName = racers [i];
			ai.car = ai.GetComponent<XAICar> ();
			aiCarList.Add (ai);
		}
		playerCarEngine = spawnCar (playerCarPrefab, racers.Length);
		playerCarEngine.carName = playerCarEngine.playerName;
		// XAICar derives from XCar and the player's prefab carries one too, so the exact-type
		// check picks the plain XCar as the driver.
		foreach (XCar car in playerCarEngine.GetComponents<XCar> ()) {
			if (car.GetType () == typeof(XCar)) {
				playerCarEngine.car = car;
			}
		}
		rankedCarsTargetDis = new float[racers.Length + 1];
		rankedRacers = aiCarList.ToArray ();
		// Resize adds one null slot at the end and the player fills it, so the player starts
		// ranked last, as on the grid.
		System.Array.Resize (ref rankedRacers, racers.Length + 1);
		rankedRacers [racers.Length] = playerCarEngine;

		obstacleStartPos = new Vector3[obstacleCars.Length];
		obstacleStartRot = new Quaternion[obstacleCars.Length];
		for (int i = obstacleCars.Length - 1; i >= 0; --i) {
			obstacleStartPos [i] = obstacleCars [i].transform.position;
			obstacleStartRot [i] = obstacleCars [i].transform.rotation;
		}
	}

	// grid slot 0 is the front row; two cars a row behind path node 0
	XCarController spawnCar (GameObject prefab, int slot)
	{
		XRoadSystem road = XRoadSystem.instance;
		Quaternion rot = road.getRotationOnSpline (0);
		// slot / 2 is the row and slot % 2 the side. With gridRowSpace 8 and gridSideSpace 3, slot
		// 3 lands 16 back, 3 right and 0.5 up from node 0.
		Vector3 pos = road.pathNodes [0].position - rot * Vector3.forward * (gridRowSpace * (slot / 2 + 1))
			+ rot * Vector3.right * (slot % 2 == 0 ? -gridSideSpace : gridSideSpace) + Vector3.up * 0.5f;
		XCarController car = Instantiate (prefab, pos, rot).GetComponent<XCarController> ();
		car.curTargetIdx = 0;
		return car;
	}

	void Start ()
	{
		PropManager.Instance.CreatPropSound ();
		GameUI.instance.startCountDown (() => {
			for (int i = rankedRacers.Length - 1; i >= 0; --i) {
				rankedRacers [i].readyGo ();
			}
		});
	}

	void Update ()
	{
		// the order is final once the race is over
		if (!GameUI.isReady || GameUI.levelComplete) {
			return;
		}
		// Ranking runs first because updateFrontCar reads the player's neighbour from the newly
		// sorted order.
		updateRanking ();
		updateFrontCar ();
		updateReverseDir ();
	}

	// progress: path nodes passed since the start line (node 0), less the distance to the next one;
	// a car that backs over the last node before the start line has passed -1
	float progress (XCarController car)
	{
		Transform[] nodes = XRoadSystem.instance.pathNodes;
		int count = car.curLapDetectList.Count;
		// The last term counts node 0 for this lap. With 20 nodes, getCurLap() 1, nodes 1 and 2
		// detected and target 3, passed is 20 + 2 + 1 = 23, scored as 230000 less the distance to
		// node 3. One node outweighs any distance under 10000.
		int passed = car.getCurLap () * nodes.Length + count + (count > 0 || car.curTargetIdx == 1 ? 1 : car.curTargetIdx == 0 ? 0 : -1);
		return passed * 10000f - Vector3.Distance (car.trans.position, nodes [car.curTargetIdx].position);
	}

	void updateRanking ()
	{
		for (int i = rankedRacers.Length - 1; i >= 0; --i) {
			// Eliminated cars score float.MinValue, so the sort puts them behind every running
			// car.
			rankedCarsTargetDis [i] = rankedRacers [i].eliminated ? float.MinValue : progress (rankedRacers [i]);
		}
		System.Array.Sort (rankedCarsTargetDis, rankedRacers, Comparer<float>.Create ((a, b) => b.CompareTo (a)));
		for (int i = 0; i < rankedRacers.Length; ++i) {
			if (rankedRacers [i] == playerCarEngine) {
				playerCarEngine.updateRankIdx (i + 1);
			} else if (!rankedRacers [i].eliminated) {
				rankedRacers [i].rankIdx = i + 1;
			}
		}
	}

	void updateFrontCar ()
	{
		int idx = System.Array.IndexOf (rankedRacers, playerCarEngine);
		XCarController front = idx > 0 ? rankedRacers [idx - 1] : null;
		if (front != frontCar) {
			frontCar = front;
			// frontCar is set before frontDis() runs, so the distance is measured to the new car.
			GameUI.instance.resetFrontCar (front != null, front != null ? front.carName : null, front != null ? front.trans.position : Vector3.zero, frontDis ());
		} else if (front != null) {
			GameUI.instance.updateFrontCarTip (front.trans.position, frontDis ());
		}
	}

	int frontDis ()
	{
		return frontCar == null ? 0 : (int)Vector3.Distance (frontCar.trans.position, playerCarEngine.trans.position);
	}

	// the player drives the wrong way while heading against the path at its place
	void updateReverseDir ()
	{
		XRoadSystem road = XRoadSystem.instance;
		Vector3 pathDir = road.getRotationOnSpline (road.getPassedTimeOnSpline (playerCarEngine.trans.position)) * Vector3.forward;
		// Both vectors are unit length, so a dot below -0.3 means the car is more than about 107
		// degrees off the path direction.
		bool reverse = Vector3.Dot (playerCarEngine.trans.forward, pathDir) < -0.3f;
		if (reverse != reverseDir) {
			reverseDir = reverse;
			GameUI.instance.updateReverseState (reverse);
		}
	}

	public XCarController[] getAllRankedRacers ()
	{
		return rankedRacers;
	}

	public int getRacerCount ()
	{
		int count = 0;
		for (int i = rankedRacers.Length - 1; i >= 0; --i) {
			if (!rankedRacers [i].eliminated) {
				count++;
			}
		}
		return count;
	}

	public void eliminateCar ()
	{
		updateRanking ();
		for (int i = rankedRacers.Length - 1; i >= 0; --i) {
			if (!rankedRacers [i].eliminated) {
				// With the ranking just refreshed, the first running car counted from the back is
				// the one in last place.
				rankedRacers [i].elimination ();
				break;
			}
		}
		updateRanking ();
		// When the player is the only car still running, the race ends through GameUI.
		if (getRacerCount () == 1 && !playerCarEngine.eliminated) {
			GameUI.instance.gameOver ();
		}
	}

	public void resetAllObstacleCar ()
	{
		for (int i = obstacleCars.Length - 1; i >= 0; --i) {
			obstacleCars [i].transform.position = obstacleStartPos [i];
			obstacleCars [i].transform.rotation = obstacleStartRot [i];
			obstacleCars [i].rigid.velocity = Vector3.zero;
		}
	}

	public void showStartCam (int idx)
	{
		Transform cam = XCarCamera.instance.transform;
		cam.position = startCamPoints [idx].position;
		cam.rotation = startCamPoints [idx].rotation;
	}

	public void autoSetGameQuality (float seconds)
	{
		StartCoroutine (measureFrameRate (seconds));
	}

	// below 30 frames a second the lowest quality level is taken, else the highest
	IEnumerator measureFrameRate (float seconds)
	{
		// Unscaled time keeps counting while timeScale is 0. For example, 50 frames in 2 seconds
		// is 25 a second, which takes level 0.
		float start = Time.unscaledTime;
		int frames = 0;
		while (Time.unscaledTime - start < seconds) {
			frames++;
			yield return null;
		}
		QualitySettings.SetQualityLevel (frames / seconds < 30 ? 0 : QualitySettings.names.Length - 1);
	}

	public void hideMapCam ()
	{
		mapCam.SetActive (false);
	}
}
