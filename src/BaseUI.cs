/*
 * Shows and hides a UI panel by switching its GameObject on or off, then calls the optional
 * callback straight away.
 */
using System;
using UnityEngine;

// A panel or dialog shown and hidden by activating its GameObject.
public class BaseUI : MonoBehaviour
{
	Transform _trans;

	public Transform trans {
		get {
			if (_trans == null) {
				_trans = transform;
			}
			return _trans;
		}
	}

	public virtual void show (Action showCompleteEvent = null)
	{
		gameObject.SetActive (true);
		if (showCompleteEvent != null) {
			showCompleteEvent ();
		}
	}

	public virtual void hide (Action hideCompleteEvent = null)
	{
		// Subclasses can override HideAnimationEnd; the base version deactivates at once, so the
		// callback runs only after the panel is off.
		HideAnimationEnd ();
		if (hideCompleteEvent != null) {
			hideCompleteEvent ();
		}
	}

	public virtual void HideAnimationEnd ()
	{
		gameObject.SetActive (false);
	}
}
