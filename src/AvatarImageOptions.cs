/*
 * Holds the sprite list that avatar pickers index into by position.
 */
using UnityEngine;

public class AvatarImageOptions : MonoBehaviour
{
    public Sprite[] avatars;
}
