/*
 * Plays the sound named by tapSoundName through AudioPlayer on every pointer click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITapSound : MonoBehaviour, IPointerClickHandler {

	public string tapSoundName;

	public void OnPointerClick (PointerEventData eventData) {
		AudioPlayer.instance.playSound (tapSoundName);
	}
}
