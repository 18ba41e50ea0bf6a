// Stand-in for NGUI (UIButton): a pressable part of the interface; the scripts only hold references
// to it so far.
using UnityEngine;

public class UIButton : MonoBehaviour
{
}
