/*
 * Serializable record pairing a unit type with three addressable prefab references, prefabT1
 * through prefabT3.
 */
using model;
using UnityEngine.AddressableAssets;

namespace Databases.Serializables
{
    [System.Serializable]
    public class UnitModelConfig
    {
        public UnitType type;
        public AssetReference prefabT1;
        public AssetReference prefabT2;
        public AssetReference prefabT3;
    }
}
