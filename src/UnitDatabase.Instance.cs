/*
 * Loads the UnitDatabase asset from Resources on first access and caches it; a null load is
 * retried on later reads.
 */
using UnityEngine;

public partial class UnitDatabase
{
    /// <summary>
    /// Loaded once from Resources/UnitDatabase.
    /// </summary>
    public static UnitDatabase Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Resources.Load<UnitDatabase>("UnitDatabase");
            }

            return _instance;
        }
    }
}
