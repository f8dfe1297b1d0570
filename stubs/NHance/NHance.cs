// Stand-in for the NHance character asset's enums and item type used by its wrapper scripts.
namespace NHance.Assets.Scripts.Enums
{
    public enum BoneType
    {
        None,
        Head,
        Spine,
        Hips,
        LeftHand,
        RightHand,
        LeftFoot,
        RightFoot,
    }

    public enum ItemTypeEnum
    {
        Helmet,
        Chest,
        Gloves,
        Pants,
        Boots,
        Weapon,
        Shield,
    }

    public enum TargetBodyparts
    {
        Head,
        Torso,
        Arms,
        Hands,
        Legs,
        Feet,
    }
}

namespace NHance.Assets.Scripts.Items
{
    public class NHItem
    {
        public string Name;
        public NHance.Assets.Scripts.Enums.ItemTypeEnum Type;
    }
}
