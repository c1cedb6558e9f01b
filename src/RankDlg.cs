using UnityEngine.UI;

public class RankDlg : BaseUI
{
	public Text rankInfo;

	public void setRankInfo (string data)
	{
		if (rankInfo != null) {
			rankInfo.text = data;
		}
	}
}
