/*
 * Shows the avatar picked in GameConfig.avatarIx as a preview and toggles the avatar selection
 * window when clicked.
 */
using UnityEngine;
using DuloGames.UI;
using model;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayerIconPreview : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private AvatarImageOptions avatarImageOptions;
    public Image avatarImage;
    public UIWindow AvatarSelectWindow;
    void Update()
    {
        // The sprite is set every frame, so a change to GameConfig.avatarIx shows up without any
        // event.
        avatarImage.sprite = avatarImageOptions.avatars[GameConfig.avatarIx];
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        AvatarSelectWindow.Toggle();
    }
}
