/*
 * Panel that shows the ranking text passed to setRankInfo.
 */
using UnityEngine.UI;

public class RankDlg : BaseUI
{
	public Text rankInfo;

	public void setRankInfo (string data)
	{
		rankInfo.text = data;
	}
}
