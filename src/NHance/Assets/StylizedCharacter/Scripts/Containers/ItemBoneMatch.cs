/*
 * Serializable pair linking one item type to a BoneType, used as a list entry by
 * ItemTypeToBoneTypeWrapper.
 */
using NHance.Assets.Scripts.Enums;
using UnityEngine;

namespace NHance.Assets.StylizedCharacter.Scripts.Containers
{
    [System.Serializable]
    public class ItemBoneMatch
    {
        public ItemTypeEnum ItemType;
        public BoneType BoneType;

        public ItemBoneMatch(ItemTypeEnum itemType, BoneType boneType)
        {
            ItemType = itemType;
            BoneType = boneType;
        }
    }
}
