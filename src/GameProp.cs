/*
 * Keeps a prop box in place. Start records the object's start position, rotation and scale and
 * takes its first child as the box. It makes the box's collider a trigger when none is assigned
 * and hides an Effect child. Bomb hides the box, plays the pickup sound and particle effect, then
 * deactivates the object; Reset restores everything Bomb changed. PropData is a serializable
 * record of a type, index, radius and time.
 */
using System;
using UnityEngine;

[Serializable]
public class PropData
{
    private int index;
    public PropType type = PropType.Random;

    public int Index
    {
        get { return index; }
        set { index = value; }
    }
    public float radiu;
    public float time;
}

public class GameProp : MonoBehaviour
{
    public Vector3 originPos = Vector3.zero;
    public Vector3 originScale = Vector3.zero;
    public Vector3 originEulerAngle = Vector3.zero;

    public Transform curTrans;
    public Transform box;
    public Collider collider;
    public Transform effectParent;
    public PropType type = PropType.Random;
    private AudioSource getsound;
    private ParticleSystem bombEffect;

    private PropData prop;

    private void Start()
    {
        curTrans = transform;
        originPos = curTrans.position;
        originEulerAngle = curTrans.eulerAngles;
        originScale = curTrans.localScale;
        // The box must be the first child; Disappear and Reset toggle only this child.
        box = curTrans.GetChild(0);

        if (collider == null)
        {
            collider = box.GetComponent<Collider>();
            collider.isTrigger = true;
        }

        if (effectParent == null)
        {
            effectParent = curTrans.Find("Effect");
            // Without an assigned effectParent, a child named Effect is required.
            effectParent.gameObject.SetActive(false);
        }
        bombEffect = effectParent.GetComponentInChildren<ParticleSystem>(true);

        getsound = PropManager.Instance.createSoundSource(transform);

        PropManager.Instance.GetPropByType(type);
    }

    public void Bomb()
    {
        Disappear();
        if (getsound)
        {
            getsound.Play();
        }
        effectParent.gameObject.SetActive(true);
        bombEffect.Play();
        // Deactivation waits for the effect's duration plus 0.1 s so the burst can finish.
        DelayInvoke.delayDo(() =>
        {
            gameObject.SetActive(false);
        }, bombEffect.duration + 0.1f, null);
    }

    public void Disappear()
    {
        box.gameObject.SetActive(false);
    }

    public void Reset()
    {
        gameObject.SetActive(true);

        curTrans.position = originPos;
        curTrans.localScale = originScale;
        curTrans.eulerAngles = originEulerAngle;
        box.gameObject.SetActive(true);
        effectParent.gameObject.SetActive(false);

        // Only a Random box asks PropManager again on reset.
        if (type == PropType.Random)
        {
            PropManager.Instance.GetPropByType(type);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (prop == null)
        {
            return;
        }

        XCarController carCtrl = other.GetComponent<XCarController>();
        if (carCtrl == null)
        {
            carCtrl = other.GetComponentInParent<XCarController>();
        }
        if (carCtrl == null)
        {
            return;
        }
    }
}
