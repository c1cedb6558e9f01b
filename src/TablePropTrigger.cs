/*
 * Turns a track pickup into an item when a car drives through it. A BombBobo pickup spins the
 * touching vehicle and destroys itself. Any other type hides itself for five seconds through
 * FlashProp, then branches on whether the car's XAICar is enabled. For the player, GetItemId draws
 * an item, the reveal panel shows it for a second, and then its prop button is enabled. For AI
 * cars, the drawn item is used at once through the AI helper methods, and GetItProp blocks another
 * pickup for two seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class TablePropTrigger : MonoBehaviour {
    public TablePropType proptype;
    public GameObject Effect;
    public GameObject SELFITEM;
    public GameObject PropBoxEf;

    private int curItem = -1;//SpeedUp = 0, Magnet = 1, Dynamite=2 ,Rocket=3,Bomb = 4 

    /// <summary>
    /// False while the box is hidden; the delayed restore in FlashProp checks it, so only one
    /// restore takes effect when several are queued.
    /// </summary>
    private bool Visiable = true;

    private void Awake()
    {
        if (proptype == TablePropType.BombBobo)
        {
            // ShowBomb only waits one second and changes no state.
            StartCoroutine(ShowBomb());
        }
    }

    public void OnTriggerEnter(Collider other)
    {

        if (proptype == TablePropType.BombBobo)
        {

            // The car is always reached as the grandparent of the collider that entered, which is
            // where XCarController and XAICar are looked up.
            if (!other.CompareTag("Vehicle"))
            {
                return;
            }
            // The collider is disabled first, so this bomb cannot fire again before Destroy
            // removes its parent at the end of the frame.
            transform.GetComponent<BoxCollider>().enabled = false;
            if (Effect != null)
            {
                Effect.SetActive(true);
            }
            if (SELFITEM != null)
            {
                SELFITEM.SetActive(false);
            }
            other.transform.parent.parent.GetComponent<XCarController>().resetCar(false, 0f, 1f, XcarAniState.XcarRotate);
            // Right after resetCar, the velocity is set to runningForward scaled by currentSpeed.
            other.transform.parent.parent.GetComponent<XCarController>().rigid.velocity = other.transform.parent.parent.GetComponent<XCarController>().runningForward * other.transform.parent.parent.GetComponent<XCarController>().currentSpeed;
            PropManager.Instance.BomoBoSoundEf.Play();
            Destroy(transform.parent.gameObject);
            return;
        }
        FlashProp();
        // A disabled XAICar marks the player's car; an enabled one takes the AI branch.
        if (!other.transform.parent.parent.GetComponent<XAICar>().enabled)
        {
            PropManager.Instance.GetPropSoundEf.Play();
            // The sound has already played and the box is already hidden, but no item is given
            // while the reveal panel or any of the five prop buttons is showing, so the player
            // holds at most one item.
            if (GameUI.instance.UI_PropGet.activeSelf)
            {
                return;
            }
            if (GameUI.instance.transform.Find("BaseUI/PropBtn/Rocket").gameObject.activeSelf)
            {
                return;
            }
            if (GameUI.instance.transform.Find("BaseUI/PropBtn/Magnet").gameObject.activeSelf)
            {
                return;
            }
            if (GameUI.instance.transform.Find("BaseUI/PropBtn/SpeedUp").gameObject.activeSelf)
            {
                return;
            }
            if (GameUI.instance.transform.Find("BaseUI/PropBtn/Dynamite").gameObject.activeSelf)
            {
                return;
            }
            if (GameUI.instance.transform.Find("BaseUI/PropBtn/Bomb").gameObject.activeSelf)
            {
                return;
            }

            if (proptype == TablePropType.SpeedUp)
            {
                curItem = (int)PropType.SpeedUp;
            }
            if (proptype == TablePropType.Magnet)
            {
                curItem = (int)PropType.Magnet;
            }
            if (proptype == TablePropType.Dynamite)
            {
                curItem = (int)PropType.Dynamite;
            }
            if (proptype == TablePropType.Rocket)
            {
                curItem = (int)PropType.Rocket;
            }
            if (proptype == TablePropType.Bomb)
            {
                curItem = (int)PropType.Bomb;
            }
            // GetItemId replaces the value set from proptype just above.
            curItem = GetItemId(other.transform.parent.parent.GetComponent<XCarController>());
            GettingProp();
        }
        else
        {
            // This is a second FlashProp call for AI cars and queues another restore; the Visiable
            // check makes whichever restore runs later do nothing.
            FlashProp();
            // GetItProp is true for two seconds after an AI pickup, and further boxes give that
            // car nothing during that time.
            if (!other.transform.parent.parent.GetComponent<XAICar>().GetItProp)
            {
                // One draw decides the item.
                int aiItem = GetItemId(other.transform.parent.parent.GetComponent<XCarController>());
                if (aiItem == (int)PropType.Dynamite)
                {
                    AIDynamite(other);
                }
                else if (aiItem == (int)PropType.Bomb)
                {
                    AIboom(other);
                }
                else if (aiItem == (int)PropType.SpeedUp)
                {
                    SpeeUpbyItemEnter(other.transform.parent.parent.GetComponent<XCarController>());
                }
                else if (aiItem == (int)PropType.Rocket)
                {
                    AIautoRocket(other);
                }
                else if (aiItem == (int)PropType.Magnet)
                {
                    AIautoMagnet(other);
                }
                other.transform.parent.parent.GetComponent<XAICar>().GetItProp = true;
                // The reset is scheduled on this pickup's gameObject, not on the car.
                DelayInvoke.delayDo(() =>
                {
                    other.transform.parent.parent.GetComponent<XAICar>().GetItProp = false;
                },
                    2f, gameObject);
            }
        }
    }


    private void GettingProp()
    {
        GameUI.instance.UI_PropGet.SetActive(true);
        GameUI.instance.UI_PropGet.GetComponent<Animator>().speed = 2f;
        // curItem is used as an index into propImgs, so the sprite order must match the PropType
        // values.
        GameUI.instance.UI_PropGet.transform.Find("Plane/Getitem").GetComponent<Image>().sprite = XGlobal.instance.propImgs[curItem];
        // The panel stays up for one second; while it is active, the UI_PropGet check above
        // rejects new pickups.
        DelayInvoke.delayDo(() =>
        {
            GameUI.instance.UI_PropGet.SetActive(false);
            GetProp();
        }, 1f, gameObject);
    }

    /// <summary>
    /// Enables the button of curItem, the item the reveal panel showed.
    /// </summary>
    private void GetProp()
    {
        if (curItem == (int)PropType.Magnet)
        {

            GameUI.instance.transform.Find("BaseUI/PropBtn/Magnet").gameObject.SetActive(true);
            // Magnet and Rocket also call SetAimState(false) on the player's PropOfCar; the other
            // items do not.
            RaceScene.instance.playerCarEngine.GetComponent<PropOfCar>().SetAimState(false);
        }
        else if (curItem == (int)PropType.Rocket)
        {
            GameUI.instance.transform.Find("BaseUI/PropBtn/Rocket").gameObject.SetActive(true);
            RaceScene.instance.playerCarEngine.GetComponent<PropOfCar>().SetAimState(false);
        }
        else if (curItem == (int)PropType.SpeedUp)
        {
            GameUI.instance.transform.Find("BaseUI/PropBtn/SpeedUp").gameObject.SetActive(true);
        }
        else if (curItem == (int)PropType.Dynamite)
        {
            GameUI.instance.transform.Find("BaseUI/PropBtn/Dynamite").gameObject.SetActive(true);
        }
        else if (curItem == (int)PropType.Bomb)
        {
            GameUI.instance.transform.Find("BaseUI/PropBtn/Bomb").gameObject.SetActive(true);
        }
    }
    IEnumerator ShowProp(GameObject item)
    {
        GameObject go = Instantiate(item, RaceScene.instance.playerCarEngine.trans.position + new Vector3(0, 3, 0), Quaternion.identity);
        go.transform.parent = RaceScene.instance.playerCarEngine.trans;
        int times = 2;
        for (int i = 0; i < times; i++)
        {
            go.SetActive(false);
            yield return new WaitForSeconds(0.3f);
            go.SetActive(true);
            yield return new WaitForSeconds(0.3f);
        }
        Destroy(go);
    }
    IEnumerator ShowBomb()
    {
        yield return new WaitForSeconds(1);
    }
    /// <summary>
    /// The Bomb prefab appears 5 units above the collider's position at that moment, after a delay
    /// of 3 to 9 whole seconds, since the int Random.Range excludes its maximum.
    /// </summary>
    void AIboom(Collider other)
    {
        DelayInvoke.delayDo(() =>
        {
            Instantiate(PropManager.Instance.Bomb, other.transform.position + new Vector3(0, 5, 0), Quaternion.identity);
        }, Random.Range(3, 10), gameObject);
    }
    /// <summary>
    /// Nitro consumption is set to zero and goes back to 10 and 20 once SpeedupTime has passed.
    /// Nitro goes from None to Step1, which also switches a drifting car to Run, and from Step1 to
    /// Step2. Any other state is left as it is before checkNitroAcc.
    /// </summary>
    void SpeeUpbyItemEnter(XCarController car)
    {
        StopCoroutine("SpeedUpItemDelayTimeWait");
        StartCoroutine(SpeedUpItemDelayTimeWait(car));
        car.nitro1Consume = 0;
        car.nitro2Consume = 0;
        if (car.nitroState == XCarController.NosState.None)
        {
            car.setNitroState(XCarController.NosState.Step1, false);
            if (car.state == XCarController.CarState.Drift || car.state == XCarController.CarState.DriftOver)
                car.SetState(XCarController.CarState.Run);
        }
        else
            if (car.nitroState == XCarController.NosState.Step1)
        {
            car.setNitroState(XCarController.NosState.Step2, false);
        }
        car.checkNitroAcc();
    }
    IEnumerator SpeedUpItemDelayTimeWait(XCarController car)
    {
        yield return new WaitForSeconds(PropManager.Instance.SpeedupTime);
        car.nitro1Consume = 10;
        car.nitro2Consume = 20;
    }
    void AIDynamite(Collider other)
    {
        // Fires after 5 to 9 seconds and shows the effect for 2 seconds. DynamiteRedRange is
        // compared with sqrMagnitude, so it is a squared distance: 100 reaches 10 units. The loop
        // runs rankedCarsTargetDis.Length - 1 times over aiCarList and skips the car that used the
        // dynamite.
        DelayInvoke.delayDo(() =>
             {
                 other.transform.parent.parent.Find("Self/rc/Dynamite Red_vfx").gameObject.SetActive(true);
                 DelayInvoke.delayDo(() =>
                 {
                     other.transform.parent.parent.Find("Self/rc/Dynamite Red_vfx").gameObject.SetActive(false);
                 }, 2f, other.transform.gameObject);
                 if ((other.transform.parent.parent.position - RaceScene.instance.playerCarEngine.transform.position).sqrMagnitude < PropManager.Instance.DynamiteRedRange)
                 {
                     RaceScene.instance.playerCarEngine.resetCar(true, 0.5f, 15, XcarAniState.XcarRotate);
                     RaceScene.instance.playerCarEngine.ShoWEtc();
                 }
                 int length = RaceScene.instance.rankedCarsTargetDis.Length - 1;
                 for (int i = 0; i < length; i++)
                 {
                     if (RaceScene.instance.aiCarList[i].transform != other.transform.parent.parent)
                     {
                         if ((RaceScene.instance.aiCarList[i].transform.position - other.transform.parent.parent.position).sqrMagnitude < PropManager.Instance.DynamiteRedRange)
                         {
                             RaceScene.instance.aiCarList[i].resetCar(true, 0.5f, 15, XcarAniState.XcarRotate);
                             RaceScene.instance.aiCarList[i].ShoWEtc();
                         }
                     }
                 }
             }, Random.Range(5, 10), other.transform.gameObject);
    }
    void AIautoRocket(Collider other)
    {
        // InProp is set here and never cleared in this class; while it is true, this car skips any
        // further rocket or magnet.
        if (!other.transform.parent.parent.GetComponent<XAICar>().InProp)
        {
            other.transform.parent.parent.GetComponent<XAICar>().InProp = true;
            GameObject go = Instantiate(PropManager.Instance.AutoAimRocket, other.transform.parent.parent.Find("Self/rc/PropRsy/PropRsy").position, Quaternion.identity);
            go.GetComponent<AIAutoAiming>().MainSelfCar = other.transform.parent.parent;
        }
    }

    void AIautoMagnet(Collider other)
    {
        if (!other.transform.parent.parent.GetComponent<XAICar>().InProp)
        {
            other.transform.parent.parent.GetComponent<XAICar>().InProp = true;
            GameObject go = Instantiate(PropManager.Instance.AutoAimMagnet);
            go.GetComponent<AIautoAimingMagnet>().MainSelfCar = other.transform.parent.parent;
        }
    }
    void FlashProp()
    {
        Visiable = false;
        transform.GetComponent<BoxCollider>().enabled = false;
        transform.Find("Meshes").gameObject.SetActive(false);
        if (PropBoxEf != null)
        {
            PropBoxEf.SetActive(true);
        }
        DelayInvoke.delayDo(() =>
        {
            if (!Visiable)
            {
                Visiable = true;
                transform.GetComponent<BoxCollider>().enabled = true;
                transform.Find("Meshes").gameObject.SetActive(true);
                if (PropBoxEf != null)
                {
                    PropBoxEf.SetActive(false);
                }
            }
        }, 5f, this.gameObject);
    }
    /// <summary>
    /// A match config set to one item always yields that item. Otherwise the result depends on
    /// rank. Rank 1 gets Bomb. Rank 2 gets Rocket 36%, Dynamite 24% and Magnet 40%, since the inner
    /// pick keeps Rocket 60% of the time and the outer pick keeps that result 60% of the time. Rank
    /// 3 gets Dynamite 36%, SpeedUp 24% and Rocket 40%. Rank 4 gets Magnet 76% and SpeedUp 24%.
    /// </summary>
    int GetItemId(XCarController curCar)
    {
        if (XGlobal.instance.curCfgMatch.proptype == XGameConfigs.PropTypeSet.Rocket_set)
        {
            return (int)PropType.Rocket;
        }
        else if (XGlobal.instance.curCfgMatch.proptype == XGameConfigs.PropTypeSet.Magnet_set)
        {
            return (int)PropType.Magnet;
        }
        else if (XGlobal.instance.curCfgMatch.proptype == XGameConfigs.PropTypeSet.SpeedUp_set)
        {
            return (int)PropType.SpeedUp;
        }
        else if (XGlobal.instance.curCfgMatch.proptype == XGameConfigs.PropTypeSet.Bomb_set)
        {
            return (int)PropType.Bomb;
        }
        if (curCar.rankIdx == 1)
        {
            return (int)PropType.Bomb;
        }
        if (curCar.rankIdx == 2)
        {
            return RandomIdx(RandomIdx((int)PropType.Rocket, (int)PropType.Dynamite), (int)PropType.Magnet);
        }
        if (curCar.rankIdx == 3)
        {
            return RandomIdx(RandomIdx((int)PropType.Dynamite, (int)PropType.SpeedUp), (int)PropType.Rocket);
        }
        if (curCar.rankIdx == 4)
        {
            return RandomIdx(RandomIdx((int)PropType.Magnet, (int)PropType.SpeedUp), (int)PropType.Magnet);
        }
        if (curCar.rankIdx >= 5)
        {
            return (int)PropType.SpeedUp;
        }
        // Ranks below 1 reach this line and get SpeedUp.
        return (int)PropType.SpeedUp;
    }

    int RandomIdx(int idx, int otheridx)
    {
        // Random.Range(0, 10) yields 0 to 9, and the six values 4 to 9 return idx, so idx wins 60%
        // of the time.
        if (Random.Range(0, 10) > 3)
        {
            return idx;
        }
        else
        {
            return otheridx;
        }
    }
}
