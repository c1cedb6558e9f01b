using UnityEngine;

// A tutorial step on the track (guide scene only): the player's car entering it shows the step.
public class GuideItem : MonoBehaviour
{
	public enum GuideType {Null, SelectControl, Direction, Nitro1, Nitro2, Brake, Drift, GuideEnd}

	public static bool forceGuiding;
	public static GuideType curGuideType = GuideType.Null;

	public GuideType guideType;

	bool used;

	void Awake ()
	{
		if (LocalDB.hasForceGuide) {
			forceGuiding = true;
		}
	}

	void OnTriggerEnter (Collider other)
	{
		if (used || !forceGuiding) {
			return;
		}
		if (other.GetComponentInParent<XCarController> () != RaceScene.instance.playerCarEngine) {
			return;
		}
		used = true;
		curGuideType = guideType;
		if (guideType == GuideType.GuideEnd) {
			LocalDB.hasForceGuide = false;
		}
		GameUI.instance.showGuide (guideType);
	}
}
