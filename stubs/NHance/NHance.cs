// Stand-in for the NHance character asset's enums and item type used by its wrapper scripts.
namespace NHance.Assets.Scripts.Enums
{
    public enum BoneType
    {
        None,
        Head,
        Spine,
        LeftHand,
        RightHand,
    }

    public enum ItemTypeEnum
    {
        Helmet,
        Armor,
        Weapon,
        Shield,
    }

    public enum TargetBodyparts
    {
        Head,
        Torso,
        Arms,
        Legs,
    }
}

namespace NHance.Assets.Scripts.Items
{
    public class NHItem
    {
        public string Name;
    }
}
