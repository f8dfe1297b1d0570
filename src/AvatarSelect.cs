/*
 * Builds the avatar picker at startup: one option prefab instance per sprite in the shared list,
 * each given its list index and that sprite.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AvatarSelect : MonoBehaviour
{
    [SerializeField] private AvatarImageOptions avatarImageOptions = null;
    [SerializeField] private GameObject AvatarSelectionOptionPrefab = null;

    // Start is called before the first frame update
    void Start()
    {
        var ix = 0;
        foreach (Sprite avatar in avatarImageOptions.avatars)
        {
            // Passing true keeps the prefab's world transform when parenting, and the 1.5 scale is
            // then set on top of it.
            GameObject obj = GameObject.Instantiate(AvatarSelectionOptionPrefab, transform, true);

            obj.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            
            AvatarSelectionOption option = obj.GetComponent<AvatarSelectionOption>();
            // This index is what a click stores as the chosen avatar, so it has to match the
            // sprite's position in the list.
            option.avatarIx = ix;

            option.avatarImage.sprite = avatarImageOptions.avatars[ix];

            ix++;
        }
    }
}
