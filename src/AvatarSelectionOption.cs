/*
 * A click stores this option's index as the global avatar choice, and each frame the highlight
 * shows only while that choice matches.
 */
using model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AvatarSelectionOption : MonoBehaviour, IPointerClickHandler
{
    public Image avatarImage;
    public GameObject highlight;
    
    public int avatarIx;

    private void Update()
    {
        highlight.SetActive(avatarIx == GameConfig.avatarIx);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        GameConfig.avatarIx = avatarIx;
    }
}
