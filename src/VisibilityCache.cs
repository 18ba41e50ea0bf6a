/*
 * Gathers a GameObject's renderers and its "Touch" and "Collider" child colliders, then shows or
 * hides them together. Awake fills only the fields left empty in the Inspector, while Init finds
 * all of them again.
 */
using UnityEngine;

public class VisibilityCache : MonoBehaviour {
	
	public Renderer[] Renderers;
	public Collider Touch;
	public Collider Collider;

    private void Awake()
    {
        if (Renderers == null || Renderers.Length == 0)
		{
			// Children that are inactive at this point are left out.
			Renderers=(Renderer[])this.GetComponentsInChildren<Renderer>();
		}
        if (!(Touch))
		{
			Transform t = this.transform.Find("Touch");
			if((t)){
				Touch=(Collider)t.GetComponent<Collider>();
			}
		}
        if (!(Collider))
		{
			Transform t = this.transform.Find("Collider");
			if((t)){
				Collider=(Collider)t.GetComponent<Collider>();
			}
		}
	}

	public void Init()
	{
		Renderers=(Renderer[])this.GetComponentsInChildren<Renderer>();
		Transform t = this.transform.Find("Touch");
		if((t)){
			Touch=(Collider)t.GetComponent<Collider>();
		}
        t = this.transform.Find("Collider");
		if((t)){
			Collider=(Collider)t.GetComponent<Collider>();
		}
	}

    public void SetVisible(bool visible)
	{
		if (Renderers != null) {
			for (var i = 0; i < Renderers.Length; i++) {
				var r = Renderers [i];
				if (r != null) {
                    r.enabled = visible;
				}
			}
		}
		// Only the Touch collider follows visibility; Collider keeps its state.
		if ((Touch)) {
            Touch.enabled = visible;
		}
	}
}
