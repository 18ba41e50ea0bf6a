/*
 * Holds an array of materials assigned to this component and has no behavior.
 */
using UnityEngine;

public class MaterialHolder : MonoBehaviour {

	public Material[] Materials;

}
