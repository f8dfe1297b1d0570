/*
 * Serializable containers that pair item types and body parts with scene objects, stored as plain
 * lists so Unity can serialize them. GameObjectByItemTypeWrapper is a keyed lookup over ItemCache
 * entries. BodypartWrapper finds its skinned renderer on first use and caches it.
 */
using System.Collections.Generic;
using System.Linq;
using NHance.Assets.Scripts.Enums;
using UnityEngine;

namespace NHance.Assets.Scripts
{
    [System.Serializable]
    public class ItemCache
    {
        public GameObject Item;
        public ItemTypeEnum Type;

        public ItemCache(GameObject item, ItemTypeEnum type)
        {
            this.Item = item;
            this.Type = type;
        }
    }

    [System.Serializable]
    public class BodypartWrapper
    {
        public TargetBodyparts Type;
        public bool Enabled;
        public GameObject Target;

        [System.NonSerialized]
        private SkinnedMeshRenderer _renderer;

        public SkinnedMeshRenderer Renderer
        {
            // Searches Target and its children for the first SkinnedMeshRenderer on first read and
            // then reuses it. With no Target it returns null and leaves the cache alone. If the
            // search finds nothing, it runs again on every read.
            get
            {
                if (Target != null)
                {
                    if (_renderer == null)
                    {
                        _renderer = Target.GetComponentInChildren<SkinnedMeshRenderer>();
                    }

                    return _renderer;
                }

                return null;
            }
        }

        public BodypartWrapper(TargetBodyparts type, GameObject target)
        {
            Type = type;
            Target = target;
        }

        public BodypartWrapper(TargetBodyparts type, bool enabled)
        {
            Type = type;
            Enabled = enabled;
        }

        /// <summary>
        /// Clears the cached renderer so the next read searches again. Call it after replacing
        /// Target, or the old target's renderer keeps being returned.
        /// </summary>
        public void Clean()
        {
            _renderer = null;
        }
    }

    [System.Serializable]
    public class GameObjectByItemTypeWrapper
    {
        public List<ItemCache> _cache = new List<ItemCache>();

        public GameObject this[ItemTypeEnum key]
        {
            get
            {
                return _cache.FirstOrDefault(c => c.Type == key)?.Item;
            }
            // Removing before appending keeps one entry per key when entries are added only here,
            // and moves the key to the end. The replaced GameObject is not destroyed, and a null
            // value is still stored.
            set
            {
                Remove(key);

                _cache.Add(new ItemCache(value, key));
            }
        }

        public void Remove(ItemTypeEnum type)
        {
            var item = _cache.FirstOrDefault(c => c.Type == type);
            if (item != null)
                _cache.Remove(item);
        }

        /// <summary>
        /// Destroys every held GameObject before emptying the list.
        /// </summary>
        public void Clear()
        {
            foreach (var item in _cache)
            {
                Object.DestroyImmediate(item.Item);
            }

            _cache.Clear();
        }
    }
}
