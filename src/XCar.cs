using UnityEngine;

/// <summary>
/// Drives the car's XCarController (which disables itself after Start) and tracks the path nodes
/// and laps. The player's car has this exact type; AI cars have XAICar.
/// </summary>
public class XCar : MonoBehaviour
{
	public bool obstacleAI;
	protected XCarController carCtrl;

	protected virtual void Awake ()
	{
		carCtrl = GetComponent<XCarController> ();
	}

	protected virtual void Update ()
	{
		carCtrl.Update ();
	}

	protected virtual void FixedUpdate ()
	{
		carCtrl.FixedUpdate ();
		if (!passNode (1)) {
			passNode (-1);
		}
	}

	/// <summary>
	/// After a reset, targets the node ahead of the new position, passing the nodes in between.
	/// </summary>
	public void resetPos ()
	{
		XRoadSystem road = XRoadSystem.instance;
		int n = road.pathNodes.Length;
		int ahead = (Mathf.FloorToInt (road.getPassedTimeOnSpline (carCtrl.trans.position)) + 1) % n;
		int steps = (ahead - carCtrl.curTargetIdx + n) % n;
		for (int i = steps <= n / 2 ? steps : n - steps; i > 0; --i) {
			stepNode (steps <= n / 2 ? 1 : -1);
		}
	}

	// a node is passed once the car is beyond the plane through it across the path
	bool isPassed (int idx)
	{
		Transform[] nodes = XRoadSystem.instance.pathNodes;
		int n = nodes.Length;
		Vector3 dir = nodes [(idx + 1) % n].position - nodes [(idx + n - 1) % n].position;
		return Vector3.Dot (carCtrl.trans.position - nodes [idx].position, dir) > 0;
	}

	bool passNode (int dir)
	{
		int n = XRoadSystem.instance.pathNodes.Length;
		int idx = dir > 0 ? carCtrl.curTargetIdx : (carCtrl.curTargetIdx + n - 1) % n;
		if (isPassed (idx) != dir > 0) {
			return false;
		}
		stepNode (dir);
		return true;
	}

	void stepNode (int dir)
	{
		int n = XRoadSystem.instance.pathNodes.Length;
		if (dir > 0) {
			int idx = carCtrl.curTargetIdx;
			if (idx == 0) {
				carCtrl.updateLap (1);
			} else {
				carCtrl.addDetectedPoint (idx);
			}
			carCtrl.curTargetIdx = (idx + 1) % n;
		} else {
			int idx = (carCtrl.curTargetIdx + n - 1) % n;
			if (idx == 0) {
				carCtrl.updateLap (-1);
			} else {
				carCtrl.removeDetectedPoint (idx);
			}
			carCtrl.curTargetIdx = idx;
		}
	}
}
