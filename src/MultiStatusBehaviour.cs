using UnityEngine;

/// <summary>
/// Widget slot holder; the Start and Update bodies are empty.
/// </summary>
public class MultiStatusBehaviour : MonoBehaviour {

	public UILabel TitleLabel;
	public UILabel InformationLabel;
	public UISprite Icon;
	public UISprite Info; 
	public UIButton Btn;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
