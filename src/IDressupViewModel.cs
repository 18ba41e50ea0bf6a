/// <summary>
/// A dress-up screen.
/// </summary>
public interface IDressupViewModel
{
}
