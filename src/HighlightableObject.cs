/*
 * Gives an object a red outline that starts hidden and is shown by Highlight and hidden by
 * Dehighlight; Start adds an OutlineRenderer if none is assigned.
 */
using Util;
using UnityEngine;

// NOTE: Requires OutlineRenderer from Util
public class HighlightableObject : MonoBehaviour
{
    protected OutlineRenderer Outline;
    public LayerMask highlightLayerMask;
    
    protected virtual void Start()
    {
        if (!Outline)
        {
            Outline = gameObject.AddComponent<OutlineRenderer>();
        }
            
        Outline.layerMask = highlightLayerMask;
        Outline.OutlineColor = Color.red;
        Outline.enabled = false;
    }

    /// <summary>
    /// When false, Highlight does nothing, but Dehighlight still hides the outline.
    /// </summary>
    public bool highlightable = true;
    
    public virtual void Highlight()
    {
        if (highlightable && Outline)
        {
            Outline.enabled = true;
        }
    }

    public virtual void Dehighlight()
    {
        Outline.enabled = false;
    }
    
}
