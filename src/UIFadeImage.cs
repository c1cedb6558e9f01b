/*
 * Fades a graphic from transparent to opaque over duration seconds, restarting on each enable or
 * Play call. Update raises the alpha until elapsed reaches duration.
 */
using UnityEngine;
using UnityEngine.UI;

// Fades its image in (alpha 0 to 1) when enabled and on Play().
[RequireComponent (typeof (RawImage))]
public class UIFadeImage : MonoBehaviour
{
	public float duration = 0.3f;

	Graphic graphic;
	float elapsed;

	void OnEnable ()
	{
		Play ();
	}

	public void Play ()
	{
		if (graphic == null) {
			graphic = GetComponent<Graphic> ();
		}
		elapsed = 0f;
		setAlpha (0f);
	}

	void Update ()
	{
		if (elapsed < duration) {
			elapsed += Time.deltaTime;
			// Clamping stops the last frame from overshooting alpha 1.
			setAlpha (Mathf.Clamp01 (elapsed / duration));
		}
	}

	void setAlpha (float a)
	{
		Color c = graphic.color;
		c.a = a;
		graphic.color = c;
	}
}
