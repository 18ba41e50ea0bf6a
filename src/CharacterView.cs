using OurMallGame.Services;
using UnityEngine;

/// <summary>
/// A shopper or staff member in the scene, showing the game's character.
/// </summary>
public class CharacterView : MonoBehaviour
{
	public OmgCharacter Character;
}
