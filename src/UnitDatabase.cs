/*
 * The unit catalogue asset: it looks up UnitInfo by UnitType and derives the buy price, sell price
 * and tier lists from each unit's tier.
 */
using System.Collections.Generic;
using System.Linq;
using model;
using UnityEngine;

[CreateAssetMenu(fileName = "UnitDatabase", menuName = "Databases/UnitDatabase", order = 1)]
public partial class UnitDatabase : DatabaseByType<UnitType, UnitInfo>
{
    public static readonly int[][] FactionBreakpoints =
    {
        new[] {2, 4, 6},
        new[] {2, 4, 6},
        new[] {2, 4},
        new[] { 2, 4, 6},
        new[] {2},
        new[] {2,4,6},
        new[] {2,4,6},
        new[] {3,6},
        new[] {2,4},
        new[] {2,4,6},
    };


    private static UnitDatabase _instance;

    protected override bool HasType(UnitInfo item, UnitType type) => item.type == type;

    public static int TierOf(UnitType type) => Instance.GetByType(type).tier;

    public static int SellPrice(UnitType unitType, int unitLevel) {
        var unit = Instance.GetByType(unitType);
        // At levels 1, 2 and 3, tier 1 sells for 1, 3 or 9 and tier 2 for 2, 5 or 17; any other
        // level sells at the tier value.
        var sellPrice = unit.tier;
        
        if (unitLevel == 2)
        {
            sellPrice = sellPrice + sellPrice * 2; 

            if (unit.tier > 1) sellPrice--;
        }else if (unitLevel == 3)
        {
            sellPrice = sellPrice + sellPrice * 8; 
            if (unit.tier > 1) sellPrice--;
        }

        return sellPrice;
    }

    /// <summary>
    /// The buy price equals the tier, so a level-1 unit sells back for what it cost.
    /// </summary>
    public static int PriceFor(UnitType unitType) => Instance.GetByType(unitType).tier;

    public static IEnumerable<UnitInfo> UnitsOfTier(int tier) => Instance.All.Where(u => u.tier == tier);
}
