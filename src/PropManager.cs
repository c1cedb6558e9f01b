/*
 * Keeps one scene-wide instance that holds prop data, prop prefabs, tuning values and shared sound
 * sources for the racing props. PropOfCar and RocketProp reach it through Instance to draw props,
 * spawn prop objects, read speeds and play sounds. A prop is drawn by type, and Random picks one
 * of the first five slots. It also answers questions about cars: which car owns a collider,
 * whether one car is ahead of another, and which racer is nearest inside a forward cone.
 */
using UnityEngine;

public class PropManager : MonoBehaviour {

    public GameObject[] propPrefabs;

    /// <summary>
    /// Indexed by the integer value of PropType, so the array order must follow the enum;
    /// GetRandomProp draws only from slots 0 to 4.
    /// </summary>
    public PropData[] props = new PropData[5];
    [HideInInspector]
    public int LastItem = -1;
    public AudioClip getClip;//得到道具的音效

    private AudioSource getSound;

    public float SpeedupTime = 3;
    private static PropManager _instance = null;

    public GameObject  Dynamite;
    public GameObject Magent;
    public GameObject Rocket;
    public GameObject Bomb;
    public GameObject AutoAimRocket;
    public GameObject AutoAimMagnet;
    public float AimDissqr = 100000f;
    public float AimAngle = 30f;
    /// <summary>
    /// MagnetSpeedADD is added to the user's forward travel per second during a magnet pull;
    /// MagnetSpeedReduce is taken off the target's currentSpeed once per frame, not scaled by frame
    /// time.
    /// </summary>
    public float MagnetSpeedADD = 100;
    public float MagnetSpeedReduce = 30;

    /// <summary>
    /// Used here only by the editor gizmo in PropOfCar, which draws a cube whose side is the square
    /// root of this value, e.g. 100 gives 10.
    /// </summary>
    public float DynamiteRedRange = 100f;
    private XCarController playerCarEngine;
    /// <summary>
    /// Base speed passed to RocketProp.OnStart, which adds the target's speed and later multiplies
    /// the total.
    /// </summary>
    public float RocketFlySpeed = 100f;

    /// <summary>
    /// These sources stay null until CreatPropSound runs; PropOfCar and RocketProp call Play and
    /// Stop on them without null checks.
    /// </summary>
    [HideInInspector]
    public AudioSource AimingSoundEf;
    [HideInInspector]
    public AudioSource RocketBoSoundEf;
    [HideInInspector]
    public AudioSource RocketInSkySoundEf;
    [HideInInspector]
    public AudioSource MagnetSoundEf;
    [HideInInspector]
    public AudioSource GetPropSoundEf;
    [HideInInspector]
    public AudioSource BomoClockSoundEf;
    [HideInInspector]
    public AudioSource BomoBoSoundEf;
    [HideInInspector]
    public AudioSource DynamiteSoundEf;
    [HideInInspector]
    public AudioSource HitSoundEf;
    public GameObject AimingSound_;
    public GameObject RocketBoSound_;
    public GameObject RocketInSkySound_;
    public GameObject MagnetSound_;
    public GameObject GetPropSound_;
    public GameObject BomoClockSound_;
    public GameObject BomoBoSound_;
    public GameObject DynamiteSound_;
    public GameObject HitSoundEf_;
    public static PropManager Instance
    {
        get
        {
            return _instance;
        }
    }
    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            // Only this duplicate component is removed, after a short delay, not its GameObject,
            // and Instance keeps pointing at the first manager.
            Destroy(this, 0.01f);
        }
    }

    public AudioSource createSoundSource(Transform parent)
    {
        // Returns null when no pickup clip is set, so callers must allow for a missing source.
        if (getClip == null)
            return null;
        return AudioPlayer.instance.createSoundSource(parent, 5, 1, getClip);
    }

    public PropData GetPropByType(PropType type)
    {

        // Random is resolved here; any other type maps straight to the slot with its integer
        // value, and a value outside the array yields null.
        if (type == PropType.Random)
        {
            return GetRandomProp();
        }

        return GetPropByIndex((int)type);
    }


    private PropData GetPropByIndex(int index)
    {
        if (index < 0 || index >= props.Length)
        {
            return null;
        }
        return props[index];
    }

    private PropData GetRandomProp()
    {
        // NextInt excludes the upper bound, so the index is 0 to 4; an out-of-range or empty slot
        // falls back to slot 0, which may itself be null.
        int index = RandomUntil.NextInt(0, 5);
        PropData temp = PropManager.Instance.GetPropByIndex(index);

        if (temp == null)
        {
            temp = PropManager.Instance.GetPropByIndex(0);
        }

        return temp;
    }

    public XCarController GetTheNearestCarController(Transform player, int layerMask)
    {
        return null;
    }

    public PropOfCar GetPropOfCarFromCollider(Transform child)
    {
        //存在子碰撞体需要找到根节点
        while (child != null && child.GetComponent<PropOfCar>() == null)
        {
            child = child.parent;
        }
        // A null child here means the walk went past the root without finding a PropOfCar.
        if (child == null)
        {
            return null;
        }
        return child.GetComponent<PropOfCar>();
    }

    public bool isFront(Transform player, Transform AI)
    {
        // A positive dot product of the offset with the player's forward axis means the AI lies
        // ahead of the plane through the player; a car exactly alongside counts as not in front.
        return Vector3.Dot((AI.position - player.position), player.forward) > 0;
    }

    // Update is called once per frame
    void Update()
    {

    }


    public XCarController GetFrontCar(XCarController from, float angle, bool ignorecast = true)
    {
        if (RaceScene.instance == null)
        {
            return null;
        }
        XCarController result = null;
        XCarController fit = null;
        // angle is the full cone width in degrees, and clamping keeps the half-angle at or below
        // 90; for angle 60 the threshold is cos 30° ≈ 0.866, so a car 20° off the forward axis
        // (cos ≈ 0.94) qualifies.
        angle = Mathf.Clamp(angle, 0, 180);
        // dis stays 0 until the first car inside the cone is found, marking that no candidate
        // exists yet.
        float dis = 0;
        // Racers are scanned from last index to first, and the closest car inside the cone wins;
        // at equal distance the one scanned first is kept, and null comes back if none is inside.
        for (int i = RaceScene.instance.getAllRankedRacers().Length - 1; i >= 0; i--)
        {
            result = RaceScene.instance.getAllRankedRacers()[i];
            if (result == from)
            {
                continue;
            }
            Vector3 dir = result.trans.position - from.trans.position;

            // Inside the cone when the angle to the forward axis is under half the given angle.
            if (Vector3.Dot(from.trans.forward, dir.normalized) > Mathf.Cos(angle * 0.5f * Mathf.Deg2Rad))
            {
                if (dis <= 0)
                {
                    dis = dir.magnitude;
                    fit = result;
                }
                if (dis > dir.magnitude)
                {
                    dis = dir.magnitude;
                    fit = result;
                }
            }
        }

        
        return fit;

    }

    public void CreatPropSound()
    {
        // Each source is parented to this manager; the Aiming and Magnet sources differ from the
        // rest only in their first boolean argument.
        AimingSoundEf = AudioPlayer.instance.createSoundSource(transform, 5f, 1, null, true, false, true, AimingSound_);
        RocketBoSoundEf = AudioPlayer.instance.createSoundSource(transform, 5f, 1f, null, false, false, true, RocketBoSound_);
        RocketInSkySoundEf = AudioPlayer.instance.createSoundSource(transform, 5f, 1f, null, false, false, true, RocketInSkySound_);
        MagnetSoundEf = AudioPlayer.instance.createSoundSource(transform, 5f, 1f, null, true, false, true, MagnetSound_);
        GetPropSoundEf = AudioPlayer.instance.createSoundSource(transform, 5f, 1f, null, false, false, true, GetPropSound_);
        BomoClockSoundEf = AudioPlayer.instance.createSoundSource(transform, 5f, 1f, null, false, false, true, BomoClockSound_);
        BomoBoSoundEf = AudioPlayer.instance.createSoundSource(transform, 5f, 1f, null, false, false, true, BomoBoSound_);
        DynamiteSoundEf = AudioPlayer.instance.createSoundSource(transform, 5f, 1f, null, false, false, true, DynamiteSound_);
        HitSoundEf = AudioPlayer.instance.createSoundSource(transform, 5f, 1f, null, false, false, true, HitSoundEf_);
    }
}
