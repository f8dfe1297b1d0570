/*
 * Declares 19 creature keyword names whose values run in listed order, from 0 for Minelayer to 18
 * for Ruthless.
 */
namespace model
{
    public enum CreatureKeywords
    {
        Minelayer,
        Leader,
        NoShoesNoShirtNoProblems,
        CheerLeader,
        ShadowBoxer,
        Defender,
        Hexer,
        HexCaster,
        HexMaster,
        FireBolt,
        Lightning,
        Teacher,
        Wizard,
        Cleave,
        Crush,
        Nurser,
        Flanker,
        EvasionShield,
        Ruthless
    }
}
