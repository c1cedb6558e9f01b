using System;
using UnityEngine;
using UnityEngine.UI;

// One control of a car: value 0..1 and pressed state. With tiltSide set (-1 left, +1 right) it
// reads the accelerometer.
public class XCarInput : MonoBehaviour
{
	public float inputValue;
	public bool pressed;
	public float tiltSide;
	// Accelerometer x giving full value: 1 / tiltSensitivity.
	public float tiltSensitivity = 2f;

	public event Action<XCarInput> OnPressDown;

	protected void raisePressDown ()
	{
		if (OnPressDown != null) {
			OnPressDown (this);
		}
	}

	public void ChangeSprite (Sprite sprite)
	{
		GetComponent<Image> ().sprite = sprite;
	}

	protected void Update ()
	{
		if (tiltSide != 0f) {
			inputValue = Mathf.Clamp01 (Input.acceleration.x * tiltSide * tiltSensitivity);
			pressed = inputValue > 0f;
			// tilting ends the tutorial's steering step
			if (pressed && GuideItem.forceGuiding && GuideItem.curGuideType == GuideItem.GuideType.Direction) {
				GameUI.instance.hideGuide ();
			}
		}
	}
}
