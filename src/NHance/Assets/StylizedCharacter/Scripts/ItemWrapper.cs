/*
 * Maps item types to NHItem values through a serializable list of ItemWrapper entries, searched
 * linearly by type and exposed through an indexer.
 */
using System.Collections.Generic;
using System.Linq;
using NHance.Assets.Scripts.Enums;
using NHance.Assets.Scripts.Items;
using UnityEngine;

namespace NHance.Assets.StylizedCharacter.Scripts
{
    [System.Serializable]
    public class ItemWrapper
    {
        public NHItem Item;
        public ItemTypeEnum Type;

        public ItemWrapper(NHItem item, ItemTypeEnum type)
        {
            Item = item;
            Type = type;
        }
    }

    [System.Serializable]
    public class ItemWrapperHandler
    {
        public List<ItemWrapper> _list = new List<ItemWrapper>();

        public NHItem this[ItemTypeEnum key]
        {
            get
            {
                return _list.FirstOrDefault(c => c.Type == key)?.Item;
            }
            // Assigning replaces any entry for the key, and assigning null just removes it, so
            // reading that key afterwards returns null.
            set
            {
                Remove(key);

                if (value != null)
                    _list.Add(new ItemWrapper(value, key));
            }
        }

        /// <summary>
        /// Only empties the list; unlike GameObjectByItemTypeWrapper.Clear, it destroys nothing.
        /// </summary>
        public void Clear()
        {
            _list.Clear();
        }

        public void Remove(ItemTypeEnum type)
        {
            var item = _list.FirstOrDefault(c => c.Type == type);
            if (item != null)
                _list.Remove(item);
        }
    }
}
