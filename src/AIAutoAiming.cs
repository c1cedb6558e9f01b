/*
 * Runs an AI car's homing rocket through timed phases that Start sets up with DelayInvoke. From 2
 * s it rides above the launching car and picks a target, from 5 s it flies, and at 8 s OnEnd
 * finishes it whether or not it hit. In the aiming phase each FixedUpdate fills the shared targets
 * dictionary through JudgeAutoAim, turns the nearest index into Target and clears the dictionary
 * again. Once NowFire is set, FixedUpdate calls Fire instead, which homes on Target and flips that
 * car over on contact. OnEnd is reached from Fire, from the 8 s timer or from any other trigger
 * contact; it hides the body, shows Effect and destroys the object half a second later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AIAutoAiming : MonoBehaviour
{
    /// <summary>
    /// Launching car, set from outside because it is hidden in the Inspector; the rocket is pinned
    /// above it while aiming, and its XAICar.InProp is cleared at fire time.
    /// </summary>
    [HideInInspector]
    public Transform MainSelfCar;
    public bool NowFire;
    /// <summary>
    /// Candidates for one aiming step, keyed by car index (0 to Racers-1 into aiCarList, Racers for
    /// the player) with squared distance as the value; it is emptied after each step, so Add never
    /// meets a key twice.
    /// </summary>
    public Dictionary<int, float> targets = new Dictionary<int, float>();
    private int Racers;
    private GameObject Target;
    private float speed;
    public GameObject self;
    public GameObject Effect;
    public MeshRenderer bodyRender;

    public bool StopAim = true;

    private int stepCount = 0;
    /// <summary>
    /// Index of the car held in Target, -1 for none; a new car object is looked up only when the
    /// nearest index differs from it.
    /// </summary>
    private int CurIdxAI = -1;
    /// <summary>
    /// Last index JudgeAutoAim accepted this step, which seeds the nearest search with a key that
    /// is surely present.
    /// </summary>
    private int OneIdx = -1;
    private bool firstStart = true;

    // Use this for initialization
    private void Start()
    {
        // Every ranked entry but one is an AI car: with 6 entries, the AI cars are indices 0 to 4
        // and the player takes index 5.
        Racers = RaceScene.instance.rankedCarsTargetDis.Length - 1;
        speed = PropManager.Instance.RocketFlySpeed;
        self.SetActive(false);
        DelayInvoke.delayDo(() =>
        {
            StopAim = false;
        }, 2, gameObject);

        DelayInvoke.delayDo(() =>
        {
            NowFire = true;
            bodyRender.enabled = true;
            self.SetActive(true);
            MainSelfCar.GetComponent<XAICar>().InProp = false;
        }, 5f, gameObject);

        DelayInvoke.delayDo(() =>
        {
            NowFire = false;
            StopAim = true;
            OnEnd(true);
        }, 8f, gameObject);
    }

    private void FixedUpdate()
    {
        stepCount++;
        if (stepCount % 2 == 0)
        {
            return;
        }
        stepCount = 0;
        int nearest = 0;
        OneIdx = -1;
        // This branch comes before Fire, so once OnEnd or the 8 s action sets StopAim the rocket
        // stops moving as well as aiming.
        if (StopAim)
        {
            Target = null;
            if (PropManager.Instance.AimingSoundEf.isPlaying)
            {
                PropManager.Instance.AimingSoundEf.Stop();
            }
            return;
        }

        if (!NowFire)
        {
            // The rocket rides 6 units above the launcher with the launcher's heading, tilted 15
            // degrees nose-up about its own x axis, and JudgeAutoAim's cone starts from there.
            transform.position = MainSelfCar.position + new Vector3(0, 6f, 0);
            transform.rotation = MainSelfCar.rotation * Quaternion.Euler(-15f, 0f, 0f);

            for (int i = 0; i < Racers; i++)
            {
                if (transform != RaceScene.instance.aiCarList[i].transform)
                {
                    JudgeAutoAim(transform, RaceScene.instance.aiCarList[i].transform, i);
                }
            }
            JudgeAutoAim(transform, RaceScene.instance.playerCarEngine.transform, Racers);

            if (targets.Count > 0)
            {
                if (targets.Count > 1)
                {
                    // The nearest candidate wins, the player slot Racers included.
                    nearest = OneIdx;
                    // Example: targets {1: 400, 3: 150, 5: 300} with OneIdx 5 gives nearest 3; on
                    // a tie the strict less-than keeps OneIdx, the last index added.
                    for (int i = 0; i <= Racers; i++)
                    {
                        if (targets.ContainsKey(i) && targets[i] < targets[nearest])
                        {
                            nearest = i;
                        }
                    }
                }
                else
                {
                    nearest = OneIdx;
                }

                if (CurIdxAI != nearest)
                {
                    if (nearest != Racers)
                    {
                        Target = RaceScene.instance.aiCarList[nearest].gameObject;
                    }
                    else
                    {
                        Target = RaceScene.instance.playerCarEngine.gameObject;
                    }
                    CurIdxAI = nearest;
                }
            }
            else
            {
                if (CurIdxAI > -1)
                {
                    CurIdxAI = -1;
                    Target = null;
                    if (PropManager.Instance.AimingSoundEf.isPlaying)
                    {
                        PropManager.Instance.AimingSoundEf.Stop();
                    }
                }
                Target = null;
            }
            targets.Clear();

        }
        else
        {
            Fire();
        }
    }

    /// <summary>
    /// A car qualifies when it is under AimAngle + 10 degrees off the rocket's forward and its
    /// squared distance is under AimDissqr / 5 + 500; with AimAngle 30 and AimDissqr 10000 that
    /// means under 40 degrees and within 50 units.
    /// </summary>
    private void JudgeAutoAim(Transform self, Transform obj, int idx)
    {
        Vector3 toCar = obj.position - self.position;
        float dis = toCar.sqrMagnitude;
        if (Vector3.Angle(self.forward, toCar) < PropManager.Instance.AimAngle + 10 && dis < PropManager.Instance.AimDissqr / 5f + 500)
        {
            targets.Add(idx, dis);
            OneIdx = idx;
        }
    }

    private void Fire()
    {
        if (Target == null)
        {
            if (firstStart)
            {
                firstStart = false;
                // The first unlocked call gives an up-and-forward push and turns gravity on; half
                // a second later come a downward push, an 18 degree pitch and half speed.
                GetComponent<Rigidbody>().AddForce(new Vector3(0, 20, 10));
                GetComponent<Rigidbody>().useGravity = true;
                DelayInvoke.delayDo(() =>
                {
                    GetComponent<Rigidbody>().AddForce(new Vector3(0, -20, 0));
                    transform.localEulerAngles = new Vector3(18, transform.localEulerAngles.y, transform.localEulerAngles.z);
                    speed *= 0.5f;
                }, 0.5f, gameObject);
            }

            // Unlocked flight is straight at twice the current speed: with speed 40 that is 80
            // units per second, and 40 after the halving.
            transform.position += transform.forward * speed * 2 * Time.deltaTime;
            return;
        }
        else
        {
            if (firstStart)
            {
                firstStart = false;
                GetComponent<Rigidbody>().AddForce(new Vector3(0, 20, 10));
                GetComponent<Rigidbody>().useGravity = false;
            }
        }

        Vector3 toTarget = Target.transform.position - transform.position;
        // A hit is checked before moving at squared distance under 10 (about 3.2 units), and again
        // after moving at under 2.
        if (toTarget.sqrMagnitude < 10)
        {
            Target.GetComponent<XCarController>().resetCar(false, 0.5f, 15f, XcarAniState.XcarTurnOVer);
            OnEnd(false);
            return;
        }

        // The closer the target, the faster the step: within about 31.6 units it is 5 times speed,
        // within about 44.7 units 2.5 times, and 1 times beyond that.
        if (toTarget.sqrMagnitude < 1000)
        {
            transform.position += transform.forward * speed * Time.deltaTime * 5f;
        }
        else if (toTarget.sqrMagnitude < 2000)
        {
            transform.position += transform.forward * speed * Time.deltaTime * 2.5f;
        }
        else
        {
            transform.position += transform.forward * speed * Time.deltaTime;
        }

        toTarget = Target.transform.position - transform.position;
        if (toTarget.sqrMagnitude < 2)
        {
            Target.GetComponent<XCarController>().resetCar(false, 0.5f, 15f, XcarAniState.XcarTurnOVer);
            OnEnd(false);
            return;
        }

        if (Vector3.Angle(transform.forward, toTarget) < PropManager.Instance.AimAngle)
        {
            transform.forward = toTarget.normalized;
        }

        // When the ray toward the target reports no hit, the heading turns toward it by at most
        // 0.1 radians (about 5.7 degrees) per step.
        if (!Physics.Raycast(transform.position, toTarget.normalized, toTarget.magnitude + 1, LayerMask.NameToLayer("Road")))
        {
            transform.forward = Vector3.RotateTowards(transform.forward, toTarget.normalized, 0.10f, PropManager.Instance.AimAngle);
        }

        if (!PropManager.Instance.RocketInSkySoundEf.isPlaying)
        {
            PropManager.Instance.RocketInSkySoundEf.Play();
        }
    }

    /// <summary>
    /// reset true is used by the timeout and stray contacts and leaves Target alone; false also
    /// flips Target with resetCar. The object is deactivated and destroyed 0.5 s after the effect
    /// shows.
    /// </summary>
    public void OnEnd(bool reset = true)
    {
        StopAim = true;
        bodyRender.enabled = false;
        Effect.SetActive(true);
        PropManager.Instance.RocketBoSoundEf.Play();
        if (Target != null && !reset)
        {
            Target.GetComponent<XCarController>().resetCar(false, 0.5f, 15f, XcarAniState.XcarTurnOVer);
        }
        if (PropManager.Instance.RocketInSkySoundEf.isPlaying)
        {
            PropManager.Instance.RocketInSkySoundEf.Stop();
        }
        DelayInvoke.delayDo(() =>
        {
            gameObject.SetActive(false);
            Target = null;
            Destroy(gameObject, 0.1f);
        }, 0.5f, gameObject);

    }

    void OnTriggerEnter(Collider other)
    {
        // Colliders named dazhuo or Meshes are passed through; any other contact ends the flight
        // without flipping a car.
        if (other.name == "dazhuo" || other.name == "Meshes")
        {
            return;
        }
        if (other.name == "Meshes" && !other.transform.parent.parent.CompareTag("Vehicle"))
        {
            return;
        }
        OnEnd(true);
    }
}
