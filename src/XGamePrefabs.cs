/*
 * Prefab references held in the scene, reached through the static instance set in Awake.
 */
using UnityEngine;

public class XGamePrefabs : MonoBehaviour
{
	public static XGamePrefabs instance;

	public GameObject fxDriftSmoke;
	public GameObject uiMatchListItem;

	void Awake ()
	{
		instance = this;
	}
}
