/*
 * Drives left-hand inverse kinematics for an animated unit: each IK pass pins the left hand to
 * attachLeft using the current weights, and the _BlendIK coroutine fades those weights between 0
 * and 1 while aiming at the weapon attach point found through the sibling UnitController.
 */
using System.Collections;
using UnityEngine;

public class IKHands : MonoBehaviour
{
    private Animator animator;
    private UnitController _unitController;
    public Transform leftHandObj;
    public Transform attachLeft;
    [Range(0.0f, 1.0f)] public float leftHandPositionWeight;
    [Range(0.0f, 1.0f)] public float leftHandRotationWeight;
    private Transform blendToTransform;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        _unitController = GetComponent<UnitController>();
    }

    private void OnAnimatorIK(int layerIndex)
    {
        // IK is applied only while leftHandObj is set; the hand is placed at attachLeft's position
        // and rotation.
        if (leftHandObj != null)
        {
            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, leftHandPositionWeight);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, leftHandRotationWeight);
            animator.SetIKPosition(AvatarIKGoal.LeftHand, attachLeft.position);
            animator.SetIKRotation(AvatarIKGoal.LeftHand, attachLeft.rotation);
        }
    }

    public IEnumerator _BlendIK(bool blendOn, float delay, float timeToBlend, int weapon)
    {
        // A weapon value of zero or less ends the coroutine at once without touching the weights.
        if (weapon > 0)
        {
            GetCurrentWeaponAttachPoint(weapon);
        }
        else
        {
            yield break;
        }

        yield return new WaitForSeconds(delay);

        var t = 0.0f;
        var blendTo = 0.0f;
        var blendFrom = 0.0f;
        if (blendOn)
        {
            blendTo = 1;
        }
        else
        {
            blendFrom = 1;
        }

        // With timeToBlend 0.2 at 60 fps, t rises about 0.083 per frame, so the weights arrive in
        // about 12 frames; t may pass 1, but Lerp clamps it.
        while (t < 1)
        {
            t += Time.deltaTime / timeToBlend;
            attachLeft = blendToTransform;
            leftHandPositionWeight = Mathf.Lerp(blendFrom, blendTo, t);
            leftHandRotationWeight = Mathf.Lerp(blendFrom, blendTo, t);
            yield return null;
        }
    }

    private void GetCurrentWeaponAttachPoint(int weapon)
    {
        if (_unitController.weapon != null)
        {
            // The weapon's first child becomes the hand target; with no weapon, the previous
            // target is kept.
            blendToTransform = _unitController.weapon.transform.GetChild(0).transform;
        }
    }
}
