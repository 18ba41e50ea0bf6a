/// <summary>
/// The special-deal popup over the active deals.
/// </summary>
public class SpecialDealViewModel : BaseViewModel
{
}
