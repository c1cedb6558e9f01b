using UnityEngine;

/// <summary>
/// A wheel's suspension point: touches the ground while a ray down from it hits the road.
/// </summary>
public class XWheelSuspension : MonoBehaviour
{
	public float rayLength = 0.7f;

	public void init (bool useKinematic, bool isPlayer)
	{
		// empty: isTouchGround's ray needs no set-up, for the player's car or an AI car
	}

	public bool isTouchGround {
		get { return Physics.Raycast (transform.position, -transform.up, rayLength, 1 << LayerMask.NameToLayer ("Road")); }
	}
}
