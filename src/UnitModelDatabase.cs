/*
 * Maps a unit type and a level from 1 to 3 to the addressable prefab reference for that level's
 * model.
 */
using System;
using Databases.Serializables;
using model;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "UnitModelDatabase", menuName = "Databases/UnitModelDatabase", order = 1)]
public class UnitModelDatabase : DatabaseByType<UnitType, UnitModelConfig>
{
    protected override bool HasType(UnitModelConfig item, UnitType type) => item.type == type;

    public AssetReference FindModel(UnitType type, int level) 
    {
        var model = GetByType(type);
        // GetByType throws for an unknown type, and any level outside 1 to 3, zero included,
        // throws ArgumentException.
        return level switch
        {
            1 => model.prefabT1,
            2 => model.prefabT2,
            3 => model.prefabT3,
            _ => throw new ArgumentException("Invalid unit level " + level)
        };
    }
}
