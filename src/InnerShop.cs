/// <summary>
/// A BaseUI panel with only the base show and hide behaviour.
/// </summary>
public class InnerShop : BaseUI
{
}
