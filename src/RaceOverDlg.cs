/// <summary>
/// A BaseUI panel that keeps the base show and hide unchanged.
/// </summary>
public class RaceOverDlg : BaseUI
{
}
