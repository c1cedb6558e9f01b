/*
 * A placed bomb. Start arms it by showing its body and enabling its collider. While active, the
 * first Vehicle-layer collider that PropManager maps to a PropOfCar gets BeBombHited. OnEnd then
 * disarms the bomb, so a second contact does nothing, plays the burst, and destroys the object
 * just after the burst's duration.
 */
using UnityEngine;

public class BombProp : MonoBehaviour
{
    public bool active;
    public MeshRenderer bodyRender;
    public Collider collider;
    public ParticleSystem particle;

    // Use this for initialization
    private void Start()
    {
        active = true;
        gameObject.SetActive(true);
        bodyRender.enabled = true;
        collider.enabled = true;
    }

    public void OnEnd()
    {
        active = false;
        bodyRender.enabled = false;
        collider.enabled = false;
        particle.Play();
        DelayInvoke.delayDo(() =>
        {
            gameObject.SetActive(false);
            Destroy(gameObject, 0.1f);
        }, particle.duration + 0.01f, null);
    }

    public void OnTriggerEnter(Collider other)
    {
        if (!active)
        {
            return;
        }
        if (other.gameObject.layer == LayerMask.NameToLayer("Vehicle"))
        {
            PropOfCar propOfCar = PropManager.Instance.GetPropOfCarFromCollider(other.transform);
            if (propOfCar == null)
                return;
            propOfCar.BeBombHited();

            OnEnd();

        }
    }
}
