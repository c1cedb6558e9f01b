/*
 * Handles the single prop a car can hold: picking one up, showing its model and input sprite,
 * firing it, and reacting when this car is struck. GetProp fills the prop slot from PropManager
 * only while it is empty, and UseProp spawns or starts the effect for the given type. Bomb and
 * rocket hits put the car into Brake, cut its motion and return it to Run after the prop's time.
 * Start must build the prop models before GetProp runs, and the magnet coroutines move line
 * renderers and the car itself frame by frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * 赛车上拥有的道具使用相关
 */
[RequireComponent(typeof(XCarController))]
public class PropOfCar : MonoBehaviour {

    /// <summary>
    /// Parent and spawn point for the prop models built in Start, so it must be assigned before
    /// Start.
    /// </summary>
    [HideInInspector]
    public Transform m_PropTrans;
    private GameObject[] propPrefabs;
    public Transform bombSpawnLocalPos;
    public Transform rocketSpawnLocalPos;
    [HideInInspector]
    public Transform magentSpawnLocalPos;
    private Transform target;
    private Transform trans;
    private XCarController car;
    [HideInInspector]
    public PropData prop;
    [HideInInspector]
    public AudioClip bombClip;
    [HideInInspector]
    public AudioClip rocketClip;
    [HideInInspector]
    private AudioSource bombSound;
    [HideInInspector]
    private AudioSource rocketSound;
    [HideInInspector]
    public Transform[] fxBomb;
    [HideInInspector]
    public Transform[] fxRocket;
    [HideInInspector]
    public XCarInput inputProp;
    private Rigidbody rigid;

    void Awake()
    {
        trans = transform;
        car = GetComponent<XCarController>();
        rigid = GetComponent<Rigidbody>();
        // Disabling in Awake also holds back Start, so AI cars get no prop models and no bomb or
        // rocket sound, which is why the hit methods check the sounds for null.
        if (car.isAI)
        {
            enabled = false;
        }
        prop = null;
        // Only player cars with an input object show a sprite, and the Random image is shown while
        // the slot is empty.
        if (inputProp && !car.isAI)
        {
            inputProp.ChangeSprite(XGlobal.instance.propImgs[(int)PropType.Random]);
        }
    }

    // Use this for initialization
    void Start () {
        bombSound = AudioPlayer.instance.createSoundSource(trans, 5, 1, bombClip);
        rocketSound = AudioPlayer.instance.createSoundSource(trans, 5, 1, rocketClip);
        SetPropPrefabs();
    }

    private void SetPropPrefabs()
    {
        // One model for each of the manager's prefabs.
        propPrefabs = new GameObject[PropManager.Instance.propPrefabs.Length];

        for (int i = PropManager.Instance.propPrefabs.Length - 1; i >= 0; i--)
        {
            // Array positions match the manager's prefab order, which ResetProp compares with
            // PropType values; each copy starts hidden under m_PropTrans.
            propPrefabs[i] = Instantiate(PropManager.Instance.propPrefabs[i], m_PropTrans.position, Quaternion.identity);
            propPrefabs[i].transform.parent = m_PropTrans;
            propPrefabs[i].SetActive(false);
        }
    }

    /**
     * 设置模型
     */
    private void ResetProp(PropType type)
    {
        for (int i = 0; i < propPrefabs.Length; i++)
        {
            // Only the model whose index equals the type's integer value is shown; a type beyond
            // the array hides them all.
            if (i == (int)type)
            {
                propPrefabs[i].SetActive(true);
            }else
            {
                propPrefabs[i].SetActive(false);
            }
        }
    }

    /**
     * 得到道具
     */
    public void GetProp(PropType type)
    {
        // A car that already holds a prop ignores further pickups.
        if (prop != null)
            return;
        prop = PropManager.Instance.GetPropByType(type);
        // Model and sprite of the prop drawn, which Random resolves to a concrete one.
        ResetProp(prop.type);
        inputProp.ChangeSprite(XGlobal.instance.propImgs[(int)prop.type]);
    }

    /**
     * 使用道具
     */
    public void UseProp(PropType type)
    {
        // Dispatch follows the type argument, not the stored prop; a type with no case here only
        // clears the slot.
        switch (type)
        {
            case PropType.SpeedUp:
                car.SpeedUp();

                break;
            case PropType.Dynamite:
                // Dynamite is dropped at the car's own position, while the bomb appears at
                // bombSpawnLocalPos.
                Instantiate(PropManager.Instance.Dynamite, trans.position, Quaternion.identity);
                break;
            case PropType.Magnet:
                // Activating Magnet Red_vfx shows both line renderers and the glow markers, which
                // are its children; the magnet coroutines hide it again when done.
                trans.Find("Self/rc/Magnet Red_vfx").gameObject.SetActive(true);
                LineRenderer lr = trans.Find("Self/rc/Magnet Red_vfx").GetComponent<LineRenderer>();
                LineRenderer lr1 = trans.Find("Self/rc/Magnet Red_vfx/Magnet Red 02").GetComponent<LineRenderer>();              
                // 自动描准
                if (RaceScene.instance.playerCarEngine.trans.Find("Self/rc/PropRsy/PropRsy").GetComponent<Aiming>().Target == null)
                {
                    // With no aim target the beam only flashes straight ahead for 0.2 seconds;
                    // otherwise MagnetEffect pulls this car into the target.
                    StartCoroutine(MagnetEffectNoTarget(lr, lr1));
                    return;
                }
                StartCoroutine(MagnetEffect(lr, lr1));

                break;
            case PropType.Rocket:
                SetAimState(true);
                GameObject go = Instantiate(PropManager.Instance.Rocket, rocketSpawnLocalPos.position, Quaternion.identity);
                // The rocket takes the camera's rotation pitched 15 degrees up, since a negative X
                // rotation tilts the forward axis upward in Unity.
                go.transform.rotation = XCarCamera.instance.transform.rotation * Quaternion.Euler(-15, 0, 0);
                // A null target makes RocketProp fly unguided along this heading.
                if (trans.Find("Self/rc/PropRsy/PropRsy").GetComponent<Aiming>().Target != null)
                {
                    target = trans.Find("Self/rc/PropRsy/PropRsy").GetComponent<Aiming>().Target.transform;
                }
                else
                {
                    target = null;
                }
                go.GetComponent<RocketProp>().OnStart(target, PropManager.Instance.RocketFlySpeed);
                break;

            case PropType.Bomb:
                Instantiate(PropManager.Instance.Bomb, bombSpawnLocalPos.position, Quaternion.identity);
                break;
        }
        // Emptying the slot lets GetProp accept the next pickup.
        prop = null;
        
    }

    public void setTarget(Transform car)
    {
        target = car;
    }

    public Transform getTarget()
    {
        return target;
    }

    public void PropUpdate()
    {
        switch (prop.type)
        {
            case PropType.Magnet:
            case PropType.Rocket:
                break;
            default:
                break;
        }
    }


    //使用炸弹、火箭道具时目标车相关效果
    public void ApplyPropToBrake(Transform[] fx, float time)
    {

        // Velocity and spin drop to a tenth at once, e.g. 30 units per second becomes 3; the
        // calling hit method has already set the Brake state.
        rigid.velocity = rigid.velocity * 0.1f;
        rigid.angularVelocity = rigid.angularVelocity * 0.1f;

        for (int i = fx.Length - 1; i >= 0; i--)
        {
            fx[i].gameObject.SetActive(true);
        }

        // After time seconds the car goes back to Run and the effects are hidden again.
        DelayInvoke.delayDo(()=>
        {
            car.SetState(XCarController.CarState.Run);

            for (int i = fx.Length - 1; i >= 0; i--)
            {
                fx[i].gameObject.SetActive(false);
            }

        }, time);

    }

    public void BeBombHited()
    {
        // The Bomb entry in PropManager supplies how long the car stays braked.
        PropData p = PropManager.Instance.GetPropByType(PropType.Bomb);
        car.SetState(XCarController.CarState.Brake);
        if (bombSound != null)
        {
            bombSound.Play();
        }
        ApplyPropToBrake(fxBomb, p.time);

    }

    public void BeRocketHited()
    {
        PropData p = PropManager.Instance.GetPropByType(PropType.Rocket);
        car.SetState(XCarController.CarState.Brake);
        if (rocketSound != null)
        {
            rocketSound.Play();
        }
        ApplyPropToBrake(fxRocket, p.time);
    }
	
	// Update is called once per frame
	void Update () {

        if (Input.GetKeyDown(KeyCode.Q) && rocket)
        {
        }
    }
    bool rocket = true;

    IEnumerator delay()
    {
        yield return new WaitForSeconds(1);
        rocket = true;
    }



    public void SetAimState(bool stop)
    {
        trans.Find("Self/rc/PropRsy/PropRsy").GetComponent<Aiming>().StopAim = stop;
    }

    IEnumerator MagnetEffect( LineRenderer lr, LineRenderer lr1)
    {     
        // over turns false only when the cars come within range, so the pull has no time limit.
        bool over = true;

        if (trans.Find("Self/rc/PropRsy/PropRsy").GetComponent<Aiming>().Target != null)
        {
            target = trans.Find("Self/rc/PropRsy/PropRsy").GetComponent<Aiming>().Target.transform;
            GameUI.instance.AimingTip.gameObject.SetActive(false);
        }
        // OutController stays true for the whole pull and is set back to false once the loop ends.
        car.OutController = true;
        SetAimState(true);
        while (over)
        {
            // The shared magnet sound is restarted whenever it has stopped during the pull.
            if (!PropManager.Instance.MagnetSoundEf.isPlaying)
            {
                PropManager.Instance.MagnetSoundEf.Play();
            }

            // Beam ends and glow markers are placed 1 unit above each car every frame so they
            // follow both cars.
            lr.SetPosition(0, trans.position + new Vector3(0, 1, 0));
            lr1.SetPosition(0, trans.position + new Vector3(0, 1, 0));
            trans.Find("Self/rc/Magnet Red_vfx/Glow01").position = trans.position + new Vector3(0, 1, 0);
            lr.SetPosition(1, target.position + new Vector3(0, 1, 0));
            lr1.SetPosition(1, target.position + new Vector3(0, 1, 0));
            trans.Find("Self/rc/Magnet Red_vfx/Glow02").position = target.position + new Vector3(0, 1, 0);
            // This car advances MagnetSpeedADD units per second, e.g. 100 × 0.02 s = 2 units per
            // frame at 50 fps.
            target.GetComponent<XCarController>().currentSpeed -= PropManager.Instance.MagnetSpeedReduce;
            trans.position += trans.forward * PropManager.Instance.MagnetSpeedADD * Time.deltaTime;

            Vector3 toTarget = target.position - trans.position;

            // Within 5 degrees the heading snaps straight onto the target.
            if (Vector3.Angle(trans.forward, toTarget) < 5)
            {
                transform.forward = toTarget.normalized;
            }
            // Steering toward the target only happens when no road lies between the cars.
            if (!Physics.Raycast(trans.position, toTarget.normalized, toTarget.magnitude + 1 , 1 << LayerMask.NameToLayer("Road")))
            {
                // RotateTowards turns the heading by at most 0.1 radians per frame.
                trans.forward = Vector3.RotateTowards(trans.forward, toTarget.normalized, 0.1f, 5);
            }

            // A squared distance under 20 is about 4.47 units; the target's body collider is
            // switched off briefly and the target is reset with the XcarTurnOVer state.
            if ((target.position - trans.position).sqrMagnitude < 20)
            {
                SetCarMeshHit(target);
                target.GetComponent<XCarController>().resetCar(false, 0.5f, 15, XcarAniState.XcarTurnOVer);
                over = false;
            }

            yield return null;
        }

        if (PropManager.Instance.MagnetSoundEf.isPlaying)
        {
            PropManager.Instance.MagnetSoundEf.Stop();
        }


        car.OutController = false;
        // Hiding the Magnet Red_vfx object also hides lr1 and both glows, which are its children.
        lr.gameObject.SetActive(false);
    }

    IEnumerator MagnetEffectNoTarget(LineRenderer lr, LineRenderer lr1)
    {
        float time = 0;
        SetAimState(true);
        if (!PropManager.Instance.MagnetSoundEf.isPlaying)
        {
            PropManager.Instance.MagnetSoundEf.Play();
        }
        // The beam points 100 units ahead and 3 up for 0.2 seconds measured with Time.deltaTime,
        // and car control is left untouched.
        while (time < 0.2f)
        {
            lr.SetPosition(0, trans.position + new Vector3(0, 1, 0));
            lr1.SetPosition(0, trans.position + new Vector3(0, 1, 0));
            trans.Find("Self/rc/Magnet Red_vfx/Glow01").position = trans.position + new Vector3(0, 1, 0);
            lr.SetPosition(1, trans.position + 100 * trans.forward + new Vector3(0, 3, 0));
            lr1.SetPosition(1, trans.position + 100 * trans.forward + new Vector3(0, 3, 0));
            trans.Find("Self/rc/Magnet Red_vfx/Glow02").position = trans.position + 100 * trans.forward + new Vector3(0, 3, 0);

            time += Time.deltaTime;

            yield return null;
        }
        if (PropManager.Instance.MagnetSoundEf.isPlaying)
        {
            PropManager.Instance.MagnetSoundEf.Stop();
        }
        lr.gameObject.SetActive(false);

    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;

        // Editor-only view: each side of the cube is the square root of DynamiteRedRange, e.g. 100
        // gives 10.
        Gizmos.DrawWireCube(transform.position, new Vector3((float)System.Math.Sqrt(PropManager.Instance.DynamiteRedRange),
            (float)System.Math.Sqrt(PropManager.Instance.DynamiteRedRange),
            (float)System.Math.Sqrt(PropManager.Instance.DynamiteRedRange)));
    }

    public void SetCarMeshHit(Transform car)
    {
        // The target's Meshes box collider is switched off and re-enabled 0.5 seconds later, and
        // the hit sound plays at once.
        car.Find("Self/Meshes").GetComponent<BoxCollider>().enabled = false;
        DelayInvoke.delayDo(() =>
        {
            car.Find("Self/Meshes").GetComponent<BoxCollider>().enabled = true;
        }, 0.5f, gameObject);
        PropManager.Instance.HitSoundEf.Play();
    }
}
