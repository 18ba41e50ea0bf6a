/*
 * Holds a title label; Start and Update do nothing.
 */
using UnityEngine;

public class WebSearchView : MonoBehaviour {
	
	public UILabel Title;
	
	void Start()
	{
	}
	
	void Update()
	{
	}
}
