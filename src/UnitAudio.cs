/*
 * An asset holding attack sounds; Attack plays one picked at random through SFXManager, or nothing
 * when the array is empty.
 */
using Audio;
using UnityEngine;

[CreateAssetMenu(fileName = "UnitAudio", menuName = "ScriptableObjects/UnitAudio", order = 1)]
public class UnitAudio : ScriptableObject
{
    public AudioClip[] AttackClips;

    public void Attack()
    {
        if (AttackClips.Length == 0)
        {
            return;
        }

        SFXManager.PlaySound(new SFXManager.PlayData
        {
            Clip = AttackClips[Random.Range(0, AttackClips.Length)]
        });
    }
}
