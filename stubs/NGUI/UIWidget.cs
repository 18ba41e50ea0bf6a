// Stand-in for NGUI (UIWidget, UILabel, UISprite, UITexture): the drawn parts of the interface. Nothing
// is drawn; the scripts only hold references to them so far.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
}

public class UILabel : UIWidget
{
}

public class UISprite : UIWidget
{
}

public class UITexture : UIWidget
{
}
