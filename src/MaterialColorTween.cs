/*
 * Pulses a MaterialChanger's color back and forth between From and To with a DOTween tween tagged
 * by this transform. Stopping the tween kills it by that tag and sets the color to white. The
 * IsTweening flag blocks a second start until StopColorTween runs.
 */
using UnityEngine;
using DG.Tweening;


public class MaterialColorTween : MonoBehaviour {

	public Color From, To;

	public MaterialChanger MC;

	private Tweener _Tweenr = null;

	public bool IsTweening { get; private set; }

	void OnDisable()
	{
	}
	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

	public void StartColorTween()
	{
		if(MC == null)
		{
			// Falls back to a MaterialChanger on this object or a parent when none is assigned.
			MC = GetComponentInParent<MaterialChanger>();
		}
		if(IsTweening == false && MC != null)
		{
			int Rando = NGUITools.RandomRange(0, 30);
			// Divides the random integer by 100 to get a start delay of up to 0.3 seconds, for
			// example 17 gives 0.17 s. This staggers tweens that start together.
			float Latter = ((float)Rando / 100);
			MC.SetColor(From);
			// A loop count of -1 with Yoyo goes from From to To and back forever, one second each
			// way.
			DOTween.To(() => MC.GetColor(), x => MC.SetColor(x), To, 1f)  
							.SetLoops(-1, LoopType.Yoyo)
							.SetDelay(Latter)
							.SetAutoKill(true)
							.SetEase(Ease.Linear)
							.SetId((Component)this.transform)
							.Play();
			IsTweening = true;
		}
	}

	public void StopColorTween()
	{
		if(IsTweening)
		{
			// Finds the tween by the transform id set in StartColorTween. The color then becomes
			// white, not From.
			DOTween.Pause((Component)this.transform);
			DOTween.Rewind((Component)this.transform);
			DOTween.Kill((Component)this.transform);
			MC.SetColor(Color.white);
		}

		IsTweening = false;
	}
}
