using UnityEngine;
using UnityEngine.UI;

// One race in the race-selection list.
public class UIMatchListItem : MonoBehaviour
{
	public Text matchType;
	public Text fieldName;
	public Toggle toggle;
	// Shown while locked, with the stars the race needs.
	public GameObject lockObj;
	public Text lockStarNum;
	// Shown while selected.
	public GameObject selectedObj;

	public int index;
	public bool unlockedState;

	bool selected;

	public bool Selected {
		get { return selected; }
		set {
			selected = value;
			selectedObj.SetActive (value);
		}
	}

	public void updateUnlockedState (bool unlocked, int starNum)
	{
		unlockedState = unlocked;
		lockObj.SetActive (!unlocked);
		lockStarNum.text = starNum.ToString ();
	}
}
