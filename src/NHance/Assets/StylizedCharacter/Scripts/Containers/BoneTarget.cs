/*
 * Serializable records that bind a scene Transform to a BoneType, each with a BoneSetup holding a
 * position, a rotation and a foldout flag.
 */
using NHance.Assets.Scripts.Enums;
using UnityEngine;

namespace NHance.Assets.StylizedCharacter.Scripts.Containers
{
    [System.Serializable]
    public class BoneSetup
    {
        public Vector3 Position;
        public Vector3 Rotation;
        public bool Foldout;
    }

    [System.Serializable]
    public class BoneTarget
    {
        public Transform Target;
        public BoneType Type;
        public BoneSetup Setup = new BoneSetup();

        public BoneTarget(Transform target, BoneType type)
        {
            Target = target;
            Type = type;
        }
    }
}
