using System;
using System.Collections;
using UnityEngine;

public static class UILoading
{
	public static void LoadGameLevel (string name)
	{
		Application.LoadLevel (name);
	}

	// onLoaded runs on the first frame the scene is there.
	public static void LoadGarageLevel (string name, Action onLoaded)
	{
		Application.LoadLevel (name);
		if (onLoaded != null) {
			DelayInvoke.runner.StartCoroutine (waitLoaded (name, onLoaded));
		}
	}

	static IEnumerator waitLoaded (string name, Action onLoaded)
	{
		// The load takes effect at the end of this frame.
		yield return null;
		while (Application.loadedLevelName != name) {
			yield return null;
		}
		onLoaded ();
	}
}
