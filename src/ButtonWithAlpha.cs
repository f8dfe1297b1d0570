using UnityEngine;
using UnityEngine.UI;

public class ButtonWithAlpha : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Clicks on pixels with alpha under 0.5 pass through; the sprite must allow reading its
        // pixels.
        this.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
    }
}
