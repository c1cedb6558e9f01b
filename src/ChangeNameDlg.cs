/// <summary>
/// A BaseUI panel that adds nothing to its show and hide.
/// </summary>
public class ChangeNameDlg : BaseUI
{
}
