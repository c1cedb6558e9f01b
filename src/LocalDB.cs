/*
 * Reads and writes the player's settings, progress and currency as PlayerPrefs keys, with a
 * default for any key never set. Best times and stars for each race sit under keys built from the
 * championship and race index, and they can only improve. Unlocking a championship sums the stars
 * over every race listed in XGameConfigs.
 */
using UnityEngine;

// The player's saved data, in PlayerPrefs.
public static class LocalDB
{
	public enum ControlMode {Tilt, Touch}

	// gold and diamond are stored less this amount; readers add it back.
	const int MONEY_OFFSET = 928746;

	public static float soundVolume {
		get { return PlayerPrefs.GetFloat ("soundVolume", 1f); }
	}

	public static ControlMode controlMode {
		get { return (ControlMode)PlayerPrefs.GetInt ("controlMode", (int)ControlMode.Touch); }
	}

	public static void updateControlMode (ControlMode mode)
	{
		PlayerPrefs.SetInt ("controlMode", (int)mode);
	}

	// Seconds; 0 when the race has not been finished yet.
	public static float getLevelBestTime (int big, int sub)
	{
		return PlayerPrefs.GetFloat ("bestTime_" + big + "_" + sub, 0f);
	}

	public static void updateLevelBestTime (int big, int sub, float time)
	{
		float best = getLevelBestTime (big, sub);
		// A time of 0 or below is never saved. Otherwise it replaces a missing best (0) or a
		// slower one, so 60.1 replaces 62.5.
		if (time > 0f && (best <= 0f || time < best)) {
			PlayerPrefs.SetFloat ("bestTime_" + big + "_" + sub, time);
		}
	}

	static int getLevelStar (int big, int sub)
	{
		return PlayerPrefs.GetInt ("star_" + big + "_" + sub, 0);
	}

	public static void updateLevelStar (int big, int sub, int star)
	{
		// Stars only go up; a worse replay keeps the saved count.
		if (star > getLevelStar (big, sub)) {
			PlayerPrefs.SetInt ("star_" + big + "_" + sub, star);
		}
	}

	public static int getBigLevelStar (int big)
	{
		int sum = 0;
		for (int i = XGameConfigs.instance.matchLevels [big].matches.Length - 1; i >= 0; --i) {
			sum += getLevelStar (big, i);
		}
		return sum;
	}

	public static int totalStar {
		get {
			int sum = 0;
			// Each call reads one key for every race of every championship.
			for (int i = XGameConfigs.instance.matchLevels.Length - 1; i >= 0; --i) {
				sum += getBigLevelStar (i);
			}
			return sum;
		}
	}

	public static bool isBigLevelUnlocked (int big)
	{
		// Championship 0 is always open. Any other opens once it is bought or once the total stars
		// reach its config unlockStarNum.
		return big == 0 || isBigLevelForceUnlocked (big) || totalStar >= XGameConfigs.instance.matchLevels [big].unlockStarNum;
	}

	// Bought open (key "bigLvUnlocked_" + big = 1).
	public static bool isBigLevelForceUnlocked (int big)
	{
		return PlayerPrefs.GetInt ("bigLvUnlocked_" + big, 0) == 1;
	}

	public static int lastPlayBigLv {
		get { return PlayerPrefs.GetInt ("lastPlayBigLv", 0); }
	}

	// Championship and race index joined as text ("" before any race).
	public static string lastPlaySubLv {
		get { return PlayerPrefs.GetString ("lastPlaySubLv", ""); }
	}

	public static void updateLastPlay (int big, int sub)
	{
		PlayerPrefs.SetInt ("lastPlayBigLv", big);
		// Championship 2, race 3 is saved as "23".
		PlayerPrefs.SetString ("lastPlaySubLv", big + "" + sub);
	}

	// True until the tutorial has been finished once.
	public static bool hasForceGuide {
		get { return PlayerPrefs.GetInt ("forceGuide", 1) == 1; }
		set { PlayerPrefs.SetInt ("forceGuide", value ? 1 : 0); }
	}

	public static bool hasFreeAd {
		get { return PlayerPrefs.GetInt ("freeAd", 0) == 1; }
	}

	public static void updateFreeAd (bool free)
	{
		PlayerPrefs.SetInt ("freeAd", free ? 1 : 0);
	}

	public static int gold {
		// With no saved value, the default plus MONEY_OFFSET comes to 0.
		get { return PlayerPrefs.GetInt ("gold", -MONEY_OFFSET); }
	}

	public static int diamond {
		get { return PlayerPrefs.GetInt ("diamond", -MONEY_OFFSET); }
	}

	public static void updateDiamond (int add)
	{
		// The offset cancels, so adding to the stored value changes the real amount by exactly
		// add.
		PlayerPrefs.SetInt ("diamond", diamond + add);
	}

	public static int vipLv {
		get { return PlayerPrefs.GetInt ("vipLv", 0); }
	}

	public static void updateVipLevel (int lv)
	{
		PlayerPrefs.SetInt ("vipLv", lv);
	}

	// idx < 0: the car given by name.
	public static void updateCarUnlocked (int idx, string name, bool unlocked)
	{
		if (idx >= 0) {
			// A non-negative idx takes the name from the config and ignores the name argument.
			name = XGameConfigs.instance.cars [idx].name;
		}
		PlayerPrefs.SetInt ("carUnlocked_" + name, unlocked ? 1 : 0);
	}

	public static string localRankData {
		get { return PlayerPrefs.GetString ("localRankData", ""); }
	}
}
