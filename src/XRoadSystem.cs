using UnityEngine;

/// <summary>
/// The race path: a closed Catmull-Rom curve through the path nodes, in race order.
/// </summary>
public class XRoadSystem : MonoBehaviour
{
	public static XRoadSystem instance;
	public Transform[] pathNodes;
	public bool antiClockwise;
	[HideInInspector]
	public Bounds lowestBounds;

	const int SAMPLES = 20;		// samples a segment when looking for the nearest point

	void Awake ()
	{
		instance = this;
		lowestBounds = new Bounds (pathNodes [0].position, Vector3.zero);
		for (int i = pathNodes.Length - 1; i >= 0; --i) {
			lowestBounds.Encapsulate (pathNodes [i].position);
		}
	}

	Vector3 node (int i)
	{
		int n = pathNodes.Length;
		return pathNodes [((i % n) + n) % n].position;
	}

	/// <summary>
	/// t runs from 0 to pathNodes.Length: its whole part is the segment from that node to the next.
	/// </summary>
	public Vector3 getPositionOnSpline (float t)
	{
		int i = Mathf.FloorToInt (t);
		float u = t - i;
		Vector3 p0 = node (i - 1), p1 = node (i), p2 = node (i + 1), p3 = node (i + 2);
		return 0.5f * ((2 * p1) + (p2 - p0) * u + (2 * p0 - 5 * p1 + 4 * p2 - p3) * u * u + (3 * p1 - p0 - 3 * p2 + p3) * u * u * u);
	}

	public Quaternion getRotationOnSpline (float t)
	{
		return Quaternion.LookRotation (getPositionOnSpline (t + 0.01f) - getPositionOnSpline (t - 0.01f));
	}

	public float getPassedTimeOnSpline (Vector3 pos)
	{
		float best = 0, bestDis = float.MaxValue;
		for (int i = pathNodes.Length * SAMPLES - 1; i >= 0; --i) {
			float t = (float)i / SAMPLES;
			float dis = (getPositionOnSpline (t) - pos).sqrMagnitude;
			if (dis < bestDis) {
				bestDis = dis;
				best = t;
			}
		}
		// refine between the neighbouring samples
		float step = 0.5f / SAMPLES;
		for (int k = 0; k < 8; ++k, step *= 0.5f) {
			float a = best - step, b = best + step;
			float da = (getPositionOnSpline (a) - pos).sqrMagnitude, db = (getPositionOnSpline (b) - pos).sqrMagnitude;
			if (da < bestDis) {
				bestDis = da;
				best = a;
			} else if (db < bestDis) {
				bestDis = db;
				best = b;
			}
		}
		return Mathf.Repeat (best, pathNodes.Length);
	}
}
