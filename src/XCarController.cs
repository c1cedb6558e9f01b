/*
 * Drives an arcade racing car by writing its Rigidbody velocity directly each physics step, rather
 * than applying forces. FixedUpdate runs a fixed pipeline: read speed, choose the rotation pivot,
 * measure how far the body yaws from the travel direction, steer, run the drift state machine,
 * sample the brake, compute acceleration and velocity, then do sound, smoke and recovery checks.
 * Update only animates wheels, run time and light or speed effects. CarState and NosState are
 * changed through SetState and setNitroState. The shared totalNitro pool (0 to 100) is filled by
 * drifting, flying, safe driving and addNitro, and drained by checkNitroAcc.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static XGameConfigs;
using XUtils;

[RequireComponent(typeof(Rigidbody))]
public class XCarController : MonoBehaviour
{
    public delegate void StateChangeDelegate(CarState st);
    /// <summary>
    /// Raised from SetState only when the state really changes, and before the field is assigned,
    /// so handlers still read the previous value in state.
    /// </summary>
    public event StateChangeDelegate OnStateChanged;
    public enum CarState
    {
        Empty,
        Run,                // 运行状态
        Reverse,            // 倒车
        Drift,              // 漂移
        DriftOver,          // 漂移恢复
        CollisionCar,          // 与其他车碰撞
        Brake,                  // 刹车

    }

    public delegate void NosStateChangeDelegate(NosState st);
    /// <summary>
    /// Raised from setNitroState only when the value differs from the current nitroState; the rest
    /// of setNitroState runs even on a repeated value.
    /// </summary>
    public event NosStateChangeDelegate OnNosStateChanged;
    public enum NosState
    {
        None,
        Step1,
        Step2,
    }

    public enum SteerDirection
    {
        None = 0,
        Left = 1,
        Right = 2,
    }

    /// <summary>
    /// When true, steering() returns at once, so steer input, steerDirection, isSteering and the
    /// steering part of accExtend all keep their last values.
    /// </summary>
    public bool OutController;

    public bool autoGas = true;                     // 自动加速
    public float maxAcceleration = 15f;             // 最大加速度，需要根据车的质量调试
    public float emptyAcc = -3f;
    public float topSpeedKPH = 300f;               // 最大速度(km/h)
    public float maxSteerAngle = 17;                // 最大转角--
    public float brakeAcceleration = -18f;          // 刹车减速
    public float driftAcceleration = -7f;           // 漂移加速度
    public float driftCarAngleMax = 30;             // 漂移最大角度
    public float driftMinSpeed = 35;                // 最小漂移速度
    public float driftAngularSpeed = 120;           // 漂移角速度
    public float driftOverAngularSpeed = 40;        // 漂移出弯角速度
    public float redriftAnglePercent = 0.5f;        // 重新漂移角度百分比
    public float nitroAddMaxSpeed = 20;             // 氮气加速增加的速度
    public float driftDistanceToNitro = 0.1f;      // 漂移距离转换为氮气值
    public float nitro1Consume = 10;                // 第一段氮气每秒消耗的氮气
    public float nitro2Consume = 20;                // 第二段氮气每秒消耗的氮气
    public float nitro1Acceleration = 5;            // 第一段加速加速值
    public float nitro2Acceleration = 10;           // 第二段加速加速值

    public float driftOverAntiSpeed = 40;           // 漂移出弯反向旋转角速度

    /// <summary>
    /// Last race rank shown to the player; updateRankIdx treats a smaller index as moving up.
    /// </summary>
    public int rankIdx = 6;
    /// <summary>
    /// Path-node indices passed on the current lap; updateLap counts a lap once this holds all but
    /// one of the road's nodes, then clears it.
    /// </summary>
    public List<int> curLapDetectList = new List<int>();
    public List<int> totalLapDetectList = new List<int>();
    public XGameConfigs.CarRange carRange = XGameConfigs.CarRange.A;
    public string playerName = "You";
    [HideInInspector]
    public Animator airAni;
    int soundTimer = 0;
    int updateUINitroTime = 0;

    public MeshRenderer bodyRenderer;
    public MeshRenderer glassRenderer;

    public Transform frontRotateCenter;             // 前轮组最高旋转效率球心
    public Transform backRotateCenter;              // 后轮组最高旋转效率球心
    public Transform COM;                           // 当前重心

    public Transform wheelFL;                       // 车轮模型
    public Transform wheelFR;
    public Transform wheelRL;
    public Transform wheelRR;

    public XWheelSuspension suspensionFL, suspensionFR, suspensionRL, suspensionRR; // 四个悬挂模型

    public XCarInput inputSteerL;
    public XCarInput inputSteerR;
    public XCarInput inputGas;
    public XCarInput inputBrake;
    public XCarInput inputNitro;

    public AnimationCurve torqueCurve;      // 加速度曲线         输入=当前速度
    public AnimationCurve steerLimitCurve;  // 转向限制曲线
    public AnimationCurve driftAngularCurve;        // 漂移中角度旋转曲线
    public AnimationCurve driftAngularSpeedCurve;   // 漂移角速度曲线

    public AudioClip engineClip;
    public AudioClip skidClip;
    public AudioClip impactClip;
    public AudioClip jet1Clip;
    public AudioClip jet2Clip;
    public AudioClip touchGroundClip;
    public AudioClip jetStopClip;

    public LensFlare nightLightL, nightLightR, brakeLightL, brakeLightR; // 灯光
    public Light frontLightL, frontLightR;

    public bool nightLightOn = false;

    public CarState state = CarState.Empty; // 当前运行状态
    /// <summary>
    /// Signed yaw in degrees from runningForward to the body's forward, written by calcCarAngle
    /// each step; positive means rotated about +Y.
    /// </summary>
    public float carAngle;
    public float carAngleABS;
    public SteerDirection steerDirection = SteerDirection.None;
    public float currentSpeedKPH = 0;


    public SteerDirection driftDirection = SteerDirection.None; // 当前漂移方向

    public Transform[] fxRunNitro;          // 二段冲刺氮气后排尾喷
    public Transform[] fxAccNitro1;         // 一段加速喷气
    public Transform[] fxAccNitro2;         // 二段加速喷气
    public GameObject fastSpeedFx;          // 极速特效
    public bool isAI = false;               // 是否是AI操控
    public NosState nitroState = NosState.None;

    [HideInInspector]
    public Transform trans;
    [HideInInspector]
    public int curTargetIdx = 4;                        // 目标路点
    [HideInInspector]
    public float totalRunTime = 0;                      // 当前总用时
    [HideInInspector]
    public string carName;
    [HideInInspector]
    public bool eliminated = false;
    [HideInInspector]
    public bool floating = false;

    [HideInInspector]
    public bool lapUpdating = false;
    Vector3 roadLowestPos = new Vector3(5, 5, 5);        // 推测路面最低点，用于car rech法元素修正
    [HideInInspector]
    public float currentSpeed;
    [HideInInspector]
    public float driftOverAngle;
    [HideInInspector]
    public int carNormalLayer;
    [HideInInspector]
    public XCar car;
    [HideInInspector]
    public Rigidbody rigid;
    [HideInInspector]
    public int stayHitRoadSideCount = 0;
    [HideInInspector]
    public float safeDriveTime = 0;
    [HideInInspector]
    public bool collisionSoundPlaying = false;
    [HideInInspector]
    public AudioSource impactSound;
    [HideInInspector]
    public AudioSource nitroStopSound;

    public PropOfCar poc;

    /// <summary>
    /// Direction the velocity is applied along; in Run, Empty and Reverse it follows the body,
    /// while in Drift and DriftOver it is turned separately so the body can slide at an angle to
    /// it.
    /// </summary>
    public Vector3 runningForward = Vector3.forward;

    Vector3 steerRotCenter; // 旋转球心

    /// <summary>
    /// Base top speed in m/s, e.g. 300 km/h / 3.6 = 83.33; topSpeed adds the current nitro bonus to
    /// it.
    /// </summary>
    float originTopSpeed_;
    float wheelBase;
    /// <summary>
    /// Seconds all four wheels may be off the ground before CheckException resets the car.
    /// </summary>
    float maxFloatTime = 3;
    float steerAngleMaxLimit;
    float steerValue;
    float steerAngle;
    float steerAngleSpeed;
    float brakeValue;
    float nosValue;
    float maxUpAngle = 80;

    float currentAcceleration;
    float accExtend;    // 额外加速度

    /// <summary>
    /// Nitro top-speed bonus in m/s, set in init from nitroAddMaxSpeed, e.g. 20 km/h gives 5.56;
    /// Step2 doubles it.
    /// </summary>
    float originNitroAddMaxSpeed = 10;     // 氮气加速增加的速度--事实

    bool isSteering;
    bool isBraking;
    float driftCarAngleEnd;
    bool driftInMaxAngle;
    Vector3 lastDriftPos = Vector3.one;

    float wheelRadius;
    float wheelPerimeter;

    List<Renderer> carAllRenders = new List<Renderer>();

    AudioSource engineSound;
    AudioSource skidSound;
    AudioSource jet1Sound;
    AudioSource jet2Sound;
    AudioSource touchGroundSound;

    float lastFloatingEulerX;
    // 漂移特效
    ParticleSystem fxDriftFL;
    ParticleSystem fxDriftFR;
    ParticleSystem fxDriftRL;
    ParticleSystem fxDriftRR;

    XRoadSystem roadSystem;

    /// <summary>
    /// Nitro pool, clamped to 100 by addNitro and checkDrift and to 0 when checkNitroAcc empties
    /// it.
    /// </summary>
    float totalNitro;
    [HideInInspector]
    public bool nitroAccelerating = false;
    float nitroAcc;
    float currentNitroSpeed;
    float curMaxAcceleration;
    float curDriftDis;                       // 漂移距离

    bool flashing = false;
    float flashTime = 0;
    float flashInterval = 0;

    /// <summary>
    /// Seconds after readyGo during which updateRankIdx ignores rank changes; readyGo sets it to 0
    /// when the delay ends.
    /// </summary>
    float showRankDelay = 3;
    /// <summary>
    /// Positive while the launch smoke coroutine runs; Fx then leaves the smoke playing outside a
    /// drift.
    /// </summary>
    float firstStartSmokeTime = -1;

    float curFlyTime = 0;
    int curLap = 0;

    bool flFlashing = false;
    float flashFLInterval = 0;

    GameObject blueNitroEf;
    GameObject yellowNitroEf;

    /// <summary>
    /// Consecutive physics steps with projected speed under 2 m/s; past 60 the car is reset as
    /// stuck.
    /// </summary>
    int stayHitObstacleCount = 0;
    float floatStartTime;
    float floatingEulerX;
    /// <summary>
    /// Converts the radians-per-second result in steering() to degrees per second.
    /// </summary>
    float radSpeed = Mathf.Rad2Deg;

    /// <summary>
    /// Collects every Renderer under the car for flashing, then creates the CarEffect child under
    /// the front pivot, keeps its two nitro pickup effects and starts all of its children hidden.
    /// </summary>
    private void Awake()
    {
        trans = transform;

        checkRenders(trans);

        carNormalLayer = LayerMask.NameToLayer("Vehicle");

        Transform nfxt = Tools.Instantiate(Resources.Load<GameObject>("CarEffect"), frontRotateCenter, Vector3.zero).transform;
        blueNitroEf = nfxt.Find("NitroBlue").gameObject;
        yellowNitroEf = nfxt.Find("NitroYellow").gameObject;
        // Runs before anything can show the effects, so addNitro is the only code that turns them
        // on briefly.
        for (int i = nfxt.childCount - 1; i >= 0; i--)
        {
            nfxt.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Resolves scene singletons, caches the Rigidbody and wheel size, creates the sound sources
    /// and drift smoke, then runs init. It disables the component at the end, so Update and
    /// FixedUpdate stay idle until it is enabled again.
    /// </summary>
    private void Start()
    {
        if (roadSystem == null)
        {
            roadSystem = XRoadSystem.instance;
        }

        // Only the player's car gets the scene cubemap on body and glass; AI cars get none.
        if (isAI)
        {
            bodyRenderer.material.SetTexture("_Cube", null);
            glassRenderer.material.SetTexture("_Cube", null);
        }
        else
        {
            bodyRenderer.material.SetTexture("_Cube", RaceScene.instance.cubemaps[0]);
            glassRenderer.material.SetTexture("_Cube", RaceScene.instance.cubemaps[0]);
        }

        rigid = GetComponent<Rigidbody>();
        // Moves the physics center of mass to the COM child so handling follows the model rather
        // than the collider's default.
        rigid.centerOfMass = COM.localPosition;
        // Fixed wheelbase used as the turning-radius base in steering(); it does not come from the
        // model.
        wheelBase = 1.5f;
        steerAngleMaxLimit = maxSteerAngle;

        originTopSpeed_ = topSpeedKPH * (1f / 3.6f);

        runningForward = trans.forward;

        calcWheelData();

        engineSound = AudioPlayer.instance.createSoundSource(trans, 5, 0, engineClip, true, true);
        skidSound = AudioPlayer.instance.createSoundSource(trans, 5, 0, skidClip, true);
        impactSound = AudioPlayer.instance.createSoundSource(trans, 5, 1, impactClip, false);
        jet1Sound = AudioPlayer.instance.createSoundSource(trans, 5, 1, jet1Clip, false);
        jet2Sound = AudioPlayer.instance.createSoundSource(trans, 5, 1, jet2Clip, false);
        touchGroundSound = AudioPlayer.instance.createSoundSource(trans, 5, 1, touchGroundClip, false);
        nitroStopSound = AudioPlayer.instance.createSoundSource(trans, 5, 1, jetStopClip, false);

        // Each smoke emitter is placed one wheel radius below its suspension point, which is
        // roughly where the tyre meets the road.
        GameObject temp = Tools.Instantiate(XGamePrefabs.instance.fxDriftSmoke, suspensionFL.transform, Vector3.up * -wheelRadius);
        fxDriftFL = temp.GetComponent<ParticleSystem>();
        temp = Tools.Instantiate(XGamePrefabs.instance.fxDriftSmoke, suspensionFR.transform, Vector3.up * -wheelRadius);
        fxDriftFR = temp.GetComponent<ParticleSystem>();
        temp = Tools.Instantiate(XGamePrefabs.instance.fxDriftSmoke, suspensionRL.transform, Vector3.up * -wheelRadius);
        fxDriftRL = temp.GetComponent<ParticleSystem>();
        temp = Tools.Instantiate(XGamePrefabs.instance.fxDriftSmoke, suspensionRR.transform, Vector3.up * -wheelRadius);
        fxDriftRR = temp.GetComponent<ParticleSystem>();

        // Runs after the sound sources exist, because init's setNitroState stops the jet sounds.
        init();

        roadLowestPos = XRoadSystem.instance.lowestBounds.min;

        this.enabled = false;

        AirWire();
    }

    /// <summary>
    /// Does visual work per rendered frame: spins and steers the wheel meshes, adds race time,
    /// blinks headlights and toggles the high-speed effect.
    /// </summary>
    public void Update()
    {
        // Spin angle equals distance travelled over the circumference, times 360; e.g. 22 m/s for
        // 0.02 s over a 2.2 m perimeter gives 0.44 / 2.2 * 360 = 72 degrees.
        float rotAngle = 360f * (currentSpeed * Time.deltaTime / wheelPerimeter);

        wheelFL.Rotate(rotAngle, 0, 0, Space.Self);
        wheelFR.Rotate(rotAngle, 0, 0, Space.Self);
        wheelRL.Rotate(rotAngle, 0, 0, Space.Self);
        wheelRR.Rotate(rotAngle, 0, 0, Space.Self);

        float realY = trans.eulerAngles.y;
        float runningY = Quaternion.LookRotation(runningForward).eulerAngles.y;
        // Signed yaw from the travel heading to the body heading. In a drift the front wheels are
        // turned by minus this, so they point back along the direction of travel instead of using
        // steerAngle.
        float deltaY = Mathf.DeltaAngle(runningY, realY);
        float wSteer = steerAngle;
        if (state == CarState.Drift || state == CarState.DriftOver)
        {
            wSteer = -deltaY;
        }
        wheelFL.localEulerAngles = new Vector3(wheelFL.localEulerAngles.x, wSteer - wheelFL.localEulerAngles.z, wheelFL.localEulerAngles.z);
        wheelFR.localEulerAngles = new Vector3(wheelFR.localEulerAngles.x, wSteer - wheelFR.localEulerAngles.z, wheelFR.localEulerAngles.z);

        // Time counts until elimination in elimination matches, until the level is done during a
        // forced guide, and otherwise until the lap count reaches the match's lap total.
        if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.Elimination)
        {
            if (!eliminated)
            {
                totalRunTime += Time.deltaTime;
            }
        }
        else
        {

            if (LocalDB.hasForceGuide)
            {
                if (!GameUI.levelComplete)
                {
                    totalRunTime += Time.deltaTime;
                }
            }
            else
            {
                if (curLap < XGlobal.instance.curCfgMatch.lap)
                {
                    totalRunTime += Time.deltaTime;
                }
            }

        }

        if (flFlashing)
        {
            flashFrontLight();
        }

        // The high-speed effect is for the player only and is toggled at the 200 km/h threshold,
        // and only when its active state must change.
        if (!isAI)
        {
            if (currentSpeedKPH > 200)
            {
                if (!fastSpeedFx.activeSelf)
                {
                    fastSpeedFx.SetActive(true);
                }
            }
            else
            {
                if (fastSpeedFx.activeSelf)
                {
                    fastSpeedFx.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// The order below matters. steering() reads last step's acceleration and adds to accExtend
    /// before driving() consumes it. checkDrift reads isBraking before it is refreshed, and
    /// driving() needs both the state and the nitro values already set.
    /// </summary>
    public void FixedUpdate()
    {
        // Cleared every step because steering() adds to it, and only while steering.
        accExtend = 0;

        currentSpeed = rigid.velocity.magnitude;
        // Reverse speed is made negative and capped at -20 m/s, so the rest of the pipeline can
        // treat backing up as negative speed.
        if (state == CarState.Reverse)
        {
            currentSpeed = -currentSpeed;
            if (currentSpeed < -20)
            {
                currentSpeed = -20;
            }
        }

        currentSpeedKPH = currentSpeed * 3.6f;


        // Outside drift states the travel direction simply follows the body.
        if (state == CarState.Run || state == CarState.Empty)
        {
            runningForward = trans.forward;
        }

        // 计算用自动寻路的最终取值
        updateRotCenter();
        carAngle = calcCarAngle();
        carAngleABS = Mathf.Abs(carAngle);


        steering();

        checkDrift();

        if (inputBrake != null)
        {
            brakeValue = inputBrake.inputValue;
        }

        // Lighting runs only when the pressed flag changes, and any brake press cancels nitro.
        bool b = inputBrake && inputBrake.pressed;
        if (b != isBraking)
        {
            isBraking = b;

            Lighting();
        }

        if (isBraking)
        {
            setNitroState(NosState.None);
        }

        driving();

        Sound();
        Fx();
        CheckException();

        updateAirWire();
    }

    /// <summary>
    /// Sets the car's starting state once: nitro values and pool, map marker, lights and
    /// suspensions. It also defers a step that freezes the Rigidbody and turns off auto gas until
    /// readyGo releases them.
    /// </summary>
    private void init()
    {
        // Converts the km/h bonus to m/s, e.g. 20 / 3.6 = 5.56.
        originNitroAddMaxSpeed = nitroAddMaxSpeed * (1f / 3.6f);

        setNitroState(NosState.None, true); if (XGlobal.fullNitroStart && !isAI)
        {
            XGlobal.fullNitroStart = false;
            totalNitro = 100;
        }
        else
        {
            totalNitro = 30.000002f;
        }
        if (!isAI)
        {
            GameUI.instance.updateNitroBar(totalNitro, false);
        }


        initState();

        // Deferred through DelayInvoke, this zeroes motion, makes the body kinematic and stops
        // auto gas. The car controller stays enabled only for obstacle AI.
        StartCoroutine(DelayInvoke.start(() =>
        {
            rigid.velocity = Vector3.zero;
            rigid.angularVelocity = Vector3.zero;

            rigid.isKinematic = true;
            autoGas = false;
            car.enabled = car.obstacleAI;
        }, 2));


        nightLightL.gameObject.SetActive(nightLightOn);
        nightLightR.gameObject.SetActive(nightLightOn);
        frontLightL.gameObject.SetActive(false);
        frontLightR.gameObject.SetActive(false);

        // The minimap marker is lifted above the track, higher for the player (150) than for
        // racers (100). It is hidden for obstacle AI.
        Transform tranMapCarPoint = trans.Find("MapCarPoint");
        if (tranMapCarPoint != null)
        {
            Vector3 tp = tranMapCarPoint.localPosition;
            Material mapMat = tranMapCarPoint.GetComponent<MeshRenderer>().material;
            if (isAI)
            {
                if (car.obstacleAI)
                {
                    tranMapCarPoint.gameObject.SetActive(false);
                }
                else
                {
                    tranMapCarPoint.gameObject.SetActive(true);
                    mapMat.color = XGlobal.XReadOnly.RACER_MAP_COLOR;
                }

                tp.y = 100;
            }
            else
            {
                tranMapCarPoint.gameObject.SetActive(true);
                mapMat.color = XGlobal.XReadOnly.PLAYER_MAP_COLOR;

                tp.y = 150;
            }

            tranMapCarPoint.localPosition = tp;
        }

        bool useKinematic = false;

        if (useKinematic)
        {
            rigid.mass *= 0.1f;
        }

        suspensionFL.init(useKinematic, !isAI);
        suspensionFR.init(useKinematic, !isAI);
        suspensionRL.init(useKinematic, !isAI);
        suspensionRR.init(useKinematic, !isAI);

        if (fastSpeedFx != null)
        {
            fastSpeedFx.SetActive(false);
        }
    }

    /// <summary>
    /// Removes and then re-adds the handler, so repeated calls never subscribe inputNitroPressed
    /// twice.
    /// </summary>
    public void resetInputNitro()
    {
        if (inputNitro != null)
        {
            inputNitro.OnPressDown -= inputNitroPressed;
            inputNitro.OnPressDown += inputNitroPressed;
        }
    }

    /// <summary>
    /// Normal driving and reversing pivot on the rear axle point. Both drift states pivot halfway
    /// between the rear and front points, so the body swings around its middle.
    /// </summary>
    private void updateRotCenter()
    {
        if (state == CarState.Drift)
        {
            steerRotCenter = Vector3.Lerp(backRotateCenter.position, frontRotateCenter.position, 0.5f);
        }
        else if (state == CarState.DriftOver)
        {
            steerRotCenter = Vector3.Lerp(backRotateCenter.position, frontRotateCenter.position, 0.5f);
        }
        else
        {
            steerRotCenter = backRotateCenter.position;
        }
    }

    /// <summary>
    /// Turns the rotation from runningForward to the body's forward into an angle and axis. The
    /// angle is positive when the axis points up, giving a signed yaw.
    /// </summary>
    private float calcCarAngle()
    {
        Quaternion rot = Quaternion.FromToRotation(runningForward, trans.forward);
        float angle;
        Vector3 axis;
        rot.ToAngleAxis(out angle, out axis);

        return axis.y > 0 ? angle : -angle;
    }

    /// <summary>
    /// Wheel radius comes from the rear-left wheel mesh's render bounds, half its height. The
    /// circumference is 2 * pi * r, e.g. r = 0.35 gives 2.2 m.
    /// </summary>
    private void calcWheelData()
    {
        wheelRadius = wheelRL.GetComponent<MeshRenderer>().bounds.extents.y; // 车轮半径
        wheelPerimeter = wheelRadius * 2 * Mathf.PI;
    }

    // 转向计算
    private void steering()
    {
        if (OutController)
        {
            return;
        }
        // 计算输入转向值
        if (inputSteerR != null)
        {
            // Right input counts positive and left negative. Holding both cancels them out.
            steerValue = inputSteerR.inputValue;
        }

        if (inputSteerL != null)
        {
            steerValue -= inputSteerL.inputValue;
        }

        // A dead zone of plus or minus 0.01 counts as no steering. The early return leaves
        // steerAngle at its last value.
        if (steerValue < 0.01f && steerValue > -0.01f)
        {
            steerDirection = SteerDirection.None;
            isSteering = false;
            return;
        }

        isSteering = true;

        steerDirection = steerValue > 0 ? SteerDirection.Right : SteerDirection.Left;


        // min为最大转角，max为转角最大限制角度--为最大保证汽车能转弯，加入遇到拐弯时增加可使用的最大角度
        steerAngleMaxLimit = maxSteerAngle * steerLimitCurve.Evaluate(currentSpeed / topSpeed);

        steerAngle = steerAngleMaxLimit * steerValue;

        // steerAngleSpeed是基于steerAngle而计算的
        float radius = wheelBase / Mathf.Sin(steerAngle * Mathf.Deg2Rad);

        // Yaw rate = speed / R in rad/s, converted to degrees; e.g. 20 / 8.64 = 2.31 rad/s = 132.6
        // deg/s, or 2.65 degrees per 0.02 s step.
        steerAngleSpeed = currentSpeed / radius * radSpeed;

        // 此处使用实际转角来转动轮子，rigid.RotateAround函数应该是直接修改了Transform的值
        float addAngle = steerAngleSpeed * Time.fixedDeltaTime;

        // Run, Empty and Reverse turn the body around the pivot and carry the travel direction
        // with it. The drift states instead turn only runningForward, 1.1 times faster, and leave
        // the body's slide angle to checkDrift.
        if (state == CarState.Run || state == CarState.Empty)
        {
            trans.RotateAround(steerRotCenter, trans.up, addAngle);
            runningForward = trans.forward;
        }
        else if (state == CarState.Reverse)
        {
            trans.RotateAround(steerRotCenter, trans.up, addAngle);
            runningForward = trans.forward;
        }
        else if (state == CarState.Drift)
        {
            Quaternion q = Quaternion.AngleAxis(addAngle * 1.1f, trans.up);
            runningForward = q * runningForward;
        }
        else if (state == CarState.DriftOver)
        {
            Quaternion q = Quaternion.AngleAxis(addAngle * 1.1f, trans.up);
            runningForward = q * runningForward;
        }

        // Cornering drag uses last step's acceleration. E.g. acceleration 10, angle 10 degrees,
        // curMaxAcceleration 15 gives -4.92 - 1.5 = -6.42 added to accExtend.
        float rollAcc = -currentAcceleration * 0.5f * Mathf.Cos(steerAngle * Mathf.Deg2Rad);

        accExtend += (rollAcc - curMaxAcceleration * 0.1f);

    }

    // 加速和刹车计算
    private void driving()
    {
        // While flashing, renderers toggle every 0.15 s until flashTime runs out. The toggle reads
        // the first collected renderer, so the list must not be empty.
        if (flashing)
        {
            flashTime -= Time.fixedDeltaTime;
            if (flashTime < 0)
            {
                flashCar(false);
            }
            else
            {
                flashInterval -= Time.fixedDeltaTime;
                if (flashInterval < 0)
                {
                    flashInterval = 0.15f;
                    updateRenderState(!carAllRenders[0].enabled);
                }
            }
        }

        // Without auto gas, zero gas forces Empty from any state, and gas only starts Run from
        // Empty.
        if (!autoGas)
        {
            if (inputGas == null || inputGas.inputValue == 0)
            {
                SetState(CarState.Empty);
            }
            else if (inputGas != null && inputGas.inputValue > 0.0001f && state == CarState.Empty)
            {
                SetState(CarState.Run);
            }
        }

        // Refreshes nitroAcc, curMaxAcceleration and the topSpeed bonus before any acceleration
        // below uses them.
        checkNitroAcc();
        // Coasting and airborne cars brake or coast at emptyAcc plus nitro, and fall back to plain
        // emptyAcc above topSpeed.
        if (state == CarState.Empty || floating)
        {
            if (isBraking)
            {
                currentAcceleration = -Mathf.Abs(brakeValue * brakeAcceleration);
            }
            else
            {
                currentAcceleration = emptyAcc + nitroAcc;
            }

            if (currentSpeed > topSpeed)
            {
                currentAcceleration = emptyAcc;
            }
        }
        else if (state == CarState.Run)
        {
            if (isBraking)
            {
                currentAcceleration = -Mathf.Abs(brakeValue * brakeAcceleration);
            }
            else
            {
                // At or above topSpeed the acceleration from the previous step is kept here, then
                // accExtend and the gas scale are applied to it.
                if (currentSpeed < topSpeed)
                {
                    currentAcceleration = curMaxAcceleration * torqueCurve.Evaluate(currentSpeed / topSpeed);
                }

                currentAcceleration += accExtend;

                if (!autoGas)
                {
                    currentAcceleration *= inputGas == null ? 0 : inputGas.inputValue;
                }
            }
        }
        else if (state == CarState.DriftOver)
        {
            if (isBraking)
            {
                currentAcceleration = -Mathf.Abs(brakeValue * brakeAcceleration);
            }
            else
            {
                currentAcceleration = curMaxAcceleration * torqueCurve.Evaluate(currentSpeed / topSpeed);
                currentAcceleration += accExtend;
                // Only forward push is scaled by cos of the slide angle, e.g. 30 degrees gives
                // 0.866 of it; braking and drag are not reduced.
                if (currentAcceleration > 0)
                {
                    currentAcceleration *= Mathf.Cos(carAngleABS * Mathf.Deg2Rad);
                }
            }
        }
        else if (state == CarState.Drift)
        {
            if (isBraking)
            {
                currentAcceleration = -Mathf.Abs(brakeValue * brakeAcceleration);
            }
            else
            {
                // Past 90 percent of the maximum slide angle the car just bleeds speed at
                // driftAcceleration instead of using engine torque.
                if (!driftInMaxAngle)
                {
                    if (currentSpeed < topSpeed)
                    {
                        currentAcceleration = curMaxAcceleration * torqueCurve.Evaluate(currentSpeed / topSpeed);
                    }
                    currentAcceleration += accExtend;
                    if (!autoGas)
                    {
                        currentAcceleration *= inputGas == null ? 0 : inputGas.inputValue;
                    }
                }
                else
                {
                    currentAcceleration = driftAcceleration;
                }
            }
        }
        else if (state == CarState.Reverse)
        {
            // Reverse is capped at one fifth of topSpeed. Holding the brake in Reverse pushes
            // speed further negative, and releasing it pulls back toward zero.
            float maxBackSpeed = topSpeed / 5;

            if (currentSpeed >= maxBackSpeed)
            {
                currentSpeed = maxBackSpeed;
                currentAcceleration = 0;
            }
            else
            {
                if (isBraking)
                {
                    currentAcceleration = -curMaxAcceleration * torqueCurve.Evaluate(currentSpeed / topSpeed);
                }
                else
                {
                    currentAcceleration = curMaxAcceleration * torqueCurve.Evaluate(currentSpeed / topSpeed);
                }
            }
            currentAcceleration += accExtend;
            if (!autoGas)
            {
                currentAcceleration *= inputGas == null ? 0 : inputGas.inputValue;
            }
        }

        // 如果当前速度大于极限速度
        if (currentSpeed > topSpeed)
        {
            if (currentSpeed > originTopSpeed_ + originNitroAddMaxSpeed)
            {
                currentSpeed = originTopSpeed_ + originNitroAddMaxSpeed;
            }
            currentAcceleration = emptyAcc;
        }

        float currentSpeedNew = currentSpeed + currentAcceleration * Time.fixedDeltaTime;

        // Crossing below zero switches to Reverse, and crossing back to zero or more returns to
        // Run. This makes the sign of speed the only thing that picks forward or reverse.
        if (currentSpeedNew < 0)
        {
            SetState(CarState.Reverse);
            stayHitObstacleCount = 0;
        }
        else
        {
            // More than 60 steps crawling under 2 m/s, which is 1.2 s at Unity's default 0.02 s
            // step, counts as stuck and resets the car.
            if (currentSpeedNew < 2)
            {
                stayHitObstacleCount++;
                if (stayHitObstacleCount > 60)
                {
                    stayHitObstacleCount = 0;
                    resetCar(true, 0.5f, 15, XcarAniState.Empty);
                }
            }
            else
            {
                stayHitObstacleCount = 0;
            }
            if (currentSpeedNew >= 0 && state == CarState.Reverse)
            {
                SetState(CarState.Run);
            }
        }
        Vector3 v = runningForward;
        // Empty moves along the flattened heading at the current horizontal speed, not the clamped
        // scalar. Acceleration is tripled in the air so airborne cars lose speed faster.
        if (state == CarState.Empty)
        {
            v.y = 0;
            v.Normalize();

            Vector3 rv = rigid.velocity;
            rv.y = 0;

            if (floating)
            {
                currentAcceleration *= 3;
            }

            currentSpeedNew = rv.magnitude + currentAcceleration * Time.fixedDeltaTime;
        }

        Vector3 act = v * currentSpeedNew;

        float rigidY = rigid.velocity.y;

        if (rigidY < -15)
        {
            rigidY = -15;
        }

        rigid.velocity = new Vector3(act.x, rigidY, act.z);

        // Every time the player's safeDriveTime passes 20 s it is zeroed, the safe-drive counter
        // and tip are updated, and 20 nitro is granted.
        if (!isAI)
        {
            safeDriveTime += Time.fixedDeltaTime;
            if (safeDriveTime > 20.0f)
            {
                safeDriveTime = 0;
                GameUI.instance.safeDriveCount++;
                GameUI.instance.resetTip(GameUI.TipType.SafeDrive);

                addNitro(20, XGameConfigs.Item.ItemType.None);
            }
        }
    }

    // 设置角速度--参数是表示绝对角/度
    private void SetCarAngular(float angular)
    {
        float deltaAngle = angular - carAngle;

        // 漂移视觉上面有问题--
        if ((driftDirection == SteerDirection.Left && deltaAngle > 0) || (driftDirection == SteerDirection.Right && deltaAngle < 0))
        {
            return;
        }

        trans.RotateAround(steerRotCenter, trans.up, deltaAngle);
    }

    // 偏移角速度
    private void OffsetCarAngular(float deltaAngle)
    {
        // 漂移视觉上面有问题--
        if ((driftDirection == SteerDirection.Left && deltaAngle > 0) || (driftDirection == SteerDirection.Right && deltaAngle < 0))
        {
            return;
        }
        trans.RotateAround(steerRotCenter, trans.up, deltaAngle);
    }

    /// <summary>
    /// Sets the drift side from steerValue, where zero counts as Right. The target slide angle is
    /// plus or minus driftCarAngleMax. Drift distance restarts unless this is a re-drift coming
    /// from DriftOver.
    /// </summary>
    private void InitialDrift(CarState lastSt)
    {
        driftCarAngleEnd = driftCarAngleMax * (steerValue < 0 ? -1 : 1);
        driftDirection = steerValue < 0 ? SteerDirection.Left : SteerDirection.Right;
        driftInMaxAngle = false;

        // Starts distance tracking from here so updateDriftDis only measures travel inside the
        // drift.
        lastDriftPos = trans.position;

        if (!isAI)
        {
            if (skidSound != null)
            {
                skidSound.Play();

                // Lerp clamps its factor, so skid volume is the slide fraction limited to 0..1,
                // times the player's sound volume.
                float turnningSoundPer = Mathf.Lerp(0f, 1f, carAngleABS / driftCarAngleMax);
                float turnningSoundToPlay = LocalDB.soundVolume;

                skidSound.volume = turnningSoundPer * turnningSoundToPlay;
            }

            GameUI.instance.resetTip(GameUI.TipType.DriftDis);
        }

        if (lastSt != CarState.DriftOver)
        {
            curDriftDis = 0;
        }
    }

    /// <summary>
    /// Runs the drift state machine. Run enters Drift; Drift swings the body toward the target
    /// angle and earns nitro; DriftOver swings the body and travel direction back together, or
    /// flips into a new drift.
    /// </summary>
    private void checkDrift()
    {
        if (state == CarState.Run)
        {
            // isBraking still holds last step's value here, so a drift starts on the first step
            // the brake is pressed while steering. Holding the brake afterwards just brakes.
            if (isSteering && !isBraking && inputBrake && inputBrake.pressed)
            {
                SetState(CarState.Drift);
            }
        }
        else if (state == CarState.Drift)
        {
            updateDriftDis();

            if (!isAI)
            {
                GameUI.instance.updateDriftDis(curDriftDis);
                GameUI.instance.updateNitroBar(totalNitro, false);
            }

            if (totalNitro > 100)
            {
                totalNitro = 100;
            }
            // Swing speed follows a curve over the slide fraction. E.g. curve value 1 with the
            // default 120 deg/s gives 2.4 degrees per 0.02 s step, about 13 steps to reach 30.
            float per = Mathf.Abs(carAngle) / driftCarAngleMax;

            float driftAngular = driftAngularSpeedCurve.Evaluate(per) * driftAngularSpeed;

            float deltaAngle = driftAngular * Time.fixedDeltaTime;

            if (driftDirection == SteerDirection.Left)
            {
                deltaAngle = -deltaAngle;
            }
            // Below the target angle the body is turned by the increment; at or past it the body
            // is set exactly to the target.
            if ((driftDirection == SteerDirection.Right && carAngle < driftCarAngleEnd) ||
                (driftDirection == SteerDirection.Left && carAngle > driftCarAngleEnd))
            {
                OffsetCarAngular(deltaAngle);
            }
            else
            {
                SetCarAngular(driftCarAngleEnd);
            }

            driftInMaxAngle = per > 0.9f;

            // Releasing or reversing the steering, or dropping under driftMinSpeed in km/h, starts
            // the recovery and records the slide angle at that moment.
            if (steerDirection != driftDirection || currentSpeedKPH < driftMinSpeed)
            {
                SetState(CarState.DriftOver);
                driftOverAngle = carAngle;
            }


            // Reset after every measured step so the same travel is never counted twice.
            lastDriftPos = trans.position;

            // 漂移中声音
            if (skidSound != null)
            {
                float per1 = Mathf.Lerp(0f, 1f, carAngleABS / driftCarAngleMax);
                float turnningSoundToPlay = LocalDB.soundVolume;

                skidSound.volume = per1 * turnningSoundToPlay;
            }
        }
        else if (state == CarState.DriftOver)
        {
            // Leaves recovery for Run when Tools.FloatFlagEqual reports that carAngle no longer
            // matches the angle saved on entering DriftOver.
            if (!Tools.FloatFlagEqual(carAngle, driftOverAngle))
            {
                SetState(CarState.Run);
                return;
            }

            updateDriftDis();

            // Steering against the original drift while the slide is still above
            // redriftAnglePercent of the maximum, e.g. over 15 of 30 degrees, starts a new drift.
            // InitialDrift then picks the new side from steerValue.
            if ((driftDirection == SteerDirection.Left && steerValue > 0.0001f) || (driftDirection == SteerDirection.Right && steerValue < -0.0001f))
            {
                if (carAngleABS > driftCarAngleMax * redriftAnglePercent)
                {
                    SetState(CarState.Drift);
                    return;
                }
            }

            // The body turns back toward the travel direction, opposite the sign of carAngle. The
            // travel direction turns toward the body at driftOverAntiSpeed / driftOverAngularSpeed
            // times that rate, 1 with the defaults.
            float deltaAngular = driftOverAngularSpeed * Time.fixedDeltaTime * driftAngularSpeedCurve.Evaluate(carAngleABS / driftCarAngleMax);
            if (carAngle > 0)
            {
                deltaAngular = -deltaAngular;
            }

            trans.RotateAround(steerRotCenter, trans.up, deltaAngular);

            runningForward = Quaternion.AngleAxis(-deltaAngular * (driftOverAntiSpeed / driftOverAngularSpeed), trans.up) * runningForward;

            // 漂移中声音
            if (skidSound != null)
            {
                float per1 = Mathf.Lerp(0f, 1f, carAngleABS / driftCarAngleMax);
                float turnningSoundToPlay = LocalDB.soundVolume;

                skidSound.volume = per1 * turnningSoundToPlay;
            }

            lastDriftPos = trans.position;
        }
    }

    /// <summary>
    /// Adds distance since lastDriftPos. The player's drift counters get the full distance, and any
    /// car gets distance times driftDistanceToNitro as nitro, e.g. 10 m at 0.1 gives 1.
    /// </summary>
    private void updateDriftDis()
    {
        float curDis = Vector3.Distance(lastDriftPos, trans.position);

        if (!isAI)
        {
            GameUI.instance.totalDriftDis += curDis;
            curDriftDis += curDis;
        }

        totalNitro += curDis * driftDistanceToNitro;
    }

    // 声音处理
    private void Sound()
    {
        // Runs the engine sound update once every three physics steps.
        soundTimer += 1;
        if (soundTimer < 3)
        {
            return;
        }
        soundTimer = 0;

        // engine
        if (engineSound != null)
        {
            float engineTargetVolume = 0;

            if (state != CarState.Reverse)
            {
                engineTargetVolume = Mathf.Lerp(engineSound.volume, Mathf.Clamp(1, 0.35f, 0.6f), Time.deltaTime * 5);
            }
            else
            {
                engineTargetVolume = Mathf.Lerp(engineSound.volume, Mathf.Clamp(Mathf.Abs(1), 0.35f, 0.6f), Time.deltaTime * 5);
            }

            // Pitch eases toward 1 at rest up to 2 at topSpeed. Inside FixedUpdate, Time.deltaTime
            // returns the fixed step.
            engineSound.pitch = Mathf.Lerp(engineSound.pitch, Mathf.Lerp(1f, 2f, currentSpeed / topSpeed), Time.deltaTime * 5);


            // 设置声音
            float toPlayEngineSound = LocalDB.soundVolume;
            engineTargetVolume = engineTargetVolume * toPlayEngineSound;

            engineSound.volume = engineTargetVolume;

        }
    }

    /// <summary>
    /// Drift smoke plays while the slide exceeds 10 percent of the maximum angle, e.g. 3 of 30
    /// degrees. Otherwise all four emitters stop, except that outside drifts the launch smoke timer
    /// keeps them untouched.
    /// </summary>
    private void Fx()
    {
        if (state == CarState.Drift || state == CarState.DriftOver)
        {
            float angularPercent = carAngleABS / driftCarAngleMax;

            if (angularPercent > 0.1f)
            {
                showSmokeFx();
                return;
            }
        }
        else
        {
            if (firstStartSmokeTime > 0)
            {
                return;
            }
        }

        if (fxDriftFL.isPlaying)
        {
            fxDriftFL.Stop();
        }
        if (fxDriftFR.isPlaying)
        {
            fxDriftFR.Stop();
        }
        if (fxDriftRL.isPlaying)
        {
            fxDriftRL.Stop();
        }
        if (fxDriftRR.isPlaying)
        {
            fxDriftRR.Stop();
        }
    }

    /// <summary>
    /// Points every emitter opposite the travel direction so the smoke trails behind, and starts
    /// only those not already playing.
    /// </summary>
    private void showSmokeFx()
    {
        Vector3 v = -runningForward;
        fxDriftFL.transform.forward = v;
        fxDriftFR.transform.forward = v;
        fxDriftRL.transform.forward = v;
        fxDriftRR.transform.forward = v;

        if (!fxDriftFL.isPlaying) { fxDriftFL.Play(); }
        if (!fxDriftFR.isPlaying) { fxDriftFR.Play(); }
        if (!fxDriftRL.isPlaying) { fxDriftRL.Play(); }
        if (!fxDriftRR.isPlaying) { fxDriftRR.Play(); }
    }

    /// <summary>
    /// Ignores requests for the current state. It raises OnStateChanged, stores the old state for
    /// InitialDrift, then applies entry actions: skid stops on Empty, Run and Reverse; Run flashes
    /// the rear flames; Reverse cancels nitro.
    /// </summary>
    public void SetState(CarState st)
    {
        if (state == st)
        {
            return;
        }

        if (OnStateChanged != null)
        {
            OnStateChanged(st);
        }

        CarState lastSt = state;

        state = st;

        switch (state)
        {
            case CarState.Empty:
                if (skidSound != null)
                {
                    skidSound.Stop();
                }
                break;
            case CarState.Run:
                if (skidSound != null)
                {
                    skidSound.Stop();
                }

                GameUI.instance.resetTip(GameUI.TipType.DriftDis, false);

                drawRunFire();
                break;
            case CarState.Reverse:
                if (skidSound != null)
                {
                    skidSound.Stop();
                }
                setNitroState(NosState.None);
                break;
            case CarState.Drift:
                InitialDrift(lastSt);
                break;
            case CarState.DriftOver:
                break;
            default:
                break;
        }
    }

    private void Lighting()
    {
        brakeLightL.gameObject.SetActive(isBraking);
        brakeLightR.gameObject.SetActive(isBraking);
    }

    /// <summary>
    /// Runs recovery checks after each step. A car fallen more than 1 below the lowest road bound
    /// is reset. A car with all wheels off the ground is tracked as airborne, levelled, and reset
    /// after maxFloatTime. Landing returns it to Run.
    /// </summary>
    private void CheckException()
    {
        if (trans.position.y < roadLowestPos.y - 1)
        {
            resetCar(true, 0.5f, 15, XcarAniState.Empty);
            return;
        }

        if (!suspensionFL.isTouchGround && !suspensionFR.isTouchGround &&
            !suspensionRL.isTouchGround && !suspensionRR.isTouchGround)
        {
            if (floating)
            {
                // While airborne the car earns 10 nitro per second without a bar tween, and its
                // pitch is eased toward -7 degrees with angular velocity cleared so it does not
                // tumble.
                curFlyTime = Time.time - floatStartTime;

                addNitro(Time.fixedDeltaTime * 10, XGameConfigs.Item.ItemType.None, false);

                if (curFlyTime > maxFloatTime)
                {
                    resetCar(true, 0.5f, 15, XcarAniState.Empty);
                }
                else
                {
                    if (!isAI)
                    {
                        GameUI.instance.updateFlyTime(curFlyTime);
                    }

                    float deltaX = Mathf.DeltaAngle(trans.eulerAngles.x, -7);
                    trans.Rotate(Vector3.right, deltaX * Time.fixedDeltaTime * 10, Space.Self);
                    rigid.angularVelocity = Vector3.zero;
                }
            }
            else
            {
                // The first airborne step only records the start time; time is measured from the
                // next step on.
                floating = true;
                floatStartTime = Time.time;

                if (!isAI)
                {
                    GameUI.instance.resetTip(GameUI.TipType.FlyTime);
                }
            }
        }
        else
        {
            if (floating)
            {
                if (touchGroundSound != null)
                {
                    if (!isAI)
                        touchGroundSound.Play();
                }

                floating = false;
                // Touching down always returns to Run and adds the flight time to the race total.
                SetState(CarState.Run);

                GameUI.instance.totalFlyTime += curFlyTime;
                curFlyTime = 0;

                if (!isAI)
                {
                    GameUI.instance.resetTip(GameUI.TipType.FlyTime, false);
                }
            }
        }

        // 漂移中飞起则恢复直线--恢复长时间旋转
        if (floating && state != CarState.Empty)
        {
            if (state == CarState.Drift || state == CarState.DriftOver)
            {
                trans.forward = runningForward;
            }
            SetState(CarState.Empty);
        }
    }

    /// <summary>
    /// Shows the child effect for 1.5 s through DelayInvoke.delayDo, and only if that child exists.
    /// </summary>
    public void ShoWEtc()
    {
        if (trans.Find("Self/rc/Gan_dian_vfx") != null)
        {
            trans.Find("Self/rc/Gan_dian_vfx").gameObject.SetActive(true);
            DelayInvoke.delayDo(() =>
            {
                trans.Find("Self/rc/Gan_dian_vfx").gameObject.SetActive(false);
            }, 1.5f);
        }
    }

    // 撞墙重置
    public void resetCar(bool reset = true, float speed = 0.5f, float range = 15,
        XcarAniState aniState = XcarAniState.Empty)
    {
        if (aniState != XcarAniState.Empty)
        {
            trans.Find("Self").GetComponent<XcarAniStateMan>().SetXCarState(aniState);
            reset = false;
        }
        floating = false;

        if (aniState == XcarAniState.Empty)
        {
            flashCar(true);
        }

        SetState(CarState.Run);
        setNitroState(NosState.None, true);

        // Projects the car onto the road spline at the height of its target path node, lifts it
        // 0.1 and faces it along the spline, turned 180 degrees on anti-clockwise tracks, with
        // pitch and roll zeroed.
        if (reset)
        {
            // 路面取值
            Vector3 p = trans.position;
            p.y = roadSystem.pathNodes[curTargetIdx].position.y;

            float passedTime = roadSystem.getPassedTimeOnSpline(p);
            Vector3 pos = roadSystem.getPositionOnSpline(passedTime);
            pos.y += 0.1f;
            trans.position = pos;

            Vector3 rot = roadSystem.getRotationOnSpline(passedTime).eulerAngles;
            if (roadSystem.antiClockwise)
            {
                rot.y += 180;
            }
            rot.x = 0;
            rot.z = 0;
            trans.eulerAngles = rot;

            if (reset && car.isActiveAndEnabled)
            {
                car.resetPos();
            }
        }

        // Relaunch speed is a fraction of base top speed plus a random plus or minus range in
        // km/h. E.g. 0.5 and 15 give 41.67 m/s plus or minus 4.17.
        rigid.velocity = runningForward * (originTopSpeed_ * speed + Random.Range(-range, range) * (1f / 3.6f));
        rigid.angularVelocity = Vector3.zero;

        // 刹车重置
        if (inputBrake != null)
        {
            inputBrake.inputValue = 0;
            inputBrake.pressed = false;
            isBraking = false;
        }
    }

    /// <summary>
    /// Showing the rear flames also schedules hiding them after 0.5 s. Returning early when they
    /// are already visible stops hide timers from stacking. Hiding always runs unless the array is
    /// empty.
    /// </summary>
    private void drawRunFire(bool show = true)
    {
        if (fxRunNitro.Length < 1 || (show && fxRunNitro[0].gameObject.activeSelf))
        {
            return;
        }
        for (int i = fxRunNitro.Length - 1; i >= 0; i--)
        {
            if (fxRunNitro[i] != null)
            {
                fxRunNitro[i].gameObject.SetActive(show);
            }
        }

        if (show)
        {
            StartCoroutine(DelayInvoke.start(() => drawRunFire(false), 0.5f));
        }
    }

    /// <summary>
    /// Each press moves nitro one stage: None to Step1, which also ends a drift, then Step1 to
    /// Step2. Presses in Step2 or with an empty pool do nothing.
    /// </summary>
    private void inputNitroPressed(XCarInput input)
    {
        if (totalNitro < 0.001f)
        {
            return;
        }

        if (nitroState == NosState.None)
        {
            setNitroState(NosState.Step1);

            if (state == CarState.Drift || state == CarState.DriftOver)
            {
                SetState(CarState.Run);
            }
        }
        else if (nitroState == NosState.Step1)
        {
            setNitroState(NosState.Step2);
        }
    }

    // 加速特效调整
    public void setNitroState(NosState st, bool force = false)
    {
        if (OnNosStateChanged != null && nitroState != st)
        {
            OnNosStateChanged(st);
        }

        nitroState = st;

        switch (nitroState)
        {
            case NosState.None:
                nitroAcc = 0;
                curMaxAcceleration = maxAcceleration;
                if (nitroAccelerating || force)
                {
                    drawRunFire();

                    setAccNitro1Active(false);
                    setAccNitro2Active(false);
                }
                else
                {
                    drawRunFire(false);
                }
                nitroAccelerating = false;

                if (jet1Sound != null)
                {
                    jet1Sound.Stop();
                }
                if (jet2Sound != null)
                {
                    jet2Sound.Stop();
                }
                break;
            case NosState.Step1:
                nitroAccelerating = true;
                setAccNitro2Active(false);
                setAccNitro1Active(true);

                if (jet1Sound != null)
                {
                    if (!isAI)
                        jet1Sound.Play();
                }

                break;
            case NosState.Step2:
                nitroAccelerating = true;
                setAccNitro1Active(false);
                setAccNitro2Active(true);

                if (jet1Sound != null)
                {
                    jet1Sound.Stop();
                }

                if (jet2Sound != null)
                {
                    if (!isAI)
                        jet2Sound.Play();
                }

                GameUI.instance.perfectNitroCount++;
                GameUI.instance.resetTip(GameUI.TipType.PerfectNitro);
                break;
            default:
                break;
        }
    }

    private void setAccNitro1Active(bool show)
    {
        for (int i = fxAccNitro1.Length - 1; i >= 0; i--)
        {
            fxAccNitro1[i].gameObject.SetActive(show);
        }

        if (!isAI)
        {
            GameUI.instance.showNitro1Bg(show);
        }

    }

    private void setAccNitro2Active(bool show)
    {
        for (int i = fxAccNitro2.Length - 1; i >= 0; i--)
        {
            fxAccNitro2[i].gameObject.SetActive(show);
        }

        if (!isAI)
        {
            GameUI.instance.showNitro2Bg(show);
        }
    }

    /// <summary>
    /// Called every physics step from driving(). While accelerating it drains the pool, e.g. Step1
    /// at 10/s empties 100 in 10 s and Step2 at 20/s in 5 s. It sets the extra acceleration and
    /// top-speed bonus, and ends nitro when the pool goes negative.
    /// </summary>
    public void checkNitroAcc()
    {


        if (nitroAccelerating)
        {
            if (nitroState == NosState.Step1)
            {
                totalNitro -= nitro1Consume * Time.fixedDeltaTime;
                nitroAcc = nitro1Acceleration;
                currentNitroSpeed = originNitroAddMaxSpeed;
            }
            else if (nitroState == NosState.Step2)
            {
                totalNitro -= nitro2Consume * Time.fixedDeltaTime;
                nitroAcc = nitro2Acceleration;
                currentNitroSpeed = originNitroAddMaxSpeed * 2;
            }

            if (totalNitro < 0)
            {
                totalNitro = 0;
                setNitroState(NosState.None);
                if (nitroStopSound != null && !isAI)
                {
                    nitroStopSound.Play();
                }
            }

            // E.g. the defaults give 15 + 5 = 20 in Step1 and 15 + 10 = 25 in Step2.
            curMaxAcceleration = maxAcceleration + nitroAcc;

            if (!isAI)
            {
                // The player's nitro bar refreshes every third step while nitro burns.
                updateUINitroTime += 1;

                if (updateUINitroTime > 2)
                {
                    updateUINitroTime = 0;
                    GameUI.instance.updateNitroBar(totalNitro, false);
                }
            }
        }
        else
        {
            currentNitroSpeed = 0;
            nitroAcc = 0;
            curMaxAcceleration = maxAcceleration;
        }
    }

    public float getSteerValue()
    {
        return steerValue;
    }

    public float getSteerAngle()
    {
        return steerAngle;
    }

    public float getSteerAngleSpeed()
    {
        return steerAngleSpeed;
    }

    public SteerDirection getsSteerDirection()
    {
        return steerDirection;
    }

    public float getSteerAngleMaxLimit()
    {
        return steerAngleMaxLimit;
    }

    /// <summary>
    /// Walks the whole hierarchy depth-first, so flashing also hides renderers on nested children.
    /// </summary>
    private void checkRenders(Transform obj)
    {
        if (obj.GetComponent<Renderer>() != null)
        {
            carAllRenders.Add(obj.GetComponent<Renderer>());
        }

        for (int i = obj.childCount - 1; i >= 0; i--)
        {
            checkRenders(obj.GetChild(i));
        }
    }

    /// <summary>
    /// Does nothing during a forced guide. Starting a flash hides the renderers, runs for 2 s with
    /// driving() toggling them, and moves the Meshes child to the Flash layer. Stopping restores
    /// visibility and the Vehicle layer.
    /// </summary>
    public void flashCar(bool flashState)
    {
        if (GuideItem.forceGuiding)
        {
            return;
        }
        flashing = flashState;
        flashTime = 2;
        flashInterval = 0.15f;
        updateRenderState(!flashState);
        if (flashState)
        {
            trans.Find("Self/Meshes").gameObject.layer = LayerMask.NameToLayer("Flash");
        }
        else
        {
            trans.Find("Self/Meshes").gameObject.layer = carNormalLayer;
        }
    }

    private void updateRenderState(bool st)
    {
        for (int i = carAllRenders.Count - 1; i >= 0; i--)
        {
            carAllRenders[i].enabled = st;
        }
    }

    /// <summary>
    /// Adds to the pool, capped at 100. An AI car that is neither boosting nor airborne restarts a
    /// random timer of 0.5 to 2.9 s, run as a tween on the blue effect, that fires Step1. The
    /// player's bar is updated instead.
    /// </summary>
    public void addNitro(float num, Item.ItemType nitroType, bool tweenUpdate = true)
    {
        totalNitro += num;
        if (totalNitro > 100)
        {
            totalNitro = 100;
        }

        if (isAI)
        {
            if (!nitroAccelerating && !floating)
            {
                // Killing the earlier tweens keeps only the newest timer alive, so rapid pickups
                // fire Step1 at most once.
                Go.killAllTweensWithTarget(blueNitroEf);
                Go.to(blueNitroEf, Random.Range(5, 30) * 0.1f, new GoTweenConfig()).setOnCompleteHandler(c =>
                {
                    if (!nitroAccelerating)
                    {
                        setNitroState(XCarController.NosState.Step1);
                    }
                });
            }
        }
        else
        {
            GameUI.instance.updateNitroBar(totalNitro, tweenUpdate);
        }

        if (nitroType == XGameConfigs.Item.ItemType.None)
        {
            blueNitroEf.SetActive(true);
            StartCoroutine(DelayInvoke.start(() => blueNitroEf.SetActive(false), 0.3f));
        }
        else if (nitroType == XGameConfigs.Item.ItemType.NitroYellow)
        {
            yellowNitroEf.SetActive(true);
            StartCoroutine(DelayInvoke.start(() => yellowNitroEf.SetActive(false), 0.3f));
        }
    }

    /// <summary>
    /// Current speed limit in m/s: base top speed plus the nitro bonus, e.g. 83.33 + 11.11 in
    /// Step2.
    /// </summary>
    public float topSpeed
    {
        get { return originTopSpeed_ + currentNitroSpeed; }
    }

    /// <summary>
    /// A short 0.1 s tween on the detect list is used as a lock against counting twice. A lap is
    /// counted only when all but one node was passed; negative addLap values are clamped so the
    /// count never drops below zero.
    /// </summary>
    public void updateLap(int addLap)
    {
        if (lapUpdating)
        {
            return;
        }

        lapUpdating = true;
        Go.to(curLapDetectList, 0.1f, new GoTweenConfig()).setOnCompleteHandler(c =>
        {
            lapUpdating = false;
        });

        if (curLapDetectList.Count >= roadSystem.pathNodes.Length - 1)
        {
            curLap += addLap;

            if (curLap < 0)
            {
                curLap = 0;
            }

            curLapDetectList.Clear();

            // For the player, crossing the line resets obstacle cars. Outside elimination it also
            // updates the lap display and ends the game once the match's lap count is reached.
            if (!isAI)
            {
                RaceScene.instance.resetAllObstacleCar();
                if (XGlobal.instance.curCfgMatch.type != MatchType.Elimination)
                {
                    GameUI.instance.updateLap(curLap);
                    if (curLap >= XGlobal.instance.curCfgMatch.lap)
                    {
                        GameUI.instance.gameOver();
                    }
                }
            }
        }
    }

    // 倒计时结束或机器人等待结束
    public void readyGo()
    {
        rigid.isKinematic = false;
        autoGas = true;
        car.enabled = true;

        initState();

        SetState(CarState.Run);

        if (isAI)
        {
            if (!car.obstacleAI)
            {
                StartCoroutine(DelayInvoke.start(() =>
                {
                    setNitroState(NosState.Step1);
                }, Random.Range(0.5f, 3f)));
            }
        }
        else
        {
            StartCoroutine(DelayInvoke.start(() =>
             {
                 showRankDelay = 0;
             }, showRankDelay));
        }

        // Non-obstacle cars play launch smoke for 2 s of fixed time.
        if (!car.obstacleAI)
        {
            firstStartSmokeTime = 2;
            StartCoroutine(showStartSmoke());
        }
    }

    /// <summary>
    /// Counts the timer down by one fixed step per physics step, 100 steps at 0.02 s, and keeps the
    /// smoke playing meanwhile.
    /// </summary>
    private IEnumerator showStartSmoke()
    {
        while (firstStartSmokeTime > 0)
        {
            firstStartSmokeTime -= Time.fixedDeltaTime;
            showSmokeFx();
            yield return new WaitForFixedUpdate();
        }
        yield break;
    }

    /// <summary>
    /// Only the non-eliminated player, after the start delay, reacts to a new rank. Moving up plays
    /// one of four voice lines, each with a 25 percent chance.
    /// </summary>
    public void updateRankIdx(int idx)
    {
        if (!eliminated && !isAI)
        {
            if (showRankDelay < 0.05f && rankIdx != idx)
            {
                GameUI.instance.updateRankIdx(idx);
                if (idx < rankIdx)
                {
                    string soundName = string.Empty;
                    int playId = Random.Range(0, 100);
                    if (playId < 25)
                    {
                        soundName = XGlobal.GameSound.voice_bite_me.ToString();
                    }
                    else if (playId < 50)
                    {
                        soundName = XGlobal.GameSound.voice_get_away_from_me.ToString();
                    }
                    else if (playId < 75)
                    {
                        soundName = XGlobal.GameSound.voice_no_way.ToString();
                    }
                    else
                    {
                        soundName = XGlobal.GameSound.voice_wipe_out.ToString();
                    }
                    AudioPlayer.instance.playSound(soundName);
                }
                rankIdx = idx;
            }
        }
    }

    /// <summary>
    /// Duplicate indices are ignored, so both lists gain an index only once per lap.
    /// </summary>
    public void addDetectedPoint(int idx)
    {
        if (!curLapDetectList.Contains(idx))
        {
            curLapDetectList.Add(idx);
            totalLapDetectList.Add(idx);
        }
    }

    public void removeDetectedPoint(int idx)
    {
        // An index leaves the total list only if it was also in the current lap's list.
        if (curLapDetectList.Remove(idx))
        {
            totalLapDetectList.Remove(idx);
        }
    }

    // 暂时用做降落时下滑减速
    public void fixRigidVelocityY()
    {
        Vector3 v = rigid.velocity;
        v.y = -0.1f;
        rigid.velocity = v;
    }

    public int getCurLap()
    {
        return curLap;
    }

    /// <summary>
    /// Clears drift distance, flashing and the safe-drive timer and un-eliminates the car. It then
    /// stops smoke, syncs the brake lights and ends any flash.
    /// </summary>
    private void initState()
    {
        curDriftDis = 0;
        flashing = false;
        flashTime = 0;
        safeDriveTime = 0;
        eliminated = false;

        Fx();
        Lighting();

        flashCar(false);
    }

    public void resetProperty(float maxSpeedKPH, float maxAcc, float maxSteerAngle)
    {
        // Converts km/h to m/s. steering() takes its limit from maxSteerAngle, so it is set too.
        originTopSpeed_ = maxSpeedKPH * (1f / 3.6f);
        maxAcceleration = maxAcc;
        steerAngleMaxLimit = this.maxSteerAngle = maxSteerAngle;
    }

    /// <summary>
    /// Starts or stops headlight blinking; flashFrontLight then toggles both lights every 0.2 s
    /// from Update.
    /// </summary>
    public void resetFLFlashState(bool flash)
    {
        flFlashing = flash;
        frontLightL.gameObject.SetActive(flash);
        frontLightR.gameObject.SetActive(flash);
        flashFLInterval = 0;
    }

    private void flashFrontLight()
    {
        flashFLInterval += Time.deltaTime;
        if (flashFLInterval > 0.2f)
        {
            flashFLInterval = 0;
            bool active = !frontLightL.gameObject.activeSelf;
            frontLightL.gameObject.SetActive(active);
            frontLightR.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// An eliminated AI car is deactivated, while an eliminated player ends the game.
    /// </summary>
    public void elimination()
    {
        eliminated = true;
        if (isAI)
        {
            gameObject.SetActive(false);
        }
        else
        {
            GameUI.instance.gameOver();
        }
    }

    /// <summary>
    /// Fills nitro to 100 and, unless the body is kinematic, sets horizontal speed to topSpeed
    /// along the travel direction while keeping vertical speed.
    /// </summary>
    public void goDie()
    {
        totalNitro = 100;
        if (!rigid.isKinematic)
        {
            Vector3 v = new Vector3(runningForward.x, 0, runningForward.z) * topSpeed;
            v.y = rigid.velocity.y;
            rigid.velocity = v;
        }
    }

    public void SpeedUp()
    {
    }

    public void BeRocketHited()
    {
        goDie();
    }

    /// <summary>
    /// Caches the antenna Animator, which starts in its static pose.
    /// </summary>
    public void AirWire()
    {
        airAni = trans.Find("Self/airwire/tianxian_skin").GetComponent<Animator>();
        airAni.SetBool("Static", true);
    }
    /// <summary>
    /// The antenna animates only outside plus or minus 30 km/h. Its root is set each step to the
    /// car's rotation turned 180 degrees in yaw.
    /// </summary>
    void updateAirWire()
    {
        if (currentSpeedKPH < 30 && currentSpeedKPH > -30)
        {
            airAni.SetBool("Static", true);
        }
        else
        {
            airAni.SetBool("Static", false);
        }
        trans.Find("Self/airwire").rotation = trans.rotation * Quaternion.Euler(0, 180, 0);
    }
}
