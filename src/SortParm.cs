/// <summary>
/// The player's sorting choice, kept by the user data service.
/// </summary>
public class SortParm
{
}
