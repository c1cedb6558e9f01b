/*
 * Plays sound effects. playSound finds a clip by name and plays it on one AudioSource that is
 * added to this object on first use. createSoundSource builds separate, placed sources. Both set
 * volume from LocalDB.soundVolume.
 */
using UnityEngine;

public class AudioPlayer : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the last AudioPlayer to wake replaces any earlier one.
	/// </summary>
	public static AudioPlayer instance;

	// The sounds playSound can play, found by clip name.
	public AudioClip[] clips;

	AudioSource source;

	void Awake ()
	{
		instance = this;
	}

	// An AudioSource on a new child of parent, or the one of a clone of prefab (fromPrefab).
	public AudioSource createSoundSource (Transform parent, float minDistance, float spatialBlend, AudioClip clip, bool loop = false, bool playNow = false, bool fromPrefab = false, GameObject prefab = null)
	{
		GameObject go;
		if (fromPrefab) {
			go = XUtils.Tools.Instantiate (prefab, parent, Vector3.zero);
		} else {
			go = new GameObject (clip != null ? clip.name : "Sound");
			go.transform.SetParent (parent, false);
		}
		// A prefab clone may already carry an AudioSource, which is reused rather than doubled.
		AudioSource src = go.GetComponent<AudioSource> ();
		if (src == null) {
			src = go.AddComponent<AudioSource> ();
		}
		if (clip != null) {
			src.clip = clip;
		}
		src.playOnAwake = false;
		src.minDistance = minDistance;
		src.spatialBlend = spatialBlend;
		src.loop = loop;
		src.volume = LocalDB.soundVolume;
		if (playNow) {
			src.Play ();
		}
		return src;
	}

	public void playSound (string name)
	{
		// The first clip with a matching name wins; an unknown name plays nothing.
		for (int i = 0; i < clips.Length; ++i) {
			if (clips [i] != null && clips [i].name == name) {
				// The source is shared, so each new sound cuts off the one still playing.
				if (source == null) {
					source = gameObject.AddComponent<AudioSource> ();
				}
				source.clip = clips [i];
				source.volume = LocalDB.soundVolume;
				source.Play ();
				return;
			}
		}
	}
}
