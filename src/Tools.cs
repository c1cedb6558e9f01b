using UnityEngine;

namespace XUtils
{
	public static class Tools
	{
		// A clone under parent at localPos, keeping the prefab's local rotation and scale.
		public static GameObject Instantiate (GameObject prefab, Transform parent, Vector3 localPos)
		{
			GameObject go = Object.Instantiate (prefab);
			Transform t = go.transform;
			t.SetParent (parent, false);
			t.localPosition = localPos;
			t.localRotation = prefab.transform.localRotation;
			t.localScale = prefab.transform.localScale;
			return go;
		}

		public static GameObject instantiateUI (GameObject prefab, Transform parent)
		{
			GameObject go = Object.Instantiate (prefab);
			Transform t = go.transform;
			t.SetParent (parent, false);
			t.localPosition = Vector3.zero;
			t.localScale = Vector3.one;
			return go;
		}

		public static void DestroyChildren (Transform parent)
		{
			for (int i = parent.childCount - 1; i >= 0; --i) {
				Object.Destroy (parent.GetChild (i).gameObject);
			}
		}

		// "mm:ss:cc" (minutes, seconds, hundredths).
		public static string convertToMinuteTime (int ms)
		{
			if (ms < 0) {
				ms = 0;
			}
			return (ms / 60000).ToString ("00") + ":" + (ms / 1000 % 60).ToString ("00") + ":" + (ms / 10 % 100).ToString ("00");
		}

		// True when a and b have the same sign (zero has none).
		public static bool FloatFlagEqual (float a, float b)
		{
			return (a > 0f && b > 0f) || (a < 0f && b < 0f);
		}
	}
}
