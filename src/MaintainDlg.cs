public class MaintainDlg : BaseUI
{
	// A free repair was granted: the dialog has done its job.
	public void repairComplete (int num)
	{
		hide ();
	}
}
