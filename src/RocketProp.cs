/*
 * Flies a fired rocket, either straight ahead when it has no target or homing on a target car, and
 * blows it up on proximity, on a trigger contact or after four seconds. PropOfCar.UseProp
 * instantiates it and calls OnStart, which sets speed, target and launch arc and then arms it;
 * FixedUpdate moves nothing until then. OnEnd disarms the rocket, plays the shared explosion sound
 * and effect, and removes the object about half a second later.
 */
using UnityEngine;

public class RocketProp : MonoBehaviour {

    public bool active = false;
    public MeshRenderer bodyRender;
    private Transform target;
    float speed;
    public GameObject Effect;
    Vector3 toTarget;
    /// <summary>
    /// Degrees within which the heading snaps onto the target, also passed to RotateTowards as its
    /// magnitude limit.
    /// </summary>
    float deltaAngle = 5f;

    private void FixedUpdate()
    {
        if (!active)
        {
            return;
        }
        if (target == null)
        {
            // Unguided rockets move at three times speed per second and never start the in-flight
            // sound.
            transform.position += transform.forward.normalized * 3 * speed * Time.deltaTime;
            return;
        }
        toTarget = target.position - transform.position;

        // The hit radius depends on how far the target is from the player car: beyond √1000 ≈ 31.6
        // units the squared radius is 180 (about 13.4 units), otherwise 10 (about 3.2 units).
        Vector3 fromPlayer = target.position - RaceScene.instance.playerCarEngine.trans.position;

        int hitSqrDis = 10;

        if (fromPlayer.sqrMagnitude > 1000)
        {
            hitSqrDis = 180;
        }
        else
        {
            hitSqrDis = 10;
        }
        if (toTarget.sqrMagnitude < hitSqrDis)
        {
            target.GetComponent<XCarController>().resetCar(false, 0.5f, 15, XcarAniState.XcarTurnOVer);
            OnEnd(false);
            return;
        }

        // Closer targets make the rocket faster: under 31.6 units it moves at 5 × speed, under
        // 44.7 units at 2.5 ×, else 1 ×; e.g. speed 140 with the target 40 units away gives 350
        // units per second.
        if (toTarget.sqrMagnitude < 1000)
        {
            transform.position += transform.forward * speed * Time.deltaTime * 5;
        }
        else if (toTarget.sqrMagnitude < 2000)
        {
            transform.position += transform.forward * speed * Time.deltaTime * 2.5f;
        }
        else
        {
            transform.position += transform.forward * speed * Time.deltaTime;
        }

        // The offset is recomputed after moving so the steering uses the new position.
        toTarget = target.position - transform.position;

        if (Vector3.Angle(transform.forward, toTarget) < deltaAngle)
        {
            transform.forward = toTarget.normalized;
        }
        if (!Physics.Raycast(transform.position, toTarget.normalized, toTarget.magnitude + 1, LayerMask.NameToLayer("Road")))
        {
            transform.forward = Vector3.RotateTowards(transform.forward, toTarget.normalized, 0.1f, deltaAngle);
        }
        if (!PropManager.Instance.RocketInSkySoundEf.isPlaying)
        {
            PropManager.Instance.RocketInSkySoundEf.Play();
        }
    }

    /**
     * 火箭动作
     * target：有追逐时目标对象，reducevelocity：减速
     */
    public void OnStart(Transform target, float speedo)
    {
        // Speed starts at the given value, e.g. RocketFlySpeed 100, and adds the target's
        // currentSpeed, e.g. 40 for 140 in total.
        speed = speedo;


        GameUI.instance.AimingTip.gameObject.SetActive(false);

        if (target != null)
        {
            speed += target.GetComponent<XCarController>().currentSpeed;
            toTarget = target.position - transform.position;
            // Beyond about 36 units (√1300) the rocket gets a small push and triples its speed
            // after 0.5 seconds; nearer targets triple it at once (140 becomes 420), and after 0.1
            // seconds the rocket jumps onto the target, resets that car and ends.
            if (toTarget.sqrMagnitude > 1300)
            {
                GetComponent<Rigidbody>().AddForce(new Vector3(0, 20, 10));
                DelayInvoke.delayDo(() =>
                {
                    speed *= 3;
                }, 0.5f, gameObject);
            }
            else
            {
                speed *= 3;
                DelayInvoke.delayDo(() =>
                {
                    transform.position = target.position;
                    target.GetComponent<XCarController>().resetCar(false, 0.5f, 15, XcarAniState.Empty);

                    GameUI.instance.AimingTip.gameObject.SetActive(false);
                    OnEnd(false);

                }, 0.1f, gameObject);

            }
        }
        // Arming here lets FixedUpdate and OnTriggerEnter act on the rocket.
        active = true;
        bodyRender.enabled = true;

        if (target != null)
        {
            this.target = target;
            // A guided rocket is raised 10 units and flies without gravity; an unguided one is
            // thrown up by physics, then after 0.5 seconds pushed down, pitched to 18 degrees and
            // slowed to half speed.
            transform.position += new Vector3(0, 10, 0);
            GetComponent<Rigidbody>().useGravity = false;
        }
        else
        {
            this.target = null;
            GetComponent<Rigidbody>().useGravity = true;

            GetComponent<Rigidbody>().AddForce(new Vector3(0, 200, 10));

            DelayInvoke.delayDo(() =>
            {

                GetComponent<Rigidbody>().AddForce(new Vector3(0, -20, 0));
                transform.localEulerAngles = new Vector3(18, transform.localEulerAngles.y, transform.localEulerAngles.z);
                speed *= 0.5f;
            }, 0.5f, gameObject);

        }
        // Four seconds after launch OnEnd(true) runs as a timeout, leaving the target car as it
        // is.
        DelayInvoke.delayDo(() =>
        {
            OnEnd(true);
        }, 4, gameObject);
    }

    private void OnTriggerEnter(Collider other)
    {
        // An ended rocket (exploding or gone) ends no more.
        if (!active)
        {
            return;
        }
        if (other.name == "dazhuo" || other.name == "InterrogationMark Gold")
        {
            return;
        }

        if (target != null)
        {
            // With a target, only vehicle colliders other than Meshes stop the rocket.
            if (other.name == "Meshes" || other.transform.parent == null || other.transform.parent.parent == null || !other.transform.parent.parent.CompareTag("Vehicle"))
            {
                return;
            }
            if (other.transform.parent.CompareTag("Road"))
            {
                return;
            }
        }

        // Colliders parented directly to the player car never stop the rocket.
        if (other.transform.parent == RaceScene.instance.playerCarEngine.trans)
        {
            return;
        }
        // Trigger contacts end the rocket with reset left true, so the target car is not reset
        // here.
        speed = 0;
        OnEnd();
       
    }

    /**
     * 销毁火箭
     */
    public void OnEnd(bool reset = true)
    {
        // Disarming first stops movement and further trigger ends while the explosion plays.
        active = false;
        bodyRender.enabled = false;
        PropManager.Instance.RocketBoSoundEf.Play();
        Effect.SetActive(true);
        Effect.transform.Find("fire").GetComponent<ParticleSystem>().Play();
        // Only calls passing false reset the target: the proximity hit in FixedUpdate and the
        // short-range jump in OnStart.
        if (target != null && reset == false)
        {
            target.GetComponent<XCarController>().resetCar(false, 0.5f, 15, XcarAniState.XcarTurnOVer);
        }
        if (PropManager.Instance.RocketInSkySoundEf.isPlaying)
        {
            PropManager.Instance.RocketInSkySoundEf.Stop();
        }
        // Half a second later the object is hidden and its target cleared, and the object is
        // destroyed 0.1 seconds after that.
        DelayInvoke.delayDo(() =>
        {
            gameObject.SetActive(false);
            target = null;

            Destroy(gameObject, 0.1f);
        }, 0.5f, gameObject);
    }
}
