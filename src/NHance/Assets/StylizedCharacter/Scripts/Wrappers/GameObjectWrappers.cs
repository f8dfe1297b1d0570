/*
 * Serializable list-backed lookups keyed by enum values, searched linearly with FirstOrDefault.
 * One maps each BoneType to a BoneTarget holding a Transform and its BoneSetup. The other maps
 * each item type to a BoneType and falls back to BoneType.None.
 */
using System.Collections.Generic;
using System.Linq;
using NHance.Assets.Scripts;
using NHance.Assets.Scripts.Enums;
using NHance.Assets.StylizedCharacter.Scripts.Containers;
using UnityEngine;

namespace NHance.Assets.StylizedCharacter.Scripts.Wrappers
{
    [System.Serializable]
    public class GameObjectByBoneTypeWrapper
    {
        public List<BoneTarget> _list = new List<BoneTarget>();

        public Transform this[BoneType key]
        {
            get
            {
                return _list.FirstOrDefault(c => c.Type == key)?.Target;
            }
            set
            {
                // An existing BoneTarget is updated in place rather than replaced, so its Setup
                // position and rotation survive a retarget. Only a missing key appends a new entry
                // with a default Setup.
                var item = Get(key);

                if (item != null)
                {
                    item.Target = value;
                    return;
                }

                _list.Add(new BoneTarget(value, key));
            }
        }

        /// <summary>
        /// Returns the whole BoneTarget, including Setup, or null when the type has no entry.
        /// </summary>
        public BoneTarget Get(BoneType type)
        {
            return _list.FirstOrDefault(c => c.Type == type);
        }

        public void Remove(BoneType type)
        {
            var item = _list.FirstOrDefault(c => c.Type == type);
            if (item != null)
                _list.Remove(item);
        }

        public void Clear()
        {
            _list.Clear();
        }
    }

    [System.Serializable]
    public class ItemTypeToBoneTypeWrapper
    {
        public List<ItemBoneMatch> list = new List<ItemBoneMatch>();

        public BoneType this[ItemTypeEnum key]
        {
            // Reading has a side effect: a missing item type is added with BoneType.None. After
            // the first read of that key, the list holds an entry for it.
            get
            {
                ItemBoneMatch matchingItem = list.FirstOrDefault(c => c.ItemType == key);

                if (matchingItem == null)
                {
                    matchingItem = new ItemBoneMatch(key, BoneType.None);
                    list.Add(matchingItem);
                }

                return matchingItem.BoneType;
            }
            // Removing then appending keeps a single entry per key and moves it to the end of the
            // list.
            set
            {
                Remove(key);

                list.Add(new ItemBoneMatch(key, value));
            }
        }

        public void Remove(ItemTypeEnum type)
        {
            var item = list.FirstOrDefault(c => c.ItemType == type);
            if (item != null)
                list.Remove(item);
        }
    }
}
