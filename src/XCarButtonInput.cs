using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// A touch button: held = value 1.
public class XCarButtonInput : XCarInput, IPointerDownHandler, IPointerUpHandler
{
	public void OnPointerDown (PointerEventData eventData)
	{
		Button button = GetComponent<Button> ();
		if (button != null && !button.interactable) {
			return;
		}
		pressed = true;
		inputValue = 1f;
		// The highlighted button of a tutorial step resumes the game.
		if (GuideItem.forceGuiding && GuideItem.curGuideType != GuideItem.GuideType.Null && GuideItem.curGuideType != GuideItem.GuideType.SelectControl) {
			GameUI.instance.hideGuide ();
		}
		raisePressDown ();
	}

	public void OnPointerUp (PointerEventData eventData)
	{
		pressed = false;
		inputValue = 0f;
	}
}
