using UnityEngine;

/// <summary>
/// The info panel shown over a shopper: the shopper's scene view, the view model it is bound to
/// (DataContext) and the follower that keeps it over the shopper.
/// </summary>
public class CharacterInfoView : MonoBehaviour
{
	public CharacterView CharacterView;
	public object DataContext;
	public Follow Follow;
}
