/*
 * A ScriptableObject base that finds an entry in its serialized items array by key, with
 * subclasses deciding through HasType whether an item matches; a lookup scans linearly and
 * remembers the first match.
 */
using System;
using System.Collections.Generic;
using model;
using UnityEngine;

public abstract class DatabaseByType<T1, T2> : ScriptableObject where T2 : class
{
    public T2[] items;

    /// <summary>
    /// Static, so it is shared by every asset of the same closed generic type; only hits are
    /// cached, so a missing key is rescanned each time.
    /// </summary>
    private static readonly Dictionary<T1, T2> CacheByType = new Dictionary<T1, T2>();

    protected abstract bool HasType(T2 item, T1 type);

    public T2 GetByType(T1 type)
    {
        var item = TryGetByType(type);
        if (item == null)
        {
            throw new ArgumentException("No entry for " + type);
        }
        
        return item;
    }
    
    public T2 TryGetByType(T1 type)
    {
        if (CacheByType.TryGetValue(type, out var cachedItem))
        {
            return cachedItem;
        }
        
        foreach (var item in items)
        {
            if (HasType(item, type))
            {
                CacheByType[type] = item;
                return item;
            }
        }

        return null;
    }

    public IEnumerable<T2> All => items;
}
