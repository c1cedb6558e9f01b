/*
 * Config tree of championships, their races and the cars. JsonUtility parses it from the
 * XGameConfigs text asset under Resources on the first use of instance, and it is kept for the
 * rest of the run.
 */
using System;
using UnityEngine;

// Game config data, loaded once from Resources/XGameConfigs.json.
[Serializable]
public class XGameConfigs
{
	public enum CarRange {None, S, A, B, C, D}
	public enum MatchType {Race, Elimination, TimeTrail}
	public enum PropTypeSet {None, Rocket_set, Magnet_set, SpeedUp_set, Bomb_set}

	[Serializable]
	public class Item
	{
		public enum ItemType {None, NitroYellow}
	}

	[Serializable]
	public class Match
	{
		public string showSceneName;
		public MatchType type;
		public int lap;
		public string[] racers;
		// Descending: [0] the 3rd-place (1-star) bound, [2] the 1st-place (3-star) bound, in seconds.
		public float[] timeStar;
		public int needCarIdx = -1;
		public CarRange needCarRange;
		public int unlockStarNum;
		public PropTypeSet proptype;
	}

	[Serializable]
	public class Price
	{
		public float price;
	}

	[Serializable]
	public class MatchLevel
	{
		public string name;
		public Match[] matches;
		/// <summary>
		/// Compared with LocalDB.totalStar to open this championship.
		/// </summary>
		public int unlockStarNum;
		public Price unlockPrice;
	}

	[Serializable]
	public class Car
	{
		public string name;
	}

	/// <summary>
	/// Indexed by the championship number used as curBigLv and in LocalDB keys.
	/// </summary>
	public MatchLevel[] matchLevels;
	/// <summary>
	/// Indexed by the car idx passed to LocalDB.updateCarUnlocked.
	/// </summary>
	public Car[] cars;

	static XGameConfigs _instance;

	public static XGameConfigs instance {
		get {
			if (_instance == null) {
				_instance = JsonUtility.FromJson<XGameConfigs> (Resources.Load<TextAsset> ("XGameConfigs").text);
			}
			return _instance;
		}
	}

	public static string GetMatchTypeName (MatchType type)
	{
		switch (type) {
		case MatchType.Elimination:
			return "Elimination";
		case MatchType.TimeTrail:
			return "Time Trial";
		// Race and any other value fall through to "Race".
		default:
			return "Race";
		}
	}
}
