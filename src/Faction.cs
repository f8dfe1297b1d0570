/// <summary>
/// Unit factions. The value indexes UnitDatabase.FactionBreakpoints, so the order must be kept.
/// </summary>
public enum Faction
{
    EarthenGuardians,
    StoneHands,
    Clan100,
    HeirsOfMagic,
    Silvershot,
    HoodsOfShadows,
    ChosenOnes,
    PackMasters,
    RavensCall,
    Macareans
}
