/*
 * Each late frame after GameUI is ready, places the camera behind and above the player's car and
 * aims just above it. changeCamMode cycles through camDistances.
 */
using UnityEngine;

/// <summary>
/// The main camera: follows the player's car once the race is ready.
/// </summary>
[RequireComponent(typeof(Camera))]
public class XCarCamera : MonoBehaviour
{
	public static XCarCamera instance;
	public float[] camDistances = { 7f, 10f, 4.5f };
	public float camHeight = 3f;
	public Transform[] completeFx;
	[HideInInspector]
	public int camMode;

	void Awake ()
	{
		instance = this;
	}

	void LateUpdate ()
	{
		if (!GameUI.isReady) {
			return;
		}
		Transform car = RaceScene.instance.playerCarEngine.trans;
		Vector3 back = car.forward;
		back.y = 0;
		// Forward is flattened and normalised, so the camera sits exactly camDistances back
		// horizontally and camHeight up, even on slopes.
		transform.position = car.position - back.normalized * camDistances [camMode] + Vector3.up * camHeight;
		transform.LookAt (car.position + Vector3.up);
	}

	public void changeCamMode ()
	{
		camMode = (camMode + 1) % camDistances.Length;
	}

	public void showCompleteFx ()
	{
		GameUI.instance.showCompleteFx (completeFx);
	}
}
