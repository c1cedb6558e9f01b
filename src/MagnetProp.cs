/*
 * Moves a magnet projectile forward each frame while active and homes on its target when it has
 * one. Within about 1.4 units it flips that car with resetCar and ends; within 5 degrees it snaps
 * its heading to the car; otherwise it turns at most 0.1 radians per frame when the ray check
 * reports no hit. OnStart sets the target and draws a two-point beam from main to the car locked
 * by main's Aiming component. Any trigger contact other than Meshes or dazhuo calls OnEnd, which
 * hides the body, shows Effect and destroys the object 0.5 s later.
 */
using UnityEngine;
using UnityEngine.UI;

public class MagnetProp : MonoBehaviour
{
    public bool active;
    public MeshRenderer bodyRender;
    private Transform target;
    private float speed;
    private Vector3[] points;
    public GameObject Effect;

    private Vector3 toTarget;
    /// <summary>
    /// Used both as the snap cone in degrees and as RotateTowards' magnitude limit.
    /// </summary>
    private float deltaAngle = 5;

    void Update()
    {
        if (!active)
        {
            return;
        }
        if (target == null)
        {
            transform.position += transform.forward * speed * Time.deltaTime;
            return;
        }
        transform.position += transform.forward * speed * Time.deltaTime;
        toTarget = target.position - transform.position;
        if (toTarget.sqrMagnitude < 2)
        {
            target.GetComponent<XCarController>().resetCar(false, 0.5f, 15f, XcarAniState.XcarTurnOVer);
            OnEnd();
            return;
        }

        if (Vector3.Angle(transform.forward, toTarget) < deltaAngle)
        {
            transform.forward = toTarget.normalized;
        }

        if (!Physics.Raycast(transform.position, toTarget.normalized, toTarget.magnitude + 1, LayerMask.NameToLayer("Road")))
        {
            transform.forward = Vector3.RotateTowards(transform.forward, toTarget.normalized, 0.10f, deltaAngle);
        }
    }

    public void OnStart(Transform target, float speed, LineRenderer lr, Transform main)
    {
        if (target != null)
        {
            // The field is set from the argument; the beam ends at the aimed car, or at the
            // target given when nothing is aimed at.
            this.target = target;
            lr.SetPosition(0, main.position);
            // Requires an Aiming component at Self/rc/PropRsy/PropRsy under main.
            if (main.Find("Self/rc/PropRsy/PropRsy").GetComponent<Aiming>().Target != null)
            {
                target = main.Find("Self/rc/PropRsy/PropRsy").GetComponent<Aiming>().Target.transform;
            }
            else
            {
                target = this.target;
            }
            lr.SetPosition(1, target.position);
        }
        else
        {
            // With no target the projectile only flies straight and no beam is drawn.
            this.target = null;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        Debug.LogError("trigger" + other.name);
        if (other.name == "Meshes" || other.name == "dazhuo")
        {
            return;
        }
        OnEnd();
    }

    public void OnEnd()
    {
        active = false;
        bodyRender.enabled = false;
        Effect.SetActive(true);
        // Clearing active first stops Update from moving the projectile during the 0.5 s wait.
        DelayInvoke.delayDo(() =>
        {
            gameObject.SetActive(false);
            target = null;
            Destroy(gameObject, 0.1f);
        }, 0.5f, null);

    }
}
