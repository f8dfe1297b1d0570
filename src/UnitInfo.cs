/*
 * Serializable catalogue entry for one unit type; Name is the enum member's text.
 */
using System;
using System.Collections.Generic;
using model;

[Serializable]
public class UnitInfo
{
    public UnitType type;
    public int tier;
    public List<CreatureKeywords> keywords;
    public List<Faction> factions;
    public UnitStats stats;

    public string Name => type.ToString();
}
