/*
 * Chest component whose Open call fires the animator's Open trigger and plays its sound.
 */
using UnityEngine;

namespace Rewards
{
    public class RewardChest : MonoBehaviour
    {
        /// <summary>
        /// The trigger name is hashed once and shared by every chest.
        /// </summary>
        private static readonly int OpenTrigger = Animator.StringToHash("Open");
        [SerializeField]
        private Animator animator;

        [SerializeField]
        private AudioSource openAudio;

        public void Open()
        {
            animator.SetTrigger(OpenTrigger);
            openAudio.Play();
        }
    }
}
