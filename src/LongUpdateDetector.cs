/*
 * Holds a timeout detector, a pause flag and LongTimeout, which defaults to 1000. Its Unity
 * callbacks have empty bodies.
 */
using UnityEngine;
using EvdaFen.Diagnostics;

public class LongUpdateDetector : MonoBehaviour 
{
	TimeoutDetector detector;
	bool IsPause = false;

	public int LongTimeout = 1000;

	void Start () 
	{
	}


	void Update () 
	{
	}

	public void OnApplicationPause(bool pauseStatus) 
	{
	}
	
	public void OnApplicationQuit()
	{
	}
}
