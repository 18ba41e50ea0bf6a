/*
 * Plays the assigned clip on this object's legacy Animation component after stopping other
 * playback, and adds the clip under its own name first if it is missing. It can also stop and
 * rewind all animation.
 */
using UnityEngine;
using AdvancedInspector;

public class LegacyAnimationController : MonoBehaviour {

	public AnimationClip AnimationClip;

	[Inspect]
	public void PlayAnimation()
	{
		Animation Ani = GetComponent<Animation>();
		if(!Ani.GetClip(AnimationClip.name))
		{
			Ani.AddClip(AnimationClip, AnimationClip.name);
		}
		Ani.Stop();
		Ani.Play(AnimationClip.name);
	}

	[Inspect]
	public void StopAllAnimation()
	{
		Animation Ani = GetComponent<Animation>();
		Ani.Stop();
		Ani.Rewind();
	}

}
