// Stand-in for the RiseSdk ad/analytics SDK (not its code): prints what it is asked through Engine.Log; no purchases, nothing paid.
using UnityEngine;

public class RiseSdk
{
    static RiseSdk instance;
    public static RiseSdk Instance => instance ??= new RiseSdk();
    public void CloseBanner() => Engine.Log("[RiseSdk] CloseBanner");
    public void TrackEvent(string category, string action, string label, int value) => Engine.Log("[RiseSdk] TrackEvent " + category + " " + action + " " + label + " " + value);
}
