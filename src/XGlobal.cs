using System;
using UnityEngine;

// Game-wide state; survives scene loads, a copy arriving with a reloaded scene removes itself.
public class XGlobal : MonoBehaviour
{
	public static XGlobal instance;

	public enum GameSound {sfx_finish_win, sfx_finish_lose, voice_bite_me, voice_get_away_from_me, voice_no_way, voice_wipe_out}

	public static class XReadOnly
	{
		public static readonly Color RACER_MAP_COLOR = Color.red;
		public static readonly Color PLAYER_MAP_COLOR = Color.green;
		public const string CarGift1Name = "Thunder";
		public static readonly string[] CarGift2Name = {"Falcon", "Cobra", "Panther"};
	}

	[Serializable]
	public class VipSet
	{
		public int extraGetDiamond;
	}

	public static int curBigLv;
	public static int curSubLv;
	public static bool fullNitroStart;
	public static bool rankUploaded;
	public static bool rankGetting;
	public static int beforeBillingDiamond;

	// The five items (PropType order), then the empty slot.
	public Sprite[] propImgs;
	// One per XGameConfigs.MatchType.
	public string[] matchModeInfo;
	// Indexed by VIP level.
	public VipSet[] vipSet;

	public XGameConfigs.Match curCfgMatch {
		get { return XGameConfigs.instance.matchLevels [curBigLv].matches [curSubLv]; }
	}

	void Awake ()
	{
		if (instance != null && instance != this) {
			Destroy (gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad (gameObject);
	}
}
