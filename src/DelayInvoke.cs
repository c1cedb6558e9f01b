using System;
using System.Collections;
using UnityEngine;

// Delayed calls. delayDo runs on a hidden runner object that survives scene loads.
public class DelayInvoke : MonoBehaviour
{
	static DelayInvoke _runner;

	internal static DelayInvoke runner {
		get {
			if (_runner == null) {
				GameObject go = new GameObject ("DelayInvoke");
				DontDestroyOnLoad (go);
				_runner = go.AddComponent<DelayInvoke> ();
			}
			return _runner;
		}
	}

	public static IEnumerator start (Action action, float delay)
	{
		yield return new WaitForSeconds (delay);
		action ();
	}

	// Skipped when bind was given and has been destroyed by then.
	public static void delayDo (Action action, float delay, GameObject bind = null)
	{
		runner.StartCoroutine (run (action, delay, bind, bind != null));
	}

	static IEnumerator run (Action action, float delay, GameObject bind, bool bound)
	{
		yield return new WaitForSeconds (delay);
		if (bound && bind == null) {
			yield break;
		}
		action ();
	}
}
