/*
 * Keeps the player's lock-on in step each physics step. Unless StopAim is set, it tests every AI
 * car against a cone and range from the player's car, holds the nearest one in Target, and drives
 * the aiming sound and the GameUI aiming tip from that lock. Start switches the component off when
 * the PropOfCar four parents up is disabled; otherwise it caches the player car and the AI car
 * count. MagnetProp.OnStart reads Target as its beam end.
 */
using System.Collections.Generic;
using UnityEngine;

public class Aiming : MonoBehaviour
{
    public GameObject Target;
    public float AimLength = 100000;
    public GameObject main;
    private int Racers;

    public Dictionary<int, float> targets = new Dictionary<int, float>();

    public bool StopAim = true;

    private int stepCount = 0;
    private int CurIdxAI = -1;

    // Use this for initialization
    private void Start()
    {
        // Requires the object to sit four levels below an object carrying PropOfCar.
        if (!transform.parent.parent.parent.parent.GetComponent<PropOfCar>().enabled)
        {
            gameObject.SetActive(false);
            enabled = false;
            return;
        }
        main = RaceScene.instance.playerCarEngine.gameObject;
        Racers = RaceScene.instance.rankedCarsTargetDis.Length - 1;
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
        int oneIdx = -1;
        if (StopAim)
        {
            GameUI.instance.AimingTip.gameObject.SetActive(false);
            Target = null;
            if (PropManager.Instance.AimingSoundEf.isPlaying)
            {
                PropManager.Instance.AimingSoundEf.Stop();
            }

            return;
        }

        for (int i = 0; i < Racers; i++)
        {
            Vector3 toCar = RaceScene.instance.aiCarList[i].transform.position - main.transform.position;
            float dis = toCar.sqrMagnitude;
            // The player's cone is tighter than the AI's: with AimAngle 30 and AimDissqr 10000, a
            // car counts only under 30 degrees and within about 44.7 units.
            if (Vector3.Angle(main.transform.forward, toCar) < PropManager.Instance.AimAngle && dis < PropManager.Instance.AimDissqr / 5f)
            {
                targets.Add(i, dis);
                oneIdx = i;
            }
        }
        if (targets.Count > 0)
        {
            if (targets.Count > 1)
            {
                // The nearest candidate wins.
                nearest = oneIdx;
                for (int i = 0; i < Racers; i++)
                {
                    if (targets.ContainsKey(i) && targets[i] < targets[nearest])
                    {
                        nearest = i;
                    }
                }
            }
            else
            {
                nearest = oneIdx;
            }
            if (!PropManager.Instance.AimingSoundEf.isPlaying)
            {
                PropManager.Instance.AimingSoundEf.Play();
            }
            // Target is set again on every step that has candidates, and only AI cars can be
            // chosen.
            Target = RaceScene.instance.aiCarList[nearest].gameObject;
            CurIdxAI = nearest;
        }
        else if (CurIdxAI > -1)
        {
            CurIdxAI = -1;
            Target = null;
            if (PropManager.Instance.AimingSoundEf.isPlaying)
            {
                PropManager.Instance.AimingSoundEf.Stop();
            }
        }
        if (Target != null)
        {
            // An inactive target keeps the lock but shows no marker.
            if (Target.activeSelf)
            {
                GameUI.instance.AimingTip.gameObject.SetActive(true);
                GameUI.instance.updateAimingCar(Target.transform.position);
            }
            else
            {
                GameUI.instance.AimingTip.gameObject.SetActive(false);
            }
        }
        else
        {
            GameUI.instance.AimingTip.gameObject.SetActive(false);
        }

        targets.Clear();
    }
}
