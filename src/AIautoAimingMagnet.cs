/*
 * Runs an AI car's magnet prop. After a 2 s delay it sits above the launching car for half a
 * second and locks onto the nearest car in its cone. AIMagnet then draws a beam from the launcher
 * to that car, and a coroutine pulls the launcher toward it until they touch or the target moves
 * out of range. FixedUpdate shares the rocket's targeting: JudgeAutoAim fills targets, the nearest
 * index becomes Target, and the dictionary is cleared each step. The 2.5 s action sets StopAim
 * along with NowFire, so afterwards FixedUpdate returns before Fire. MagnetEffect or
 * MagnetEffectNoTarget then finishes the beam and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AIautoAimingMagnet : MonoBehaviour
{
    /// <summary>
    /// Launching car; it carries the beam objects under Self/rc, is pulled toward Target by
    /// MagnetEffect, and has XAICar.InProp cleared at 2.5 s.
    /// </summary>
    [HideInInspector]
    public Transform MainSelfCar;
    public bool NowFire;
    public Dictionary<int, float> targets = new Dictionary<int, float>();
    private int Racers;
    private GameObject Target;
    private float speed;

    public bool StopAim = true;

    private int stepCount = 0;
    private int CurIdxAI = -1;
    private int OneIdx = -1;

    // Use this for initialization
    private void Start()
    {
        Racers = RaceScene.instance.rankedCarsTargetDis.Length - 1;
        speed = PropManager.Instance.RocketFlySpeed;
        // Aiming opens at 2 s and the 2.5 s action closes it, so the lock comes from about half a
        // second of aiming steps.
        DelayInvoke.delayDo(() =>
        {
            StopAim = false;
        }, 2, gameObject);

        DelayInvoke.delayDo(() =>
        {
            NowFire = true;
            // AIMagnet acts on whatever Target holds at this moment; no later step changes it.
            StopAim = true;
            AIMagnet();
            MainSelfCar.GetComponent<XAICar>().InProp = false;
        }, 2.5f, gameObject);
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
        if (StopAim)
        {
            if (PropManager.Instance.AimingSoundEf.isPlaying)
            {
                PropManager.Instance.AimingSoundEf.Stop();
            }
            return;
        }

        if (!NowFire)
        {
            transform.position = MainSelfCar.position + new Vector3(0, 6f, 0);
            // Unlike the rocket, the cone uses the launcher's own heading with no tilt.
            transform.rotation = MainSelfCar.rotation;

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
                    // As the rocket: the nearest candidate wins, the player slot Racers included.
                    nearest = OneIdx;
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

    /// <summary>
    /// Moves at constant speed and homes like the rocket, with a single hit check at squared
    /// distance under 2 after moving; a hit flips the target and ends the flight.
    /// </summary>
    private void Fire()
    {
        if (Target == null)
        {
            transform.position += transform.forward * speed * Time.deltaTime;
            return;
        }
        transform.position += transform.forward * speed * Time.deltaTime;

        Vector3 toTarget = Target.transform.position - transform.position;
        if (toTarget.sqrMagnitude < 2)
        {
            Target.GetComponent<XCarController>().resetCar(false, 0.5f, 15f, XcarAniState.XcarTurnOVer);
            OnEnd();
            return;
        }

        if (Vector3.Angle(transform.forward, toTarget) < PropManager.Instance.AimAngle)
        {
            transform.forward = toTarget.normalized;
        }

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
    /// Unlike the rocket's OnEnd, this hides nothing and shows no effect; it plays the end sound,
    /// stops the flight loop and destroys the object 0.5 s later.
    /// </summary>
    public void OnEnd()
    {
        PropManager.Instance.RocketBoSoundEf.Play();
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
        Debug.LogError("trigger" + other.name);
        // A Meshes collider is passed through unless its grandparent is tagged Vehicle, so such
        // colliders need two parent levels.
        if (other.name == "dazhuo" || other.name == "InterrogationMark Gold")
        {
            return;
        }
        if (other.name == "Meshes" && !other.transform.parent.parent.CompareTag("Vehicle"))
        {
            return;
        }
        OnEnd();
    }

    private void AIMagnet()
    {
        // Both beam lines and both glows are found by path under the launcher and must exist
        // there.
        MainSelfCar.Find("Self/rc/Magnet Red_vfx").gameObject.SetActive(true);
        LineRenderer lr = MainSelfCar.Find("Self/rc/Magnet Red_vfx").GetComponent<LineRenderer>();
        LineRenderer lr1 = MainSelfCar.Find("Self/rc/Magnet Red_vfx/Magnet Red 02").GetComponent<LineRenderer>();
        StopAim = true;

        // With no lock the beam is drawn straight ahead, and a separate 0.2 s timer also switches
        // the beam object off.
        if (Target == null)
        {
            StartCoroutine(MagnetEffectNoTarget(lr, lr1));
            DelayInvoke.delayDo(() =>
            {
                lr.gameObject.SetActive(false);
            }, 0.2f, lr.gameObject);
            return;
        }

        // A locked AI car that is in a prop right now is left alone: the magnet is destroyed
        // without drawing a beam.
        if (Target.transform.GetComponent<XAICar>().enabled && Target.transform.GetComponent<XAICar>().InProp)
        {
            Destroy(gameObject);
            return;
        }
        StartCoroutine(MagnetEffect(lr, lr1));
    }

    /// <summary>
    /// Runs once per frame with no time limit. Each frame it redraws both beam lines and glows from
    /// 1 unit above the launcher to 1 unit above the target, subtracts MagnetSpeedReduce from the
    /// target's currentSpeed, and moves the launcher forward at MagnetSpeedADD units per second.
    /// </summary>
    private IEnumerator MagnetEffect(LineRenderer lr, LineRenderer lr1)
    {
        bool over = true;
        while (over)
        {
            if (!PropManager.Instance.MagnetSoundEf.isPlaying)
            {
                PropManager.Instance.MagnetSoundEf.Play();
            }
            lr.SetPosition(0, MainSelfCar.position + new Vector3(0, 1, 0));
            lr1.SetPosition(0, MainSelfCar.position + new Vector3(0, 1, 0));
            MainSelfCar.Find("Self/rc/Magnet Red_vfx/Glow01").position = MainSelfCar.position + new Vector3(0, 1, 0);
            lr.SetPosition(1, Target.transform.position + new Vector3(0, 1, 0));
            lr1.SetPosition(1, Target.transform.position + new Vector3(0, 1, 0));
            MainSelfCar.Find("Self/rc/Magnet Red_vfx/Glow02").position = Target.transform.position + new Vector3(0, 1, 0);

            Target.transform.GetComponent<XCarController>().currentSpeed -= PropManager.Instance.MagnetSpeedReduce;
            MainSelfCar.position += MainSelfCar.forward * PropManager.Instance.MagnetSpeedADD * Time.deltaTime;
            Vector3 toTarget = Target.transform.position - MainSelfCar.position;
            // Within 5 degrees, the magnet object, not the launcher, is pointed at the target.
            if (Vector3.Angle(MainSelfCar.forward, toTarget) < 5f)
            {
                transform.forward = toTarget.normalized;
            }
            // This mask is built as 1 << layer; when the ray reports no hit, the launcher itself
            // turns toward the target by at most 0.1 radians per frame.
            if (!Physics.Raycast(MainSelfCar.position, toTarget.normalized, toTarget.magnitude + 1, 1 << LayerMask.NameToLayer("Road")))
            {
                MainSelfCar.forward = Vector3.RotateTowards(MainSelfCar.forward, toTarget.normalized, 0.10f, 5f);
            }

            // Contact at squared distance under 20 (about 4.5 units) marks the hit mesh through
            // the player's PropOfCar and flips the target.
            if ((Target.transform.position - MainSelfCar.position).sqrMagnitude < 20)
            {
                RaceScene.instance.playerCarEngine.GetComponent<PropOfCar>().SetCarMeshHit(Target.transform);
                Target.transform.GetComponent<XCarController>().resetCar(false, 0.5f, 15f, XcarAniState.XcarTurnOVer);
                over = false;
            }

            // The pull also ends when the target leaves the aiming range; with AimDissqr 10000
            // that is beyond 50 units.
            if ((Target.transform.position - MainSelfCar.position).sqrMagnitude > PropManager.Instance.AimDissqr / 5f + 500)
            {
                over = false;
            }
            yield return null;
        }

        if (PropManager.Instance.MagnetSoundEf.isPlaying)
        {
            PropManager.Instance.MagnetSoundEf.Stop();
        }
        // Contact and range loss are the only ways out of the loop; either way the beam is hidden
        // and the magnet destroyed.
        lr.gameObject.SetActive(false);
        Destroy(gameObject);
    }

    /// <summary>
    /// Points the beam at a spot 100 units ahead of the launcher and 3 units up, redrawing it each
    /// frame until about 0.2 s of frame time has passed.
    /// </summary>
    IEnumerator MagnetEffectNoTarget(LineRenderer lr, LineRenderer lr1)
    {
        float time = 0;
        if (!PropManager.Instance.MagnetSoundEf.isPlaying)
        {
            PropManager.Instance.MagnetSoundEf.Play();
        }
        while (time < 0.2f)
        {
            lr.SetPosition(0, MainSelfCar.position + new Vector3(0, 1, 0));
            lr1.SetPosition(0, MainSelfCar.position + new Vector3(0, 1, 0));
            MainSelfCar.Find("Self/rc/Magnet Red_vfx/Glow01").position = MainSelfCar.position + new Vector3(0, 1, 0);
            lr.SetPosition(1, MainSelfCar.position + 100 * MainSelfCar.forward + new Vector3(0, 3, 0));
            lr1.SetPosition(1, MainSelfCar.position + 100 * MainSelfCar.forward + new Vector3(0, 3, 0));
            MainSelfCar.Find("Self/rc/Magnet Red_vfx/Glow02").position = MainSelfCar.position + 100 * MainSelfCar.forward + new Vector3(0, 3, 0);

            time += Time.deltaTime;
            yield return null;
        }
        if (PropManager.Instance.MagnetSoundEf.isPlaying)
        {
            PropManager.Instance.MagnetSoundEf.Stop();
        }
        lr.gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
