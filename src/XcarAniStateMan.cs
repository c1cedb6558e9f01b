/*
 * Plays a timed car animation by setting an Animator bool, then setting it to the opposite value
 * after a delay.
 */
using UnityEngine;

public class XcarAniStateMan : MonoBehaviour {

    /// <summary>
    /// XcarTurnOVer holds "turnover" for 1 second at speed 1. XcarRotate holds "Rotate" for 0.7
    /// seconds and then resets speed to 1. Any other state does nothing.
    /// </summary>
    public void SetXCarState(XcarAniState state, bool nowstate = true)
    {
        if (state == XcarAniState.XcarTurnOVer)
        {
            GetComponent<Animator>().SetBool("turnover", nowstate);

            GetComponent<Animator>().speed = 1;
            DelayInvoke.delayDo(() =>
            {
                GetComponent<Animator>().SetBool("turnover", !nowstate);
                GetComponent<Animator>().speed = 1;
            }, 1, gameObject);
        }
        else if (state == XcarAniState.XcarRotate)
        {
            GetComponent<Animator>().SetBool("Rotate", nowstate);
            // Playback speed follows the parent car's currentSpeed: at 50 it is 1.0, at 150 it is
            // 3.0.
            GetComponent<Animator>().speed = 2 * transform.parent.GetComponent<XCarController>().currentSpeed / 100;
            DelayInvoke.delayDo(() =>
            {
                GetComponent<Animator>().SetBool("Rotate", !nowstate);
                GetComponent<Animator>().speed = 1;
            }, 0.7f, gameObject);
        }
    }
	
}
