namespace model
{
    /// <summary>
    /// One entry per unit in the catalogue (Resources/UnitDatabase.json); the name is shown as the
    /// unit's name.
    /// </summary>
    public enum UnitType
    {
        Militia,
        Scout,
        Acolyte,
        Brawler,
        Slinger,
        Squire,
        Pikeman,
        Archer,
        Hexwitch,
        Houndmaster,
        Duelist,
        Miner,
        Knight,
        Ranger,
        Pyromancer,
        Berserker,
        Cleric,
        Assassin,
        Warlord,
        Stormcaller,
        Sorcerer,
        Juggernaut,
        Marksman,
        Shaman,
        Champion,
        Archmage,
        Dragonrider,
        Titan,
        Oracle,
        Reaper
    }
}
