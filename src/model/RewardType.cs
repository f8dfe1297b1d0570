/*
 * The kinds of round reward; RewardPool casts a random 0 to 2 into this enum.
 */
namespace model
{
    public enum RewardType
    {
        Gold,
        Exp,
        Reroll
    }
}
