/// <summary>
/// A BaseUI panel using the inherited show and hide as they are.
/// </summary>
public class UpgradeCarDlg : BaseUI
{
}
