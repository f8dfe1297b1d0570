/*
 * A text popup that destroys itself once its animation clip has played, with its text set through
 * SetText.
 */
using TMPro;
using UnityEngine;

public class FloatingText : MonoBehaviour
{
    private TextMeshProUGUI textObj;
    private Animator animator;
    
    private void Awake()
    {
        textObj = transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        
        animator = textObj.GetComponent<Animator>();
        AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);
        // Reads the clip on layer 0 at Awake, so the animator must already be playing a clip or
        // indexing the empty array throws.
        Destroy(gameObject, clipInfo[0].clip.length);
    }

    public void SetText(string text)
    {
        textObj.SetText(text);
    }
}
