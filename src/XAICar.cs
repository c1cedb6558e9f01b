using UnityEngine;

/// <summary>
/// Computer driver: steers toward the target path node through its own XCarInput components.
/// The player's car carries one too, disabled, for the drive on after the finish.
/// </summary>
public class XAICar : XCar
{
	public float fullSteerAngle = 15;		// angle off the target that gives full steering
	[HideInInspector]
	public bool InProp;
	[HideInInspector]
	public bool GetItProp;
	XCarInput steerL;
	XCarInput steerR;

	protected override void Awake ()
	{
		base.Awake ();
		steerL = gameObject.AddComponent<XCarInput> ();
		steerR = gameObject.AddComponent<XCarInput> ();
		if (carCtrl.isAI) {
			takeInputs ();
		}
	}

	public void activeAI ()
	{
		enabled = true;
		takeInputs ();
	}

	void takeInputs ()
	{
		carCtrl.inputSteerL = steerL;
		carCtrl.inputSteerR = steerR;
		carCtrl.inputBrake = null;
		carCtrl.inputNitro = null;
	}

	protected override void FixedUpdate ()
	{
		Vector3 to = XRoadSystem.instance.pathNodes [carCtrl.curTargetIdx].position - carCtrl.trans.position;
		Vector3 forward = carCtrl.runningForward;
		to.y = 0;
		forward.y = 0;
		float angle = Vector3.Angle (forward, to) * Mathf.Sign (Vector3.Cross (forward, to).y);
		float steer = Mathf.Clamp (angle / fullSteerAngle, -1, 1);
		steerR.inputValue = Mathf.Max (steer, 0);
		steerL.inputValue = Mathf.Max (-steer, 0);
		base.FixedUpdate ();
	}
}
